/*
 * Drives a tracked model from touch input: one finger turns it, two fingers drag it and
 * pinch-scale it, and marker events reset it. Reset(true) starts a coroutine that waits until
 * every finger is lifted before setting op. Update runs the touch handler only while op is
 * set. Rotation is stored as target angles in XAngle and YAngle, and each call to Calculate eases
 * the shown angles toward them, so the model only catches up while input keeps calling it. Lost
 * moves the model to the spare parent, and Reset returns it to the original parent in its starting
 * pose.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;
using Vuforia;

public class TouchManager_Template : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the last instance to wake is the one returned.
    /// </summary>
    public static TouchManager_Template _instance = null;
    public static TouchManager_Template Instance
    {
        set { _instance = value; }
        get { return _instance; }
    }
    public StationChange Stationcode;
    public Text T_Count;
    
    public GameObject Target = null;
    public Camera cam;
    public bool op = false;
    public bool Inverse = true;
    public Transform[] parents;//0原始 ,1備用
    private Vector3 _ModelScreenPos;
    private Vector3 _ModelWorldPos;
    private Vector3 _MouseScreenPos;
    private Vector3 _Offset;
    private float _ZoomDifference = 0.0f;
    /// <summary>
    /// 這兩個用于旋轉
    /// </summary>
    private float _StartAngle;
    private float _LastAngle;
    private Quaternion _curModelRotation;
    private float _xMove, _yMove;
    /// <summary>
    /// 這是縮放的大小。
    /// </summary>
    private float _Scale = 5f;
    /// <summary>
    /// Divides the pinch-distance change in pixels, so spreading the fingers by 100 px raises
    /// _Scale by 1 before it is clamped to _ZoomMin.._ZoomMax.
    /// </summary>
    private float _ZoomSpeed = 100f;
    private float _ZoomMin = 0.5f;
    private float _ZoomMax = 1.5f;
    public float _UpdateRotate = 220f;
    private Quaternion q = Quaternion.identity;
    private Vector2 _TouchBegan = Vector2.zero;
    private Vector2 _TouchEnd = Vector2.zero;
    /// <summary>
    /// 這個用于記錄單指滑動的方向向量
    /// </summary>
    public Vector3 lastPos = Vector3.zero;
    public Vector3 delta = Vector3.zero;
    Vector3 Ori_pos;
    Vector3 Ori_rotate;
    bool isRotating = false;
    private void Awake()
    {
        // Goes through the _op property to op, so touch handling stays off until Reset(true) and
        // its coroutine turn it on.
        _op = false;
        _instance = this;
    }

    private void Start()
    {
        // Captured once, before the model is hidden; Reset writes these back as local values, so
        // they are relative to the parent Target has at startup.
        Ori_pos = Target.transform.localPosition;
        Ori_rotate = Target.transform.localEulerAngles;
        Target.SetActive(false);
    }

    /// <summary>
    /// Acts only while op is set: it clears ARfound, zeroes the angles and moves the model under
    /// parents[1], and it leaves op itself unchanged.
    /// </summary>
    public void Lost()
    {
        if (op)
        {
            StationChange.ARfound = false;
            Stationcode.AniCheck();
            ResetAngle();

            Target.transform.parent = parents[1];
            // Centres the model on the spare parent in x and y but keeps its local depth.
            Target.transform.localPosition = new Vector3(0, 0, Target.transform.localPosition.z);
        }
    }

    /// <summary>
    /// Always restores the start pose under parents[0], but sets ARfound only when opening. op
    /// changes only when it differs from open or a coroutine is pending: closing stops any pending
    /// coroutine and clears op at once, while opening sets op later through Awaketouch.
    /// </summary>
    public void Reset(bool open)
    {
        ResetAngle();
        Target.transform.parent = parents[0];
        Target.transform.localEulerAngles = Ori_rotate;
        Target.transform.localScale = Vector3.one;
        Target.transform.localPosition = Ori_pos;

        print("reset");
        if (open)
        {
            StationChange.ARfound = true;
            Stationcode.AniCheck();
        }

        if (op != open || AT != null)
        {
            //close
            if (!open)
            {
                if (AT != null)
                {
                    StopCoroutine(AT);
                    AT = null;
                }
                op = false;
            }
            //open
            else
            {
                if(AT!= null)
                {
                    StopCoroutine(AT);
                    AT = null;
                }
                // Kept in AT so that a later Reset can stop it before it sets op.
                AT = Awaketouch();
                StartCoroutine(AT);
            }
        }
    }

    IEnumerator AT;
    IEnumerator Awaketouch()
    {
        // Waits until no finger is on the screen, so a touch still held when the marker is found
        // does not instantly turn or move the model.
        while(Input.touchCount != 0)
        {
            yield return new WaitForFixedUpdate();
        }
        op = true;
        AT = null;
        yield return null;
    }

    public bool _op { get { return op; } set { op = value; } }
    /// <summary>
    /// Touch is polled once a frame, so no Began or Ended phase is missed or seen twice.
    /// </summary>
    private void Update()
    {
        if (op)
        {
            EXLateUpdate_AR_Touch_Controller();
        }
    }
    
    /// <summary>
    /// 以滑鼠左鍵控制模型旋轉
    /// </summary>
    private void MouseInput()
    {
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }
        // Release is checked before press, so a press in the same frame still starts a new drag.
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
            // Calculate runs before the targets are updated, so the shown pose trails the input by
            // one call.
            Calculate();
            delta = Input.mousePosition - lastPos;
            lastPos = Input.mousePosition;
            // A drag of 100 px up on a 1000 px tall screen gives 100/1000*150 = 15, so XAngle
            // falls by 7.5 degrees.
            Vector2 deltaPos = delta / (float)cam.GetComponent<Camera>().pixelHeight * 150;
            XAngle -= deltaPos.y * 0.5f;
            YAngle += deltaPos.x * 0.5f;
        }
    }
    float XAngle = 0.0f, YAngle = 0.0f, XA2 = 0.0f, YA2 = 0.0f, ZA2 = 0.0f;
    /// <summary>
    /// Zeroes both target and shown angles, but Calculate then clamps XA2 up to 10, so the model
    /// ends at 10 degrees about x, not 0.
    /// </summary>
    public void ResetAngle()
    {
        XAngle = 0.0f; YAngle = 0.0f; XA2 = 0.0f; YA2 = 0.0f; ZA2 = 0.0f;
        Calculate();
    }

    /// <summary>
    /// Each call moves the shown angles 10% of the way to the targets: with XA2 = 0 and XAngle =
    /// 50, XA2 becomes 5, then 9.5. Only the shown XA2 is clamped to 10..150, so XAngle can pass
    /// the limits and a reverse drag must first wind it back.
    /// </summary>
    public void Calculate()
    {
        if (Inverse)
        {
            XA2 = Mathf.Lerp(XA2, XAngle, 0.1f);
            YA2 = Mathf.Lerp(YA2, YAngle, 0.1f);
            ZA2 = Mathf.Lerp(ZA2, 0.0f, 0.1f);
            if (XA2 < 10)
            {
                XA2 = 10;
            }
            if (XA2 > 150)
            {
                XA2 = 150;
            }
            // With Inverse false, the same Euler rotation is applied inverted, which reverses its
            // direction.
            Target.transform.localRotation = (Quaternion.Euler(new Vector3(XA2, YA2, ZA2))); 
        }
        else
        {
            XA2 = Mathf.Lerp(XA2, XAngle, 0.1f);
            YA2 = Mathf.Lerp(YA2, YAngle, 0.1f);
            ZA2 = Mathf.Lerp(ZA2, 0.0f, 0.1f);
            if (XA2 < 10)
            {
                XA2 = 10;
            }
            if (XA2 > 150)
            {
                XA2 = 150;
            }
            Target.transform.localRotation = Quaternion.Inverse(Quaternion.Euler(new Vector3(XA2, YA2, ZA2)));
        }
    }
    void EXLateUpdate_AR_Touch_Controller()
    {
        if (Input.touchCount <= 0)
        {
            return;
        }
        // A first touch over a UI element skips all model input for that step.
        if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId))
        {
            return;
        }
        if (Input.touchCount == 1)
        {
            // Set just before the test, so every one-finger move rotates the model.
            isRotating = true;
            if (Input.touches[0].phase == TouchPhase.Moved && isRotating)
            {
                
                Calculate();
                // With a 60 px move on a 1200 px tall screen, the scaled delta is 60/1200*150 =
                // 7.5, so the angles change by 3.75 degrees.
                Vector2 deltaPos = Input.touches[0].deltaPosition / (float)cam.GetComponent<Camera>().pixelHeight * 150;
                XAngle -= deltaPos.y * 0.5f;
                YAngle += deltaPos.x * 0.5f;
            }
        }
        else if (Input.touchCount == 2)
        {
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            if (touchZero.phase == TouchPhase.Began || touchOne.phase == TouchPhase.Began)
            {
                _TouchBegan = GetPointCenter(touchZero.position, touchOne.position);
                Ray ray = cam.ScreenPointToRay(_TouchBegan);

                // Records the model's screen depth and its offset from the world point under
                // Input.mousePosition at that depth, so the drag keeps the model where it was
                // grabbed. _Scale is taken from the current size so the pinch continues from it.
                _ModelScreenPos = cam.WorldToScreenPoint(Target.transform.position);
                _MouseScreenPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, _ModelScreenPos.z);
                _Offset = Target.transform.position - cam.ScreenToWorldPoint(_MouseScreenPos);
                _Scale = Target.transform.localScale.x;

                //旋转互动触摸的角度差
                _StartAngle = GetAngle(touchZero.position, touchOne.position);
                _curModelRotation = Target.transform.rotation;
            }
            else if (touchZero.phase == TouchPhase.Moved || touchOne.phase == TouchPhase.Moved)
            {

                if (Target != null)
                {
                    // The model follows Input.mousePosition plus the stored offset at the depth
                    // recorded when the touch began.
                    _MouseScreenPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, _ModelScreenPos.z);
                    _ModelWorldPos = cam.ScreenToWorldPoint(_MouseScreenPos) + _Offset;
                    Target.transform.position = _ModelWorldPos;                    

                    float _ZoomDifference2 = (touchZero.position - touchOne.position).magnitude;
                    // A zero value means no baseline yet, so the first moving step only records
                    // the finger distance.
                    if (_ZoomDifference == 0) { _ZoomDifference = _ZoomDifference2; }
                    // A 12 px dead zone ignores jitter. For example, fingers moving from 300 to
                    // 360 px apart give a change of -60, so _Scale grows by 0.6 before clamping.
                    if (Mathf.Abs(_ZoomDifference - _ZoomDifference2) >= 12)
                    {
                        _Scale -= (_ZoomDifference - _ZoomDifference2) / _ZoomSpeed;
                        _ZoomDifference = _ZoomDifference2;
                        _Scale = Mathf.Clamp(_Scale, _ZoomMin, _ZoomMax);
                        // At the default 0.02 s fixed step, the scale moves only 10% toward
                        // _Scale, and only on steps that pass the dead zone.
                        Target.transform.localScale = Vector3.Lerp(Target.transform.localScale, new Vector3(_Scale, _Scale, _Scale), Time.fixedDeltaTime * 5);
                    }
                }
            }
            else if (touchZero.phase == TouchPhase.Ended || touchOne.phase == TouchPhase.Ended)
            {
                _TouchEnd = GetPointCenter(touchZero.position, touchOne.position);

                // Clears the baseline so that the next pinch measures from its own starting
                // distance.
                _ZoomDifference = 0.0f;
            }
        }
    }
    /// <summary>
    /// 指定一个角度(这个角度不是随意的角度，一定要限定于0-360度内)，并且指定一个min,一个max去限定角度变换范围
    /// </summary>
    /// <param name="angle"></param>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <returns></returns>
    private float AngleClamp(float angle, float min, float max)
    {
        // For example, 350 becomes -10, stays -10 when clamped to -20..20, and is returned as 350.
        if (angle > 180)
        {
            angle -= 360;
        }

        angle = Mathf.Max(Mathf.Min(angle, max), min);
        if (angle < 0)
        {
            angle += 360;
        }
        return angle;
    }
    /// <summary>
    /// 求两个触碰位置的角度差（与原始角度）。
    /// </summary>
    /// <param name="pos1"></param>
    /// <param name="pos2"></param>
    /// <returns></returns>
    private float GetAngle(Vector2 pos1, Vector2 pos2)
    {
        Vector2 from = pos2 - pos1;
        Vector2 to = new Vector2(1, 0);
        float angle = Vector2.Angle(from, to);
        // Vector2.Angle is unsigned (0..180), so the cross-product sign extends it to 0..360. For
        // example, from = (0,1) gives cross.z = -1 and keeps 90, while from = (0,-1) gives cross.z
        // = 1 and becomes 270.
        Vector3 cross = Vector3.Cross(from, to);
        if (cross.z > 0)
        {
            angle = 360 - angle;
        }
        return angle;
    }
    /// <summary>
    /// 求两个触碰位置的中心点
    /// </summary>
    /// <param name="pos01"></param>
    /// <param name="pos02"></param>
    /// <returns></returns>
    private Vector2 GetPointCenter(Vector2 pos01, Vector2 pos02)
    {
        return Vector2.Lerp(pos01, pos02, 0.5f);
    }
}
