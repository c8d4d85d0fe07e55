/*
 * Runs the station target's presentation. Until the target is found, it pulses the focus marker
 * and requests continuous autofocus on a stationary touch. When the target is found, it hides the
 * marker, shows the scene and sets Found immediately. An optional image card drops from height 10
 * to 0 over half a second. Losing tracking hides the scene and shows the marker again.
 */
using UnityEngine;
using DG.Tweening;
public class Scene1 : MonoBehaviour {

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
        Found = false;
        Focusimage.parent.gameObject.SetActive(true);
    }
    public void TrackableFound()
    {
        if (!Found)
        {
            Focusimage.parent.gameObject.SetActive(false);
            // Imagecard may be left unassigned, in which case the drop is skipped.
            if (Imagecard != null)
            {
                Imagecard.transform.position = new Vector3(Imagecard.transform.position.x, 10, Imagecard.transform.position.z);
                Imagecard.DOMoveY(0, 0.5f).SetEase(Ease.InQuad);
            }
            Scence.SetActive(true);
            Found = true;
        }
    }
}
