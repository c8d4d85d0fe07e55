/*
 * Animates a sprite on every physics step while StartAnim is set, either by stepping through the
 * spr frames (KSCT_TWEENING) or by shrinking the chosen axes by a clamped factor (KSCT_SCALE).
 * When cam is assigned, the base scale comes from the camera's field of view instead of the
 * current localScale. runtime accumulates FixedUpdate time, and ReSet rewinds it.
 */
using UnityEngine;
using CaptureAndSaveLib;

public enum SeldadorSpriteCtrlType
{
    KSCT_TWEENING,
    KSCT_SCALE,
};

public class SeldadorSpriteCtrl : MonoBehaviour
{
    public Camera cam;
    private int i = 0;
    private float runtime = 0f;
    public float time = 1f;
    public bool loop = true;
    public bool scaleX = true;
    public bool scaleY = true;
    public bool scaleZ = true; 
    public SeldadorSpriteCtrlType CtrlType ;
    public float scaleRate = 0.5f;
    public float MinScale = 0.5f;
    public float MaxScale = 2f;
    public Sprite[] spr;
    private bool Playback = false;
	bool StartAnim = true;

    /// <summary>
    /// Only gates FixedUpdate; runtime is kept, so PlayAnim resumes where StopAnim paused.
    /// </summary>
    public void PlayAnim()
    {
        StartAnim = true;

    }
    public void StopAnim()
    {
        StartAnim = false;
        
    }
    // Use this for initialization
    void Start()
    {
        i = (int)(time / (float)(spr.Length - 1));
    }

    void FixedUpdate()
    {

		if (!StartAnim)
			return;

		float value = 0f; 
		float fX = transform.localScale.x;
		float fY = transform.localScale.y;
		float fZ = transform.localScale.z;
		if(cam != null){
			// Example: scaleRate 0.5 and fieldOfView 60 give value -30, so axes with their scale
			// flag set get 30 and the others get -30.
			value = scaleRate * (-cam.fieldOfView);
			fX = value;
			fY = value;
			fZ = value;

			if (scaleX) 
			{
				fX = -value;
			}

			if (scaleY) 
			{
				fY = -value;
			}

			if (scaleZ) 
			{
				fZ = -value;
			}
		}

        if (CtrlType == SeldadorSpriteCtrlType.KSCT_TWEENING)
        {
            runtime += Time.fixedDeltaTime;

            transform.localScale = new Vector3(fX, fY, fZ);

            int Count = 0;
            if (runtime > 0 && spr.Length > 0)
            {
                // time is seconds per frame, so time 1 and runtime 2.3 show spr[2]. Once Count
                // reaches spr.Length, loop restarts from frame 0; otherwise the last frame shown
                // stays.
                Count = (int)(runtime / time);
                if (Count < spr.Length)
                {
                    this.GetComponent<SpriteRenderer>().sprite = spr[Count];
                }
                else
                {
                    if (loop)
                        runtime = 0;
                }

            }
          }
        else if (CtrlType == SeldadorSpriteCtrlType.KSCT_SCALE)
        {
            float CurScale = 0f;
            runtime += Time.fixedDeltaTime;
     
            if (runtime > 0)
            {
                if (Playback)
                {
                    runtime -= Time.fixedDeltaTime;

                    if (runtime <= 0)
                        Playback = false;
                }
                else if (runtime >= time)
                {
                    if (loop)
                    {
                        runtime += Time.fixedDeltaTime;
                        runtime = 0;
                        Playback = true;
                    }


                }

                // Example: runtime 0.25 and time 1 give 0.25, which is clamped up to MinScale 0.5
                // and then subtracted from each flagged axis.
                CurScale = runtime / time;
               


                if (CurScale < MinScale)
                {

                    CurScale = MinScale;
                }
                else if (CurScale > MaxScale)
                {
                    CurScale = MaxScale;
                }

                if (scaleX)
                    fX -= CurScale;

                if (scaleY)
                    fY -= CurScale;

                if (scaleZ)
                    fZ -= CurScale;

                transform.localScale = new Vector3(fX, fY, fZ);


            }
                

        }
       
    }
    public void  ReSet()
    {
        runtime = 0;
    }
}
