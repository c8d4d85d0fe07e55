/*
 * Runs the first AR target's presentation. While the target is not found, it pulses the focus
 * marker and, on a stationary touch, switches the active camera to continuous autofocus. The found
 * handler hides the marker, shows the scene and drops the image card from height 10 to 0 over one
 * second. Found is set only when that drop completes. The lost handler stops the drop, hides the
 * scene and brings the marker back.
 */
using UnityEngine;
using DG.Tweening;
public class Main : MonoBehaviour {

    public Transform Focusimage;
    public Transform Imagecard;
    public GameObject Scence;
    private bool Found;
    void Awake(){
        
    }
    void Start() {
        Scence.SetActive(false);
   }

	// Update is called once per frame
	void Update () {
        if (!Found)
        {
            // The scale oscillates between 0.9 and 1.1 on every axis.
            Focusimage.localScale = new Vector3(1, 1, 1) + new Vector3(1, 1, 1) * Mathf.Sin(Time.time * 5) * 0.1f;

            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Stationary
                    && Vuforia.CameraDevice.Instance.IsActive())
                {
                    Vuforia.CameraDevice.Instance.SetFocusMode(Vuforia.CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
                }
            }
        }
        }
    public void TrackLost()
    {
        Scence.SetActive(false);
        Imagecard.DOKill();
        Found = false;
        Focusimage.parent.gameObject.SetActive(true);
    }
    public void TrackableFound()
    {
        if (!Found)
        {
            Focusimage.parent.gameObject.SetActive(false);
            Imagecard.transform.position = new Vector3(Imagecard.transform.position.x, 10, Imagecard.transform.position.z);
            Scence.SetActive(true);
            Imagecard.DOMoveY(0, 1f).SetEase(Ease.InQuad).OnComplete(delegate ()
            {
                Found = true;
            });
        }
    }
}
