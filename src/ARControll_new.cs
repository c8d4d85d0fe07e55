/*
 * Lets visitors inspect a tracked model in two modes, driven each frame by touch while ARFound is
 * set. In ARmove mode finger drags set target angles that Calculate eases the Imagetargetpar
 * rotation toward. In Camove mode the camera orbits and zooms around the current player transform.
 * ChangeID and open glide mycamera to a preset in Cameraposs with a tween, then pick the matching
 * playerobjs entry and switch Camove on. ARsceneControl saves the camera poses when the AR scene
 * is hidden and restores them afterwards.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using BelteMex.Tween;

public class ARControll_new : MonoBehaviour
{
    ARcontroler arcontrol;
    private void Awake()
    {
        arcontrol = FindObjectOfType<ARcontroler>();
    }

    public bool Inverse = true;
    private float Sc = 1f;

    public Transform ARCam;
    public Transform player;
    public Transform mycamera;
    public Transform Camerapos;
    public Transform Imagetargetpar;
    public float distance;
    public float MinDistance, MaxDistance;
    public float rotateSpeed, scallSpeed;
    public bool ARFound, ARmove, Camove, ARscene;
    public Transform[] playerobjs;
    public Transform[] Cameraposs;

    Vector3 offsetPosition;
    public Vector3 delta = Vector3.zero;
    public Vector3 lastPos = Vector3.zero;
    /// <summary>
    /// Baselines for the pinch gesture, refreshed each frame two fingers are down.
    /// </summary>
    Touch oldTouch1, oldTouch2; // 上次觸摸點1(手指1)  // 上次觸摸點2(手指2)

    public float scalemin, scalemax;

    #region  移动端
    /// <summary>
    /// Target angles (XAngle, YAngle) are set from input, and the smoothed angles (XA2, YA2, ZA2)
    /// are what is actually applied to Imagetargetpar.
    /// </summary>
    bool isRotating;
    private bool rightpos;
    float XAngle;
    float YAngle;
    private float XA2;
    private float YA2;
    private float ZA2;
    #endregion
    /// <summary>
    /// Slot 0 holds ARCam and slot 1 holds mycamera, saved when the AR scene is hidden during
    /// Camove.
    /// </summary>
    Vector3[] lastCampos;
    Quaternion[] lastrotate;

    public Slider slide;
    bool hasshare;
    public void Shareclick()
    {
        hasshare = true;
    }
    bool oricamera;
    /// <summary>
    /// Hiding while in Camove saves both camera poses and sets oricamera. A later open after
    /// Shareclick restores them, or glides back to arcontrol.oldbtn if nothing was saved. Both
    /// flags are cleared on every open, so a restore happens only once per share.
    /// </summary>
    public void ARsceneControl(bool open)
    {

        if (ARFound != open)
        {
            ARFound = open;
        }
        if (open)
        {
            if (Camove && hasshare)
            {
                if (oricamera)
                {
                    ARCam.position = lastCampos[0];
                    mycamera.position = lastCampos[1];
                    ARCam.rotation = lastrotate[0];
                    mycamera.rotation = lastrotate[1];
                }
                else
                {
                    ChangeID(arcontrol.oldbtn, 1f);
                }
            }
            hasshare = false;
            oricamera = false;
        }
        else
        {
            if (Camove)
            {
                oricamera = true;
                lastCampos = new Vector3[2];
                lastrotate = new Quaternion[2];
                lastCampos[0] = ARCam.position;
                lastCampos[1] = mycamera.position;
                lastrotate[0] = ARCam.rotation;
                lastrotate[1] = mycamera.rotation;
            }
            else
            {
                oricamera = false;
            }
        }
    }
    TweenParameter tp2;
    /// <summary>
    /// Does nothing while ARmove is set. Otherwise it restarts the Change coroutine, cancelling any
    /// glide still running, with index id + 1. For example, id 0 selects Cameraposs[1] and
    /// playerobjs[1].
    /// </summary>
    public void ChangeID(int id, float times)
    {
        if (ARmove)
        {

        }
        else
        {
            int ID = id + 1;
            ARmove = false;
            Camove = false;
            if (CH != null)
            {
                StopCoroutine(CH);
                CH = null;
            }
            CH = Change(ID, times);
            StartCoroutine(CH);
        }
    }
    IEnumerator CH;
    /// <summary>
    /// Stops any running tween and resets the model rotation, then tweens mycamera from its current
    /// pose to Cameraposs[ID]. The end-of-frame waits split the setup across frames. Camove stays
    /// off until the tween's FinalAction runs, so orbit input cannot fight the glide.
    /// </summary>
    IEnumerator Change(int ID, float times)
    {
        if (tp2 != null)
        {
            if (tp2.IsPlaying)
            {
                tp2.StopTween();
            }
            tp2 = null;
        }

        yield return new WaitForEndOfFrame();

        ResetAngle();
        Vector3 pos = mycamera.position;
        Quaternion rotate = mycamera.rotation;
        Quaternion torotate = Cameraposs[ID].rotation;
        Vector3 topos = Cameraposs[ID].position;

        // Index 0 (a call with id -1) ignores the times argument and uses a duration of distance /
        // 4, capped at 3 seconds. For example, 8 units gives 2 s, and 20 units gives 5 s, which is
        // capped to 3 s.
        if (ID == 0)
        {
            float ds = Vector3.Distance(pos, topos);
            times = ds / 4f;
            if(times > 3f)
            {
                times = 3f;
            }
        }
        tp2 = new TweenParameter();

        yield return new WaitForEndOfFrame();

        tp2 = TweenParameterExtension.CreateTween(this, times, delegate (object o, float t, RunState s)
         {
             mycamera.position = Vector3.Lerp(pos, topos, t);
             mycamera.rotation = Quaternion.Lerp(rotate, torotate, t);
         }, TweenFunctionType.easeOutBack);

        yield return new WaitForEndOfFrame();

        tp2.StartTween();
        // On arrival the orbit state is rebuilt from the camera's final pose, so the first orbit
        // or zoom frame does not jump. CH is cleared so the next ChangeID has no coroutine to
        // stop.
        tp2.FinalAction = x =>
        {
            player = playerobjs[ID];
            offsetPosition = mycamera.transform.position - player.position;
            distance = offsetPosition.magnitude;
            Camove = true;
            CH = null;
        };

        yield return null;
    }
    /// <summary>
    /// With op set, this glides to Cameraposs[id + 1] in a fixed 0.5 s, then enables orbiting as
    /// Change does. Otherwise it enters ARmove mode and snaps mycamera back onto its parent's
    /// origin and orientation.
    /// </summary>
    public void open(bool op, int id)
    {
        int ID = id + 1;
        ARmove = false;
        Camove = false;
        if (CH != null)
        {
            StopCoroutine(CH);
            CH = null;
        }
        if (tp2 != null)
        {
            if (tp2.IsPlaying)
            {
                tp2.StopTween();
            }
            tp2 = null;
        }


        if (op)
        {
            ARmove = false;
            ResetAngle();
            Vector3 pos = mycamera.position;
            Quaternion rotate = mycamera.rotation;
            Quaternion torotate = Cameraposs[ID].rotation;
            Vector3 topos = Cameraposs[ID].position;

            tp2 = TweenParameterExtension.CreateTween(this, 0.5f, delegate (object o, float t, RunState s)
            {
                mycamera.position = Vector3.Lerp(pos, topos, t);
                mycamera.rotation = Quaternion.Lerp(rotate, torotate, t);
            }, TweenFunctionType.easeOutBack);

            tp2.StartTween();
            tp2.FinalAction = x =>
            {
                player = playerobjs[ID];
                offsetPosition = mycamera.transform.position - player.position;
                distance = offsetPosition.magnitude;
                Camove = true;
            };
        }
        else
        {
            Camove = false;
            ARmove = true;
            mycamera.transform.localPosition = Vector3.zero;
            mycamera.transform.localRotation = Quaternion.Euler(Vector3.zero);
        }
    }

    void Update()
    {
        if (ARFound)
        {
            MobileInput();
        }
    }
    /// <summary>
    /// Each call moves the applied angles 10% of the way to the targets. For example, with XAngle
    /// 30 and XA2 0, XA2 goes to 3 and then 5.7, and ZA2 decays toward 0. Inverse chooses between
    /// the Euler rotation and its inverse.
    /// </summary>
    public void Calculate()
    {
        if (Inverse)
        {
            XA2 = Mathf.Lerp(XA2, XAngle, 0.1f);
            YA2 = Mathf.Lerp(YA2, YAngle, 0.1f);
            ZA2 = Mathf.Lerp(ZA2, 0f, 0.1f);

            Imagetargetpar.localRotation = Quaternion.Euler(new Vector3
                (
                 XA2,
                 YA2,
                 ZA2
                 ));
        }
        else
        {
            XA2 = Mathf.Lerp(XA2, XAngle, 0.1f);
            YA2 = Mathf.Lerp(YA2, YAngle, 0.1f);
            ZA2 = Mathf.Lerp(ZA2, 0f, 0.1f);

            Imagetargetpar.localRotation = Quaternion.Inverse(Quaternion.Euler(new Vector3
                (
                 XA2,
                 YA2,
                 ZA2
                 )));
        }
    }
    /// <summary>
    /// Clears both target and smoothed angles, then applies them at once, so the model faces its
    /// parent's orientation with no easing.
    /// </summary>
    public void ResetAngle()
    {

        XAngle = 0;
        YAngle = 0;
        XA2 = 0;
        YA2 = 0;
        ZA2 = 0;
        Calculate();
    }
    /// <summary>
    /// 鼠标控制镜头
    /// </summary>
    void MouseInput()
    {
        if (Camove)
        {
            mycamera.transform.position = offsetPosition + player.position;
            if (Input.GetMouseButtonDown(0))
            {
                isRotating = true;
            }
            if (Input.GetMouseButtonUp(0))
            {
                isRotating = false;
            }

            if (isRotating)
            {
                Vector3 backpos = mycamera.transform.position;
                Quaternion backquaternion = mycamera.transform.rotation;
                mycamera.transform.RotateAround(player.position, player.up, rotateSpeed * Input.GetAxis("Mouse X"));
                mycamera.transform.RotateAround(player.position, transform.right, -rotateSpeed * Input.GetAxis("Mouse Y"));

                if (mycamera.transform.eulerAngles.x < 0 || mycamera.transform.eulerAngles.x > 360)
                {
                    mycamera.transform.position = backpos;
                    mycamera.transform.rotation = backquaternion;
                }
                offsetPosition = mycamera.transform.position - player.position;
            }
            distance -= Input.GetAxis("Mouse ScrollWheel") * scallSpeed;
            distance = Mathf.Clamp(distance, MinDistance, MaxDistance);
            offsetPosition = offsetPosition.normalized * distance;
        }

        if (ARmove)
        {
            if (Input.GetMouseButtonUp(0))
            {
                isRotating = false;
            }
            if (Input.GetMouseButtonDown(0))
            {
                isRotating = true;
                lastPos = Input.mousePosition;
            }
            else if (Input.GetMouseButton(0) && isRotating)
            {
                Calculate();
                delta = Input.mousePosition - lastPos;
                lastPos = Input.mousePosition;
                Vector2 disDelta = (Vector2)delta / (float)mycamera.GetComponent<Camera>().pixelHeight * 800f;
                XAngle -= (disDelta.y) * 0.5f;
                YAngle += (disDelta.x) * 0.5f;
            }
        }
    }
    /// <summary>
    /// The slider value times scallSpeed is clamped to [scalemin, scalemax] as a downward offset.
    /// Each call moves Imagetargetpar's local y 10% toward it. For example, slider 0.5 and
    /// scallSpeed 4 give Sc 2, moving y from 0 to -0.2. X and Z are always reset to 0.
    /// </summary>
    public void ScaleValue()
    {
        Sc = slide.value * scallSpeed;
        Sc = Mathf.Clamp(Sc, scalemin, scalemax);
        float y = Mathf.Lerp(Imagetargetpar.localPosition.y, -Sc, 0.1f);
        Imagetargetpar.localPosition = new Vector3(0, y, 0);
    }
    /// <summary>
    /// 移动端控制镜头
    /// </summary>
    void MobileInput()
    {
        if (Camove)
        {
            // The camera is re-placed from the stored offset every frame, so it follows the player
            // and any zoom change takes effect on the next frame.
            mycamera.transform.position = offsetPosition + player.position;
            if (Input.touchCount <= 0)
            {
                isRotating = false;
                return;
            }

            //单指在屏幕上滑动,相当于鼠标拖动
            if (Input.touchCount == 1 && Input.touches[0].phase == TouchPhase.Moved)
            {
                isRotating = true;

                if (isRotating)
                {
                    Vector3 backpos = mycamera.transform.position;
                    Quaternion backquaternion = mycamera.transform.rotation;
                    // The orbit reads the mouse axes rather than the touch delta. Horizontal
                    // motion turns around player.up, and vertical motion turns around this
                    // object's right axis.
                    mycamera.transform.RotateAround(player.position, player.up, rotateSpeed * Input.GetAxis("Mouse X"));
                    mycamera.transform.RotateAround(player.position, transform.right, -rotateSpeed * Input.GetAxis("Mouse Y"));

                    if (mycamera.transform.eulerAngles.x < 0 || mycamera.transform.eulerAngles.x > 360)
                    {
                        mycamera.transform.position = backpos;
                        mycamera.transform.rotation = backquaternion;
                    }
                    offsetPosition = mycamera.transform.position - player.position;
                }
            }

            //如果当前触摸数为2,相当于鼠标滚轮 ** 屏幕缩放 **
            if (Input.touchCount > 1)
            {
                isRotating = false;

                // 前两只手指Touch（Input.touches[0]，Input.touches[1]）
                Touch newTouch1 = Input.GetTouch(0);
                Touch newTouch2 = Input.GetTouch(1);

                // When the second finger has just landed, the old touches are stale, so only the
                // baseline is stored and zooming starts next frame.
                if (newTouch2.phase == TouchPhase.Began)
                {
                    oldTouch2 = newTouch2;
                    oldTouch1 = newTouch1;
                    return;
                }

                //计算老的两点间距离和新的两点间举例，变化大于0为放大手势
                float oldDistance = Vector2.Distance(oldTouch1.position, oldTouch2.position);

                float newDistance = Vector2.Distance(newTouch1.position, newTouch2.position);

                // Spreading the fingers from 400 px to 600 px gives an offset of 0.25, which
                // reduces distance by 0.25 × scallSpeed and moves the camera closer. The result is
                // clamped to [MinDistance, MaxDistance].
                float offset = (newDistance - oldDistance) / 800f; // 两个距离之差，为正表示放大手势， 为负表示缩小手势

                distance -= offset * scallSpeed;
                distance = Mathf.Clamp(distance, MinDistance, MaxDistance);
                // Only the length of the offset changes, so the viewing direction is kept.
                offsetPosition = offsetPosition.normalized * distance;

                // 备份上一次触摸点的位置，用于对比
                oldTouch1 = newTouch1;
                oldTouch2 = newTouch2;
            }

        }

        if (ARmove)
        {

            if (Input.touchCount <= 0)
            {
                return;
            }
            else if (Input.touchCount == 1)
            {
                isRotating = true;

                if (Input.touches[0].phase == TouchPhase.Moved && isRotating)
                {
                    // Calculate runs before the new angles are added, so the applied rotation
                    // eases one step behind, and only while a finger is moving.
                    Calculate();
                    // The drag is normalised to screen height. On a 1600 px tall screen, a 100 px
                    // drag becomes 50 and then changes the angle by 25 degrees, so the same
                    // gesture turns the model equally on any resolution.
                    Vector2 disDelta = Input.touches[0].deltaPosition / (float)mycamera.GetComponent<Camera>().pixelHeight * 800f;
                    XAngle -= (disDelta.y) * 0.5f;
                    YAngle += (disDelta.x) * 0.5f;
                }
            }
        }
    }
}
