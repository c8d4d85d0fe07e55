/*
 * Takes, previews, saves and shares photos through CaptureAndSave and NativeShare. Shot hides the
 * UI groups, then a coroutine captures the screen, waits for a texture and shows it as a preview
 * under a fading white flash. Afterwards it either opens the naming window through the Main_2
 * reference or, in Scenes3 mode, saves straight to the gallery. The tex and path fields are shared
 * by the plugin callbacks, the coroutine, Save, Share and CloseShotImage.
 */
using System.Collections;
using System.IO;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;
using BelteMex.Tween;
using DG.Tweening;
public class PreviewCapture : MonoBehaviour
{
    private Texture2D tex;
    public CanvasGroup[] Shothing;
    public CanvasGroup white;
    public InputField Name;
    public Image Shotimage;
    public GameObject Logoshow;
    public Main_2 mian;
    public string path;
    public Text debug;
    CaptureAndSave snapShot;
    public bool Scenes3;
    void OnDestroy()
    {
        DestroyImmediate(tex);
    }
    void Start()
    {
        snapShot = FindObjectOfType<CaptureAndSave>();
    }
    void Update()
    {

    }
    void OnEnable()
    {
        CaptureAndSaveEventListener.onError += new CaptureAndSaveEventListener.OnError(OnError);
        CaptureAndSaveEventListener.onSuccess += new CaptureAndSaveEventListener.OnSuccess(OnSuccess);
        // OnScreenShot is added to the plugin's screenshot delegate so that a captured texture
        // ends up in tex.
        CaptureAndSaveEventListener.onScreenShotInvoker += new CaptureAndSaveEventListener.OnScreenShot(OnScreenShot);
    }
    void OnDisable()
    {
        CaptureAndSaveEventListener.onError -= new CaptureAndSaveEventListener.OnError(OnError);
        CaptureAndSaveEventListener.onSuccess -= new CaptureAndSaveEventListener.OnSuccess(OnSuccess);
        CaptureAndSaveEventListener.onScreenShotInvoker -= new CaptureAndSaveEventListener.OnScreenShot(OnScreenShot);
    }
    void OnError(string error)
    {
        Debug.Log("Error : " + error);
    }
    void OnSuccess(string msg)
    {
        // The success message is stored as path, which Share then polls for as a file on disk.
        path = msg;
        debug.text = "Success : " + msg;
        Debug.Log("Success : " + msg);
    }
    void OnScreenShot(Texture2D tex2D)
    {
        tex = tex2D;
    }
   
    public void Shot()
    {
        // Clearing path makes a later Share wait for the new file instead of the previous one.
        path = string.Empty;
        Logoshow.SetActive(true);
        if (!Scenes3)
        {
            Name.text = string.Empty;
        }
        // Every group is made invisible and click-through; the coroutine brings back only the
        // first group.
        for (int i = 0; i < Shothing.Length; i++)
        {
            Shothing[i].blocksRaycasts = false;
            Shothing[i].alpha = 0;
        }
        // A capture that is still running is stopped, so only one coroutine writes tex and the
        // preview at a time.
        if (CS != null)
        {
            StopCoroutine(CS);
            CS = null;
        }
        CS = CaptureShot();
        StartCoroutine(CS);
    }
    public void Share()
    {
        StartCoroutine(delayedShare());
    }
   
    IEnumerator delayedShare()
    {
        debug.text = "share:" + path;
        print("share:" + path);
        // Polls every half second until the file exists, so with an empty path it keeps waiting
        // until a success callback sets path.
        while (!File.Exists(path))
        {
            
            yield return new WaitForSeconds(0.5f);
        }
        NativeShare.Share(path, true, "JT_share");
        yield return null;
    }
    Texture2D GetPicture(string path)
    {
        // LoadImage resizes the 1x1 texture to the size of the decoded image.
        Texture2D Tex = new Texture2D(1, 1);
        byte[] Ba = File.ReadAllBytes(path);
        Tex.LoadImage(Ba);
        return Tex;
    }
    IEnumerator CS = null;
    IEnumerator CaptureShot()
    {
        if (Scenes3)
        {
            // In this mode the capture is saved to a file named with the prefix and a
            // yyyyMMddHHmmss timestamp, then read back after half a second to build the preview.
            snapShot.FILENAME_PREFIX = "QuaneroHeart_";
            string fileName = "QuaneroHeart_" + string.Format("{0}.jpg", System.DateTime.Now.ToString("yyyyMMddHHmmss"));
            // 儲存路徑
            string allPath = Application.persistentDataPath + "/" + fileName;
            path = allPath;
            snapShot.CaptureAndSaveAtPath(allPath, ImageType.JPG);
            yield return new WaitForSeconds(0.5f);
            tex = GetPicture(allPath);
        }
        else
            snapShot.GetFullScreenShot(ImageType.JPG);
        // Waits in fixed-update steps until OnScreenShot or the read-back has set tex.
        while (tex == null)
        {
            yield return new WaitForFixedUpdate();
        }

        var rec = new Rect(0, 0, tex.width, tex.height);
        var spriteToUse = Sprite.Create(tex, rec, new Vector2(0, 0), 100);
        Shotimage.sprite = spriteToUse;
        TweenParameter tp = this.CreateTween(0.5f,delegate(object o,float t,RunState s){
            white.alpha = Mathf.Lerp(1, 0, t);
        }, TweenFunctionType.linear);
        tp.StartTween();
        // The first group reappears and blocks clicks behind it but stays non-interactable; Save,
        // or the Scenes3 branch below, turns interaction back on.
        tp.FinalAction= delegate(TweenParameterBase x){
            Shotimage.raycastTarget = true;
            Shothing[0].alpha = 1;
            Shothing[0].blocksRaycasts = true;
            Shothing[0].interactable = false;
            Logoshow.SetActive(false);
        };

        yield return new WaitForSeconds(0.5f); 
        if (!Scenes3)
            mian.Windowshow(0);
        else
        {
            snapShot.SaveTextureToGallery(tex, ImageType.JPG);
             Shothing[0].interactable = true;
        }

        // Clearing CS marks that no capture is running, so the next Shot has nothing to stop.
        CS = null;
        yield return null;
    }

    public void Save(bool save)
    {
         
        // Without Scenes3, the typed name becomes the gallery file prefix; Scenes3 always uses its
        // fixed prefix.
        if (save)
        {
            if (!Scenes3)
            {
                mian.Windowshow(-1);
                snapShot.FILENAME_PREFIX = Name.text;
                snapShot.SaveTextureToGallery(tex, ImageType.JPG);
            }
            else
            {
                
                snapShot.FILENAME_PREFIX = "QuaneroHeart_";
                snapShot.SaveTextureToGallery(tex, ImageType.JPG);
                
            }
        }
        else
        {
            mian.Windowshow(-1);
            CloseShotImage();
        }
        Shothing[0].interactable = true;
    }
    public void CloseShotImage()
    {
        Shotimage.raycastTarget = false;
        Shothing[0].blocksRaycasts = false;
        Shothing[1].blocksRaycasts = false;
        float[] nowalpha = new float[Shothing.Length];
        for (int i = 0;i<Shothing.Length;i++)
        {
            nowalpha[i] = Shothing[i].alpha;
        }
        TweenParameter tp = this.CreateTween(0.5f,delegate (object o, float t, RunState s) {
            // Each group fades from its captured alpha: the first group goes to 0 and every other
            // group goes to 1.
            Shothing[0].alpha = Mathf.Lerp(nowalpha[0], 0, t);
            for (int i = 1; i < Shothing.Length; i++)
            {
                Shothing[i].alpha = Mathf.Lerp(nowalpha[i], 1, t);
            }
        }, TweenFunctionType.linear);
        tp.StartTween();
        tp.FinalAction = delegate (TweenParameterBase x)
        {
            // Clearing tex makes the next capture's wait loop hold until a fresh texture arrives.
            Destroy(tex);
            tex = null;
            for (int i = 1; i < Shothing.Length; i++)
            {
                Shothing[i].blocksRaycasts = true;
            }
            Shothing[1].DOFade(1,0.5f).OnComplete(delegate() {
                if(!Scenes3)
                    mian.Windowshow(-1);
            });
        };
    }
}
