/*
 * Rises to y 2 while rotating (0–1s), then flattens y scale (1–2s). A relative +4 x move is
 * inserted at 0 and lasts Duration(), which is 1 + 1 = 2s at that point. The four yoyo loops play
 * forward, back, forward, back.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// A sequence of animations, 
/// enclosing them inside a Sequence object.
/// </summary>
public class Sequences : MonoBehaviour {

	public Transform target;	

	// Use this for initialization
	void Start () {
		Sequence mySequence = DOTween.Sequence();

		//t1 Move to y 2
		mySequence.Append(target.DOMoveY(2, 1));
		// Join starts the rotation with the preceding move, so the next Append begins at one
		// second.
		mySequence.Join(target.DORotate(new Vector3(0, 135, 0), 1));

		//t2 scale y
		mySequence.Append(target.DOScaleY(0.2f,1));

		//t3 Move along x by 4 to the right, over the whole sequence
		mySequence.Insert(0, target.DOMoveX(4, mySequence.Duration()).SetRelative());

		//loop T1 T2 T3 
		mySequence.SetLoops(4,LoopType.Yoyo);
	}	
}
