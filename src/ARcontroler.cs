/*
 * Runs the whole AR scene flow from one MonoBehaviour. An intro coroutine flies a bird along
 * waypoints and types the narration line by line, then turns on image tracking. When a target is
 * recognised, its content tweens into view, the side buttons appear and the bird flies to that
 * target's scene spot, where a hotspot collider scales in. Tapping a hotspot opens an info window
 * that lowers the background music, and closing it brings back the hotspot, the buttons and AR
 * interaction. oldbtn (selected spot, -1 for none), Found and Notrount are shared by all methods,
 * and each coroutine is kept in a field (Op, Bg, C) so a new request stops the running one first.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using BelteMex.Tween;
using DG.Tweening;

public class ARcontroler : MonoBehaviour {
    public Transform windowsshow;
    public Image[] contentImg;
    public Text[] contentText;
    public Text contentTitle;
    /// <summary>
    /// Index of the selected scene spot into DataAni, Colliderobj and POSparent's children; -1
    /// means no spot is selected and the bird orbits instead.
    /// </summary>
    public int oldbtn=-1;
    [SerializeField]
    public Data[] btndata;
    public Camera ARcamera;
    public GameObject ImageTarget;
    public Transform Focusimage;
    public Transform Obj;
    public CanvasGroup TextSign;
    public Transform parent;
    public Transform[] ShowBtns;
    public AudioSource audiosound;
    public AudioSource BGMset;
    public Transform colliderpar;
    public Text Opentext;
    public AudioClip Openrecord;
    public Transform Birdrotatepos;
    public Transform Birdlookpos;
    [SerializeField]
    public SceneAni[] DataAni;
    public Transform POSparent;
    public Transform Scene;
    public Animator[] touchpoint;
    public bool ARscene;
    public ARControll_new artestcode;
    /// <summary>
    /// Openning types openword[i] and then waits opentime[i] seconds, looping over opentime, so
    /// openword needs at least as many entries.
    /// </summary>
    public string[] openword;
    public float[] opentime;
    public Transform Bird;
    public Transform birdpar;
    public Transform StartBird;
    public Transform[] Startposparent;
    UIChange uichange;
    public PreviewCapture camerashot;
    /// <summary>
    /// True while the bird is flying or parked at a spot; Update rotates birdpar only while it is
    /// false, and only the final turn of the orbit return in BirdToposition clears it.
    /// </summary>
    bool Notrount;


    /// <summary>
    /// Set only when the target reveal tween finishes; Update uses it to switch from the
    /// scan-prompt pulse to orbiting and hotspot raycasts.
    /// </summary>
    public bool Found;
    bool tracking;
    bool isShow;
    bool unopen;
    Animator birdani;
    GameObject[] Colliderobj;
    Vector3[] Colliderobjscale;
    Transform[] Startpath;
    /// <summary>
    /// Positions of ShowBtns captured in Start; Btnsshow uses indices 0 to 2 as the shown layout
    /// and 3 to 5 as the hidden layout.
    /// </summary>
    Vector3[] BTNpos=new Vector3[6];
    [System.Serializable]
    public class Data
    {
        public string Title;
        [TextArea(1,7)]
        [SerializeField()]
        public string [] content;
        public Sprite[] img;
    }
    [System.Serializable]
    public class SceneAni
    {
        public Animator[] ani = new Animator[2];
    }
    bool windowshowed;
    bool Btnshowed;
    TweenParameter wtp;
    TweenParameter tween;
    void Awake()
    {
        uichange = FindObjectOfType<UIChange>();
        birdpar.gameObject.SetActive(false);
        windowsshow.transform.localPosition = new Vector3(0f, 0f, 0f);
        // Each child of colliderpar supplies its first child as a hotspot and that hotspot's
        // child(0).child(0) Animator. The inspector scale is saved so ColliderControll can grow
        // the hotspot back from zero.
        Colliderobj = new GameObject[colliderpar.childCount];
        touchpoint = new Animator[colliderpar.childCount];
        Colliderobjscale = new Vector3[colliderpar.childCount];
        int count = 0;
        foreach (Transform a in colliderpar)
        {
            Colliderobj[count] = a.GetChild(0).gameObject;
            touchpoint[count]= Colliderobj[count].transform.GetChild(0).GetChild(0).GetComponent<Animator>();
            Colliderobjscale[count] = Colliderobj[count].transform.localScale;
            Colliderobj[count].transform.localScale = Vector3.zero;
            Colliderobj[count].gameObject.SetActive(false);
            count++;
        }
        // Only Startposparent[0] supplies the intro waypoints; Startposparent[1] is used later as
        // the exit point.
        Startpath = new Transform[Startposparent[0].childCount];
        int count2 = 0;
        foreach(Transform b in Startposparent[0])
        {
            Startpath[count2] = b.transform;
            count2++;
        }
    }
    void Start()
    {
        birdani = Bird.GetChild(0).GetComponent<Animator>();
        // Read before Btnsshow(false) moves the buttons, so BTNpos keeps the layout as placed in
        // the scene.
        for (int i = 0; i < ShowBtns.Length; i++)
        {
            BTNpos[i] = ShowBtns[i].localPosition;
        }
        windowsshow.GetComponent<CanvasGroup>().blocksRaycasts = false;
        windowsshow.GetComponent<CanvasGroup>().alpha = 0f;
        Btnsshow(false, -1);
    }
    /// <summary>
    /// Resets the intro bird to the first waypoint at zero scale, hidden, and stops any running
    /// intro. With awake true it starts Openning again; otherwise it only slides the narration
    /// panel down to y -250 and clears its text.
    /// </summary>
    public void openAni(bool awake)
    {
        audiosound.clip = null;
        audiosound.Stop();
        TextSign.gameObject.SetActive(false);
        Focusimage.gameObject.SetActive(false);
        StartBird.transform.position = Startpath[0].position;
        StartBird.transform.localScale = Vector3.zero;
        StartBird.gameObject.SetActive(false);
        if (Op != null)
        {
            StopCoroutine(Op);
            Op = null;
        }
        if (awake)
        {
            Op = Openning();
            StartCoroutine(Op);
        }
        else
        {
            Opentext.transform.parent.GetComponent<RectTransform>().DOAnchorPosY(-250, 0.5f).SetEase(Ease.OutBack).OnComplete(()=> {
                Opentext.text = string.Empty;
            });
        }
    }
    /// <summary>
    /// Jumps to the state Openning reaches at its end: it kills the intro tweens, stops narration,
    /// shows the scan prompt and sets ARscene. Tracking is enabled only once the narration panel
    /// has slid away.
    /// </summary>
    public void SkipOpen()
    {
        if (Op != null)
        {
            StopCoroutine(Op);
            Op = null;
        }
        StartBird.DOKill();
        BGMset.DOKill();
        Opentext.transform.parent.GetComponent<RectTransform>().DOKill();
        Opentext.transform.parent.GetComponent<RectTransform>().DOAnchorPosY(-250, 0.5f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            Trackable(true);
        });
        audiosound.Stop();
        audiosound.clip = null;
        TextSign.gameObject.SetActive(true);
        Focusimage.gameObject.SetActive(true);
        StartBird.GetChild(0).GetComponent<Animator>().SetTrigger("IdleAnim01");
        StartBird.gameObject.SetActive(false);
        BGMset.DOFade(0.3f, 1f);
        ARscene = true;
    }
    IEnumerator Op;
    /// <summary>
    /// The bird follows a 5 s path while scaling to full size over 3.5 s. The panel then rises and
    /// music drops to 0.1 as narration plays, each line is typed, and the bird flies off to
    /// Startposparent[1]. Tracking is enabled only when it arrives there.
    /// </summary>
    IEnumerator Openning()
    {
        audiosound.clip = Openrecord;
        StartBird.gameObject.SetActive(true);
        StartBird.GetChild(0).GetComponent<Animator>().SetTrigger("Fly_start");
        StartBird.DOScale(Vector3.one, 3.5f);
        int countID = 0;
        Vector3[] path = new Vector3[Startpath.Length];
        foreach (Transform Posi in Startpath)
        {
            path[countID] = Posi.position;
            countID++;
        }
        // A world-space CatmullRom path through every waypoint, with SetLookAt keeping the bird
        // facing along it. On arrival the bird turns to y 180 and then plays startOpen.
        StartBird.DOPath(path, 5f, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(Ease.OutQuad).SetOptions(false, AxisConstraint.None, AxisConstraint.None).SetLookAt(0.01f).OnComplete(() =>
        {
            StartBird.DOLocalRotate(new Vector3(5, 180, 0), 0.5f).OnComplete(() =>
            {
                StartBird.GetChild(0).GetComponent<Animator>().SetTrigger("startOpen");
            });
        });

        RectTransform Openimg = Opentext.transform.parent.GetComponent<RectTransform>();
        Opentext.text = string.Empty;
        // Matches the 5 s path duration, so narration starts after the bird lands.
        yield return new WaitForSeconds(5f);
        audiosound.DOFade(0.8f, 1f);
        BGMset.DOFade(0.1f, 1f);
        Openimg.DOAnchorPosY(0f, 0.5f).SetEase(Ease.OutBack);
        yield return new WaitForSeconds(0.5f);
        audiosound.Play();
        yield return new WaitForSeconds(0.8f);
        // One character is typed every 0.18 s, so a 20-character line takes 3.6 s before its pause
        // of opentime[i] seconds.
        for (int i = 0; i < opentime.Length; i++)
        {
            Opentext.text = string.Empty;
            string a = Opentext.text;
            int count = Opentext.text.Length;
            while (a.Length < openword[i].Length)
            {
                a = a + openword[i].Substring(count, 1);
                Opentext.text = a;
                count++;
                yield return new WaitForSeconds(0.18f);
            }
            yield return new WaitForSeconds(opentime[i]);

        }
        StartBird.GetChild(0).GetComponent<Animator>().SetTrigger("Fly_start");
        Openimg.DOAnchorPosY(-250f, 0.5f).SetEase(Ease.OutBack);
        // Waits until the animator is actually in Fly_Loop before the exit move starts.
        while (!StartBird.GetChild(0).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Fly_Loop"))
        {
            yield return new WaitForFixedUpdate();
        }
        StartBird.transform.DOLocalMove(Startposparent[1].localPosition, 2f, false).OnComplete(() =>
        {
            StartBird.gameObject.SetActive(false);
            Trackable(true);
        });
        yield return new WaitForSeconds(0.5f);
        TextSign.gameObject.SetActive(true);
        Focusimage.gameObject.SetActive(true);
        
        BGMset.DOFade(0.3f,1f);
        ARscene = true;
        yield return new WaitForEndOfFrame();
        // Clearing Op tells openAni and SkipOpen that no intro is running.
        Op = null;
        yield return null;
    }
    /// <summary>
    /// Toggles the selection. A new id retracts the previous spot's hotspot, resets its animators
    /// and sends the bird to the new spot. The same id again deselects it and sends the bird back
    /// to orbit.
    /// </summary>
    void ClickBTN(int id)
    {
        if (id!=oldbtn)
        {
            if (oldbtn != -1)
            {
                ColliderControll(false, oldbtn);
                foreach (Animator a in DataAni[oldbtn].ani)
                {
                    a.SetTrigger("00");
                }
            }
            BirdMove(true, id);
            oldbtn = id;
        }
        else if(id==oldbtn)
        {
            if (id != -1)
            {
                ColliderControll(false, id);
                foreach (Animator a in DataAni[id].ani)
                {
                    a.SetTrigger("00");
                }
            }
            oldbtn = -1;
            BirdMove(true, -1);
        }
    }
    /// <summary>
    /// Shows or hides one spot's hotspot, scaling it between zero and the scale saved in Awake over
    /// 0.5 s; ID -1 is ignored.
    /// </summary>
    void ColliderControll(bool op,int ID)
    {
        if (op)
        {
            if (ID != -1)
            {
                Colliderobj[ID].SetActive(true);
                Colliderobj[ID].transform.DOScale(Colliderobjscale[ID], 0.5f);
            }
        }
        else 
        {
            if (ID != -1)
            {
                Colliderobj[ID].SetActive(false);
                Colliderobj[ID].transform.DOScale(Vector3.zero, 0.5f);
            }
        }
    }

    /// <summary>
    /// Restarts BirdToposition for ID after stopping any flight in progress, so two coroutines
    /// never steer the bird at once.
    /// </summary>
    void BirdMove(bool topos, int ID)
    {
        Notrount = true;
        if (Bg != null)
        {
            StopCoroutine(Bg);
            Bg = null;
        }
        Bg=BirdToposition(ID);
        StartCoroutine(Bg);
    }
    IEnumerator Bg;
	IEnumerator BirdToposition(int ID)
    {
        Notrount = true;
        // Kills tweens still running on the bird, so an interrupted flight does not fight the new
        // path.
        Bird.DOKill();
        if (ID!=-1)
        {
            // Reparenting to POSparent lets the path use the local coordinates of the target
            // child.
            Bird.transform.parent = POSparent;
            yield return new WaitForFixedUpdate();
            if (!birdani.GetCurrentAnimatorStateInfo(0).IsName("Fly_Loop"))
            {
                birdani.SetTrigger("Fly_start");
                while (!birdani.GetCurrentAnimatorStateInfo(0).IsName("Fly_Loop"))
                {
                    yield return new WaitForFixedUpdate();
                }
            }

            // Duration is distance divided by 3, with a 3 s floor: 6 units gives 2 s, which is
            // raised to 3 s, while 15 units gives 5 s.
            float time = Vector3.Distance(Bird.transform.position, POSparent.GetChild(ID).transform.position) / 3;
            if (time < 3) time = 3f;
            Vector3 oripos = Bird.transform.localPosition;
            // The midpoint is lifted 3 units so the CatmullRom path arcs over the scene instead of
            // running straight.
            Vector3 Middle_pos = (oripos + POSparent.GetChild(ID).transform.localPosition) / 2 + new Vector3(0, 3f, 0f);
            yield return new WaitForFixedUpdate();
            Vector3[] path =new Vector3[] { Bird.transform.localPosition, Middle_pos, POSparent.GetChild(ID).transform.localPosition };
            yield return new WaitForEndOfFrame();
            artestcode.ChangeID(ID,time);
            // AxisConstraint.X stops the look-at from pitching the bird. On arrival the bird turns
            // to the spot's own rotation and plays Fly_End.
            Bird.transform.DOLocalPath(path, time, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(Ease.OutQuad).SetOptions(false, AxisConstraint.None, AxisConstraint.X).SetLookAt(0.1f).OnComplete(()=> {
                Bird.transform.DOLocalRotate(POSparent.GetChild(ID).transform.localEulerAngles, 0.5f);
                birdani.SetTrigger("Fly_End");
            });
            // The spot animations start only once Fly_End is playing, and the hotspot appears 0.5
            // s after that.
            while (!birdani.GetCurrentAnimatorStateInfo(0).IsName("Fly_End"))
                {
                    yield return new WaitForFixedUpdate();
                }

            foreach (Animator a in DataAni[ID].ani)
            {
                a.SetTrigger("01");
            }
            yield return new WaitForSeconds(0.5f);
            ColliderControll(true, ID);


        }
        else
        {
            // Orbit branch: the bird goes back under birdpar, reset to zero rotation, so Update's
            // rotation of birdpar carries it round.
            birdpar.localRotation = Quaternion.Euler(Vector3.zero);
            yield return new WaitForEndOfFrame();
            Bird.transform.parent = birdpar;
            yield return new WaitForEndOfFrame();
            if (!birdani.GetCurrentAnimatorStateInfo(0).IsName("Fly_Loop"))
            {
                birdani.SetTrigger("Fly_start");
                while (!birdani.GetCurrentAnimatorStateInfo(0).IsName("Fly_Loop"))
                {
                    yield return new WaitForFixedUpdate();
                }
            }

            // Projects the bird's local position onto the XZ plane and scales it to radius 0.5 to
            // get the nearest orbit point; for example, local (3, y, 4) is 5 away and maps to
            // (0.3, 0, 0.4).
            float bx = Bird.transform.localPosition.x;
            float bz = Bird.transform.localPosition.z;
            Vector2 lastvect2 = new Vector2(bx, bz);
            float dis = Vector2.Distance(lastvect2, Vector2.zero);
            Vector3 newvect2;
            
                newvect2 = new Vector3(0.5f * bx / dis, 0f, 0.5f * bz / dis);
            
            yield return new WaitForEndOfFrame();
            Birdrotatepos.transform.localPosition = newvect2;
            yield return new WaitForEndOfFrame();
            // Duration is ten times the distance to the orbit point, so 0.2 units takes 2 s.
            float times = Vector3.Distance(Bird.transform.localPosition, newvect2) * 10;
            Vector3 Middle_pos =(Bird.transform.localPosition+Birdrotatepos.transform.localPosition)/2;
            // A midpoint below -0.0267 is raised by 0.03 so the arc does not dip under that
            // height.
            if (Middle_pos.y < -0.0267f) Middle_pos = Middle_pos + new Vector3(0, 0.03f, 0);
            Vector3[] paths = new Vector3[] { Bird.transform.localPosition, Middle_pos, Birdrotatepos.transform.localPosition };
            // Final heading: x from -0.5 to 0.5 maps to 0 to 180 degrees, and negative z mirrors
            // it to 180 to 360. So (0.3, 0, 0.4) gives 144 and (0.3, 0, -0.4) gives 216.
            float alpha = ((newvect2.x + 0.5f) / 1) * 180f;
            if (newvect2.z < 0f)
            {
                alpha = 180 + ( 180-alpha);
            }
            float disaplha;
            artestcode.ChangeID(ID, times);
            Bird.transform.DOLocalPath(paths, times, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(Ease.OutQuad).SetOptions(false, AxisConstraint.None, AxisConstraint.X).SetLookAt(0.1f).OnComplete(() =>
            {
                // When alpha differs from the bird's localRotation.y value by more than 180, alpha
                // is shifted down by 360 before the 1.5 s turn. Orbiting resumes only after that
                // turn completes.
                disaplha = Mathf.Abs(alpha - Bird.transform.localRotation.y);
                if (disaplha > 180) alpha = -(360-alpha);
                Bird.transform.DOLocalRotate(new Vector3(0f, alpha, 0f), 1.5f).OnComplete(()=> {
                    Notrount = false;
                });
            });
        }
        Bg = null;
        yield return null;
    }
    /// <summary>
    /// Opens (up true) or closes the info window with a 1.2 s easeInOutBack tween of its alpha and
    /// scale, starting from their current values. uichange.cover blocks input during the tween, and
    /// artestcode.ARscene is off meanwhile.
    /// </summary>
    public void windowsshowhide(bool up)
    {
        windowshowed = up;
        artestcode.ARscene = false;
        windowsshow.GetComponent<CanvasGroup>().blocksRaycasts = false;
        Vector3 toscale;
        Vector3 nowscale = windowsshow.localScale;
        float old = windowsshow.GetComponent<CanvasGroup>().alpha;
        float alpha = 0f;
        audiosound.Stop();
        if (up)
        {
            toscale = Vector3.one;
            alpha = 1f;
            // Opening hides the side buttons, sets narration volume to 0.8 and lowers music to
            // 0.05. For spot 5 it also calls artestcode.ARsceneControl(false), which closing
            // reverses.
            Btnsshow(false, oldbtn);
            audiosound.volume = 0.8f;
            BGMset.DOFade(0.05f, 1f);
            if (oldbtn == 5) artestcode.ARsceneControl(false);
        }
        else
        {
            toscale = Vector3.zero;
            alpha = 0f;
            audiosound.volume = 0;
            audiosound.Stop();
            audiosound.clip = null;
            BGMset.DOFade(0.3f, 1f);
        }
        uichange.cover.blocksRaycasts = true;
        tween = BelteMex.Tween.TweenParameter.NewTween(this, string.Empty, 1.2f, (o, t, s) =>
        {
            windowsshow.GetComponent<CanvasGroup>().alpha = Mathf.Lerp(old, alpha, t);
            windowsshow.localScale = Vector3.Lerp(nowscale, toscale, t);
        }, TweenFunctionType.easeInOutBack, 0f, BelteMex.Tween.LoopType.None, 0, 0, 1, null, (Y) =>
        {

        }, (Y) =>
        {
            // When closing finishes, the hotspot that ColliderHit deactivated comes back and the
            // buttons slide in. The cover is released when the Btnsshow tween ends.
            if (up==false)
            {
                if (oldbtn != -1)
                    Colliderobj[oldbtn].SetActive(true);
                windowsshow.GetComponent<CanvasGroup>().blocksRaycasts = false;
                Btnsshow(true, oldbtn);
                artestcode.ARscene = true;
                audiosound.Stop();
                audiosound.clip = null;
                if(oldbtn==5) artestcode.ARsceneControl(true);
            }
            else
            {
                uichange.cover.blocksRaycasts = false;
                windowsshow.GetComponent<CanvasGroup>().blocksRaycasts = true;
            }
        },1f);
        tween.RunTween();
    }
    /// <summary>
    /// Returns to the scanning state: it parks the content 100 units up, hides the intro bird and
    /// orbit, closes any open window and deselects the spot. It then hides the buttons and fades
    /// TextSign in over 0.25 s.
    /// </summary>
    void Resett()
    {
        Found = false;
        ImageTarget.transform.parent.localPosition = new Vector3(0, 100f, 0f);
        StartBird.transform.position = Startpath[0].position;
        StartBird.transform.localScale = Vector3.zero;
        StartBird.gameObject.SetActive(false);
        if (oldbtn != -1)
        {
            if (windowshowed)
            {
                windowsshowhide(false);
            }
            ColliderControll(false, oldbtn);
            oldbtn = -1;
            BirdMove(true, -1);
        }
        if (Btnshowed)
        {
           
            Btnsshow(false, -1);
        }
        tracking = false;
        isShow = false;
        Obj.gameObject.SetActive(false);
        uichange.cover.blocksRaycasts = false;
        birdpar.gameObject.SetActive(false);
        BelteMex.Tween.TweenParameter tween = BelteMex.Tween.TweenParameterExtension.CreateTween(this, 0.25f, (o, t, s) =>
        {
            TextSign.alpha = Mathf.Lerp(0f, 1f, t);
        }, TweenFunctionType.linear, null, 0, BelteMex.Tween.LoopType.None, 0, 1, false);
        tween.StartTween();
    }
    /// <summary>
    /// Slides ShowBtns 0 to 2 to BTNpos 0 to 2 (show) or 3 to 5 (hide) over 1 s with easeOutBack. A
    /// running instance is stopped first, so the new slide starts from wherever the old one left
    /// off.
    /// </summary>
    public void Btnsshow(bool show,int id)
    {
        Btnshowed = show;
        if (wtp != null&& wtp.IsPlaying)
        {
            wtp.StopTween();
            wtp = null;
        }
        Vector3[] ori= new Vector3[3];
        float goapla=0;
        // Only the first two buttons have their alpha and raycast blocking driven.
        float[] nowalpha = new float[2] { ShowBtns[0].GetComponent<CanvasGroup>().alpha, ShowBtns[1].GetComponent<CanvasGroup>().alpha };
        for (int i = 0; i < ori.Length; i++)
        {
            ori[i] = ShowBtns[i].localPosition;
        }
        Vector3[] topos=new Vector3[3];
        ShowBtns[0].GetComponent<CanvasGroup>().blocksRaycasts = false;
        ShowBtns[1].GetComponent<CanvasGroup>().blocksRaycasts = false;
        if (show)
        {
            goapla = 1;
            for (int i = 0; i < topos.Length ; i++)
            {
                topos[i] = BTNpos[i];
            }
        }
        else
        {
            goapla = 0;
            for(int i=0;i< topos.Length;i++)
            {
                topos[i] = BTNpos[i + 3];
            }
        }
        // The cover blocks all input during the slide and is released in FinalAction.
        uichange.cover.blocksRaycasts = true; 
        wtp = BelteMex.Tween.TweenParameterExtension.CreateTween(this, 1, (object o, float t, BelteMex.Tween.RunState s) =>
        {
            ShowBtns[0].localPosition = Vector3.LerpUnclamped(ori[0], topos[0], t);
            ShowBtns[1].localPosition = Vector3.LerpUnclamped(ori[1], topos[1], t);
            ShowBtns[2].localPosition = Vector3.LerpUnclamped(ori[2], topos[2], t);
            ShowBtns[0].GetComponent<CanvasGroup>().alpha=Mathf.Lerp(nowalpha[0], goapla, t);
            ShowBtns[1].GetComponent<CanvasGroup>().alpha = Mathf.Lerp(nowalpha[1], goapla, t);
            // Buttons become clickable again only past 90% of a show tween; a hide leaves them
            // blocked.
            if (t > 0.9f && Btnshowed)
            {
                if (ShowBtns[0].GetComponent<CanvasGroup>().blocksRaycasts == false)
                {
                    ShowBtns[0].GetComponent<CanvasGroup>().blocksRaycasts = true;
                    ShowBtns[1].GetComponent<CanvasGroup>().blocksRaycasts = true;
                }
            }
        }, BelteMex.Tween.TweenFunctionType.easeOutBack, null, 0, BelteMex.Tween.LoopType.None);
        wtp.StartTween();
        wtp.FinalAction = (x) =>
        {
            uichange.cover.blocksRaycasts = false;
        };
    }
    public void TextAllshow(int i)
    {

    }
	/// <summary>
	/// Before a target is found, this pulses Focusimage between scale 0.9 and 1.1 and requests
	/// continuous autofocus on a stationary touch. After that, it orbits birdpar at 25 degrees per
	/// second unless Notrount is set, and handles hotspot taps.
	/// </summary>
	void Update () {
        if (!Found)
        {
            Focusimage.localScale = new Vector3(1f, 1f, 1f) + new Vector3(1f, 1f, 1f) * Mathf.Sin(Time.time*8f)*0.1f;
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Stationary)
                {
                    if (Vuforia.CameraDevice.Instance.IsActive())
                    {
                        Vuforia.CameraDevice.Instance.SetFocusMode(Vuforia.CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
                    }
                }
            }
        }
        else
        {
            if(!Notrount)
            birdpar.Rotate(Vector3.up, 25f * Time.deltaTime);
            MobileInput();
        }
	}
    /// <summary>
    /// Hides the touched hotspot while the window is open; closing the window reactivates the
    /// hotspot for oldbtn.
    /// </summary>
    void ColliderHit(RaycastHit hit)
    {
        hit.collider.gameObject.SetActive(false);
        windowsshowhide(true);
    }

    private void MouseInput()
    {
        Ray ray = ARcamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        if (Input.GetMouseButton(0) && Physics.Raycast(ray, out hit))
        {
            if (hit.collider.tag == "Ray")
                ColliderHit(hit);
        }
    }

    /// <summary>
    /// Only a single touch in its Began phase casts a ray from ARcamera, and a hit on a collider
    /// tagged "Ray" opens the info window.
    /// </summary>
    private void MobileInput()
    {
        if (Input.touchCount <= 0) return;

        if (Input.touchCount == 1 && Input.touches[0].phase == TouchPhase.Began)
        {
            Ray ray = ARcamera.ScreenPointToRay(Input.touches[0].position);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit))
            {
                if (hit.collider.tag == "Ray")
                    ColliderHit(hit);
            }
        }
    }
    /// <summary>
    /// Switches the camera device only when ARCamSet.cam differs from op, copies op into
    /// artestcode.ARscene and restarts Cam. ARscene here stays false until Cam sets it again.
    /// </summary>
    public void OpenCam(bool op)
    {
        ARscene = false;
        if (ARCamSet.cam != op)
        {
            ARCamSet.SetCameraDevice(op);
        }
        artestcode.ARscene = op;
        if(C!=null)
        {
            StopCoroutine(C);
            C = null;
        }
        C = Cam(op);
        StartCoroutine(C);
    }
    public void BtnReset()
    {
        if (windowshowed)
            windowsshowhide(false);
    }
    IEnumerator C;
    /// <summary>
    /// Always resets and disables tracking first. Turning on waits 1 s before showing the scan
    /// prompt and re-enabling tracking; turning off leaves tracking disabled.
    /// </summary>
    IEnumerator Cam(bool o)
    {
        Resett();
        Trackable(false);
        if (o)
        {
            Found = false;
            yield return new WaitForSeconds(1);
            TextSign.gameObject.SetActive(true);
            Focusimage.gameObject.SetActive(true);
            StartBird.gameObject.SetActive(false);
            ARscene = true;
            Trackable(true);
            C = null;
        }
        else
        {
            C = null;
        }
        yield return null;
    }
    /// <summary>
    /// If the content has already been revealed, losing the target leaves it in place and calls
    /// artestcode.open(true, oldbtn). Otherwise any reveal tween is stopped, the content is parked
    /// at y 100 and the scan prompt returns.
    /// </summary>
    public void TrackLost()
    {
        isShow = false;
        tracking = false;
        if (Imgtp != null && Imgtp.IsPlaying)
            Imgtp.StopTween();
        if (Found == true)
        {
            ImageTarget.transform.parent.localPosition = Vector3.zero;

            artestcode.open(true ,oldbtn);
        }
        else
        {
            ImageTarget.transform.parent.localPosition = new Vector3(0,100f,0);
            Obj.gameObject.SetActive(false);
            TextSign.gameObject.SetActive(true);
            TextSign.alpha = 1f;
            Focusimage.gameObject.SetActive(true);
            Btnsshow(false, 0);
        }
    }
    TweenParameter Imgtp;
	/// <summary>
	/// Ignored unless ARscene is set. ID is one-based, so ID 1 selects spot 0 and ID 0 selects
	/// none. The first detection drops the content from y 100 to zero over 1.2 s with overshoot,
	/// then sets Found, shows the buttons and selects the spot.
	/// </summary>
	public void TrackableFound(int ID){
        if (ARscene)
        {
            if (!Found)
            {
                TextSign.alpha = 0f;
                TextSign.gameObject.SetActive(false);
                Focusimage.gameObject.SetActive(false);
                Focusimage.localScale = Vector3.zero;
                birdpar.gameObject.SetActive(true);
                Obj.gameObject.SetActive(true);
                Imgtp = BelteMex.Tween.TweenParameterExtension.StartTween(this, 1.2f, (o, t, s) =>
                {
                    ImageTarget.transform.parent.localPosition = Vector3.LerpUnclamped(new Vector3(0, 100f, 0f), Vector3.zero, t);
                }, BelteMex.Tween.TweenFunctionType.easeOutBack);
                Imgtp.FinalAction = (x) =>
                {
                    Found = true;
                    if (!Btnshowed)
                    {
                        Btnsshow(true, ID - 1);
                    }
                    if ((ID - 1) != -1)
                    {
                        ClickBTN(ID - 1);
                    }
                    isShow = true;
                    birdani.SetTrigger("Fly_start");
                };
            }
            else
            {
                // Later detections stop any button slide where it is and move the bird only if the
                // spot changed.
                if (wtp != null && wtp.IsPlaying)
                    wtp.StopTween();
                if ((ID - 1) != oldbtn)
                {
                    if (oldbtn != -1)
                        ColliderControll(false, oldbtn);
                    BirdMove(true, ID - 1);
                    oldbtn = ID - 1;
                }
            }
            
        artestcode.open(false,oldbtn);
        tracking = true;
        }
    }
    /// <summary>
    /// Enables or disables the Vuforia target behaviour and event handler on every child of the
    /// target parent except the last.
    /// </summary>
    public void Trackable(bool op)
    {
        for (int i = 0; i < (ImageTarget.transform.parent.childCount-1); i++)
        {
            ImageTarget.transform.parent.GetChild(i).GetComponent<Vuforia.ImageTargetBehaviour>().enabled = op;
            ImageTarget.transform.parent.GetChild(i).GetComponent<Vuforia.JTDefaultTrackableEventHandler>().enabled = op;
        }
    }
    /// <summary>
    /// With content found, this returns to scanning in place. Otherwise it leaves AR: it switches
    /// to UI page 0, turns ARscene off here and in artestcode, and hides the prompt.
    /// </summary>
    public void Back()
    {
        if (Found)
        {
            Resett();
            TextSign.gameObject.SetActive(true);
            Focusimage.gameObject.SetActive(true);
        }
        else
        {
            Resett();
            uichange.Change(0);
            ARscene = false;
            artestcode.ARscene = false;
            unopen = false;
            TextSign.gameObject.SetActive(false);
            Focusimage.gameObject.SetActive(false);
        }
        
    }
}
