/*
 * Runs the AR scene for the building target. Until the target is found, it pulses the focus marker
 * and keeps requesting autofocus. On found it slides the AR panel in and shows the land and
 * building labels; on lost it hides the labels and slides the panel back. It also flips scene
 * lighting through a shared static flag, which drives the ground object's building-light switch,
 * an animator and an icon. Finally, it opens or closes numbered info windows behind a fading
 * cover.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using BE;
public class Main_2 : MonoBehaviour {
    public Transform Focusimage;
    public Transform Windowspar;
    public RectTransform AR_UI;
    public GameObject[] BuidingUI;
    public CanvasGroup[] BuidingUI_CG;
    public CanvasGroup cover;
    /// <summary>
    /// Because this field is static, its value persists across scene loads and across instances of
    /// this script.
    /// </summary>
    public static bool ScenesLight = true;
    public Image Light;
    public Animator LightAni;
    public Sprite[] iconsprite;
    public BEGround BeGround;
    public GameObject Land;
    public TouchControl2 touch;
    public Scrollbar scrollbar;
    bool op  = ScenesLight;
    bool Found;
    /// <summary>
    /// The AR panel's starting x position, restored whenever tracking is lost.
    /// </summary>
    float AR_ui_x;
    static TweenCallback em;
    void Start()
    {
        AR_ui_x = AR_UI.anchoredPosition.x;
        Land.SetActive(false);
    }
    public void OpenUrl()
    {
        Application.OpenURL("http://files.example/download/app/Diy.jpg");
    }
    void Update()
    {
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
    public void LightControl()
    {
        op = !op;
        // Example: with op and ScenesLight both true, a toggle makes op false, so the flag is set
        // false, BuildingLightControl becomes true, the animator gets false and the second icon is
        // shown.
        if (op != ScenesLight)
        {
            ScenesLight = op;
            BeGround.BuildingLightControl = !ScenesLight;
            LightAni.SetBool("Light", op);
            if (op)
            {
                Light.sprite = iconsprite[0];
            }
            else
            {
                Light.sprite = iconsprite[1];
            }
        }
     
    }
    public void Windowshow(int id)
    {
        // The cover blocks input during both transitions, and any running window tween is killed
        // first, so a close followed quickly by an open does not run the close's completion.
        cover.blocksRaycasts = true;
        Windowspar.DOKill();
        if (id == -1)
        {
            cover.DOFade(0,0.3f);
            Windowspar.DOScale(0,0.3f).OnComplete(delegate () {
                // Closing deactivates every child window, so only the window opened next by index
                // is active.
                cover.blocksRaycasts = false;
                foreach (Transform tra in Windowspar)
                {
                    tra.gameObject.SetActive(false);
                }
                touch.ARscene = true;
            });
        }
        else
        {
            touch.ARscene = false;
            cover.DOFade(0.5f, 0.3f);
            scrollbar.value = 1;
            Windowspar.GetChild(id).gameObject.SetActive(true);
            Windowspar.DOScale(1, 0.3f).OnComplete(delegate ()
            {

            });
        }
    }
   
    public void TrackLost2()
    {
        foreach (CanvasGroup cg in BuidingUI_CG)
        {
            cg.alpha = 0;
        }

        Found = false;
        Focusimage.parent.gameObject.SetActive(true);
        AR_UI.DOAnchorPosX(AR_ui_x, 0.25f);

    }
    public void TrackableFound2()
    {
        foreach(CanvasGroup cg in BuidingUI_CG)
        {
            cg.alpha = 1;
        }
        Focusimage.parent.gameObject.SetActive(false);
        if (!Found)
        {
            AR_UI.DOAnchorPosX(0, 0.25f);
            Land.SetActive(true);
            Found = true;
        }
    }
}
