/*
 * Controls the start-screen UI. On Start it caches the canvas groups and shows the application
 * version. It opens or closes the about window with a half-second fade and scale, and passes menu
 * choices to the animator's "show" integer.
 */
using UnityEngine;
using DG.Tweening;
public class MainUIchange : MonoBehaviour {
    public Transform UIthg;
    public Animator Ani;
    public Transform AboutWindows;
    private CanvasGroup AboutCG;
    private CanvasGroup UICG;
    public UnityEngine.UI.Text Buildversion;
    // Use this for initialization
    void Start () {
        UICG = UIthg.GetComponent<CanvasGroup>();
        AboutCG = AboutWindows.GetComponent<CanvasGroup>();
        Buildversion.text = Application.version;
    }
	// Update is called once per frame
	void Update () {
		
	}
    public void Aboutshow(bool show)
    {
        // Input is blocked as soon as either animation starts and is turned back on only when the
        // opening scale finishes, so a closing window stays unclickable.
        AboutCG.blocksRaycasts = false;
        if (show)
        {
            AboutCG.DOFade(1,0.5f);
            AboutWindows.DOScale(Vector3.one, 0.5f).SetEase(Ease.InOutBack).OnComplete(delegate()
            {
                AboutCG.blocksRaycasts = true;
            });
        }
        else
        {
            AboutCG.DOFade(0,0.5f);
            AboutWindows.DOScale(Vector3.zero, 0.5f).SetEase(Ease.OutBack);
        }
    }
    public void StartClick(int op)
    {
        Ani.SetInteger("show", op);
    }
}
