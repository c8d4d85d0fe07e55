/*
 * Moves two cubes back and forth forever by the same relative offset of (-2,2,0) over one second.
 * cubeA uses the DOMove shortcut and cubeB uses a generic tween.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Basic DOTween animation setup
/// </summary>
public class Basics : MonoBehaviour {

	public Transform cubeA;	// using shorcut method
	public Transform cubeB;	// using tween method

	// Use this for initialization
	void Start () {
		// Suggested setup for faster and safer startup
		DOTween.Init(false, true, LogBehaviour.ErrorsOnly);

		cubeA.DOMove( new Vector3(-2,2,0), 1)
			.SetRelative()	// moves with respect to current position
			.SetLoops(-1, LoopType.Yoyo);	// infinite loop, yoyo movement

		// The getter and setter lambdas let DOTween.To drive any value; here they read and write
		// cubeB.position.
		DOTween.To(()=> cubeB.position, x => cubeB.position = x, new Vector3(-2,2,0), 1)
			.SetRelative()
			.SetLoops(-1, LoopType.Yoyo);		
	}	
}
