/*
 * Switches the viewer between two modes through ARFoundControl, which the tracking callbacks call
 * with true or false. While the marker is tracked, one-finger drags build target angles, and
 * Calculate eases Imagetargetpar toward those angles. When tracking is lost, a half-second tween
 * carries mycamera to Cameraposs[0]. The tween's final action records the camera's offset from
 * playerobjs[0], so MobileInput can orbit around that object and pinch-zoom. Update does nothing
 * until ARFoundControl has run with ARscene set, and ARFoundControl leaves at most one of ARmove
 * and Camove true.
 */
using UnityEngine;
using BelteMex.Tween;
using DG.Tweening;
using UnityEngine.UI;


public class TouchControl : MonoBehaviour {
	
	public Transform ARCam;
	public Transform player;
	public Transform mycamera;
	public Transform Camerapos;
	public Transform Imagetargetpar;

	public float distance;
	/// <summary>
	/// Slider value times scallSpeed, clamped to scalemin..scalemax; its negation is the height
	/// Imagetargetpar eases toward.
	/// </summary>
	private float Sc = 1;
	public float MinDistance;
	public float MaxDistance;
	public float rotateSpeed;
	public float scallSpeed;

	public bool ARFound = false;
	public bool ARmove = false;
	public bool Camove = false;
	public bool Inverse = true;

	public Vector3 delta = Vector3.zero;
	public Vector3 lastPos = Vector3.zero;

	public Transform[] playerobjs;
	public Transform[] Cameraposs;
	/// <summary>
	/// Camera position minus player position. While Camove is true the camera is re-placed from it
	/// every frame, and each zoom step rescales it to length distance.
	/// </summary>
	private Vector3 offsetPosition;
	private Touch oldTouch1;
	private Touch oldTouch2;
	public float scalemin;
	public float scalemax;
	public bool ARscene = false;

	private bool isRotating;
	private bool rightpos = false;
	/// <summary>
	/// XAngle and YAngle are the drag targets; XA2, YA2 and ZA2 are the smoothed values actually
	/// applied.
	/// </summary>
	private float XAngle = 0;
	private float YAngle = 0;
	private float XA2 = 0;
	private float YA2 = 0;
	private float ZA2 = 0;
	private Vector3[] lastCampos;
	private Quaternion[] lastrotate;
	public Slider slide;
	private float xspeed = 1f;
	private float yspeed = 1f;
	private bool oricamera = false;
	/// <summary>
	/// Ease-to-preset tween, stopped and cleared on every ARFoundControl call so an old tween
	/// cannot keep moving the camera or set Camove after tracking changes.
	/// </summary>
	private TweenParameter tp2;
	private float x;
	private float y;
	public float distance2;
	private Quaternion roataionEular;
	private Vector3 cameraPosition;

	public void Start () {
		
	}

	public void ARFoundControl(bool open){
		if (!ARscene) {
			return;
		}
		ARFound = true;
		ARmove = false;
		Camove = false;

		if (tp2 != null) {
			if (tp2.IsPlaying) {
				tp2.StopTween ();
			}
			tp2 = null;
		}

		if (open) {
			Camove = false;
			ARmove = true;

			// Zeroing the local pose puts the camera back onto its parent's pose, discarding any
			// orbit offset.
			mycamera.transform.localPosition = Vector3.zero;
			mycamera.transform.localRotation = Quaternion.Euler (Vector3.zero);

			ResetAngle ();
		} else {
			
			ARmove = false;
			ResetAngle ();
				
			// Start and end poses are captured once, so the lambda always lerps between fixed
			// points whatever happens to Cameraposs[0] meanwhile.
			Vector3 pos = mycamera.position;
			Quaternion rotate = mycamera.rotation;

			Quaternion torotate = Cameraposs [0].rotation;
			Vector3 topos = Cameraposs [0].position;

			tp2 = this.CreateTween (0.5f, (o, t, s) => {
				mycamera.position = Vector3.Lerp (pos, topos, t);
				mycamera.rotation = Quaternion.Lerp (rotate, torotate, t);
			}, TweenFunctionType.easeOutBack);
			tp2.StartTween ();
			// Orbit begins from wherever the tween left the camera, and distance is taken from the
			// real offset rather than a preset.
			tp2.FinalAction = (x) => {
				player = playerobjs[0];
				offsetPosition = mycamera.transform.position - player.position;
				distance = offsetPosition.magnitude;
				Camove = true;
			};
		}
	}

	
	// Update is called once per frame
	void Update () {
			
		if (!ARFound) {
			return;
		}
		if (!ARscene) {
			return;
		}
		this.MobileInput ();
	}


	/// <summary>
	/// Each call moves the smoothed angles 10% toward their targets, so tilt only advances on
	/// frames that call it. Example: XA2 0 and XAngle 20 give 2, then 3.8. Only the Inverse branch
	/// clamps pitch to -10..30.
	/// </summary>
	public void Calculate(){
		if (Inverse) {
			XA2 = Mathf.Lerp (XA2, XAngle, 0.1f);
			YA2 = Mathf.Lerp (YA2, YAngle, 0.1f);
			ZA2 = Mathf.Lerp (ZA2, 0, 0.1f);

			if (XA2 < -10) {
				XA2 = -10;
			}
			if (XA2 > 30) {
				XA2 = 30;
			}

			Imagetargetpar.localRotation = Quaternion.Euler (new Vector3 (XA2, YA2, ZA2));
		} else {
			XA2 = Mathf.Lerp (XA2, XAngle, 0.1f);
			YA2 = Mathf.Lerp (YA2, YAngle, 0.1f);
			ZA2 = Mathf.Lerp (ZA2, 0, 0.1f);
			Imagetargetpar.localRotation = Quaternion.Inverse(Quaternion.Euler (new Vector3 (XA2, YA2, ZA2)));
		}
	}

	/// <summary>
	/// Zeroing both targets and smoothed values before applying snaps the content straight to
	/// identity instead of easing back.
	/// </summary>
	public void ResetAngle(){
		XAngle = 0;
		YAngle = 0;
		XA2 = 0;
		YA2 = 0;
		ZA2 = 0;
		Calculate ();
	}

	private void MouseInput(){
		
		if (Camove) {
			this.mycamera.transform.position = offsetPosition + player.position;
			if (Input.GetMouseButtonDown (0)) {
				isRotating = true;
			}

			if (Input.GetMouseButtonUp (0)) {
				isRotating = false;
			}

			if (isRotating) {
				Vector3 lastpos = mycamera.transform.position;
				Quaternion lastrotation = mycamera.transform.rotation;

				// Yaw around the player's up axis, then pitch around this object's right axis.
				this.mycamera.transform.RotateAround (player.position, player.up, rotateSpeed * Input.GetAxis ("Mouse X"));

				this.mycamera.transform.RotateAround (player.position, this.transform.right, -rotateSpeed * Input.GetAxis ("Mouse Y"));
				float x = mycamera.transform.eulerAngles.x;


				if (x < 0 || x > 150) {
					mycamera.transform.position = lastpos;
					mycamera.transform.rotation = lastrotation;

				}
					

				offsetPosition = mycamera.transform.position - player.position;

			}
			// Wheel zoom; the new distance takes effect when the camera is re-placed on the next
			// frame.
			distance -= (Input.GetAxis ("Mouse ScrollWheel")) * scallSpeed;
			distance = Mathf.Clamp (distance, MinDistance, MaxDistance);
			offsetPosition = offsetPosition.normalized * distance;
			this.mycamera.transform.LookAt (player.transform.position);
		}
	

		

		if (ARmove) {
			if (Input.GetMouseButtonUp (0)) {
				isRotating = false;
			}
			if (Input.GetMouseButtonDown (0)) {
				isRotating = true;
				lastPos = Input.mousePosition;
			} else if (Input.GetMouseButton (0) && isRotating) {
				this.Calculate ();
				delta = Input.mousePosition - lastPos;
				lastPos = Input.mousePosition;

				// Dividing by pixel height makes tilt depend on screen fraction: a drag of a tenth
				// of the height gives 3, so 1.5 degrees of target change.
				Vector2 filpartPosition = delta / (float)mycamera.GetComponent<Camera> ().pixelHeight * 30;
				XAngle -= filpartPosition.y * 0.5f;
				YAngle += filpartPosition.x * 0.5f;
			}
		}
	}


	/// <summary>
	/// Each call moves the height 10% toward -Sc and resets x and z to 0. Example: slider 0.5 and
	/// scallSpeed 2 give Sc 1 (within limits), so y goes from 0 to -0.1.
	/// </summary>
	public void ScaleValue(){
		Sc = slide.value * scallSpeed;
		Sc = Mathf.Clamp (Sc, scalemin, scalemax);
		float y = Mathf.Lerp (Imagetargetpar.localPosition.y, -Sc, 0.1f);
		Imagetargetpar.localPosition = new Vector3 (0, y, 0);
	}



	private void MobileInput(){
	
		if (Camove) {
			// Placement and aiming happen before any input, so a moving player carries the camera
			// along.
			this.mycamera.transform.position = offsetPosition + player.position;
			this.mycamera.transform.LookAt (player.transform.position);
			
			// Returning here also skips the ARmove branch below.
			if(Input.touchCount <= 0){
				isRotating = false;
				return;
			}
			
			if (Input.touchCount == 1 && Input.touches [0].phase == TouchPhase.Moved) {
				isRotating = true;
				if (isRotating) {
					
					Vector3 lastpos = mycamera.transform.position;
					Quaternion lastrotation = mycamera.transform.rotation;
					
					// Drag size comes from the Mouse X and Mouse Y axes, not from the touch delta.
					this.mycamera.transform.RotateAround (player.position, player.up, rotateSpeed * Input.GetAxis ("Mouse X"));

					this.mycamera.transform.RotateAround (player.position, this.transform.right, -rotateSpeed * Input.GetAxis ("Mouse Y"));
					
					float x = mycamera.transform.eulerAngles.x;
					
					// The pose saved before both rotations is restored, undoing the whole step.
					if (x < 0 || x > 150) {
						mycamera.transform.position = lastpos;
						mycamera.transform.rotation = lastrotation;

					}
					
					offsetPosition = mycamera.transform.position - player.position;
					
				}
			}
			
			if (Input.touchCount > 1) {
				
				isRotating = false;
				Touch newTouch1 = Input.GetTouch (0);
				Touch newTouch2 = Input.GetTouch (1);
				// On the frame the second finger lands, only both touches are recorded, so the
				// first distance comparison starts from current positions.
				if (newTouch2.phase == TouchPhase.Began) {
					oldTouch2 = newTouch2;
					oldTouch1 = newTouch1;
					return;
				}
				float oldDistance = Vector2.Distance (oldTouch1.position, oldTouch2.position);
				float newDistance = Vector2.Distance (newTouch1.position, newTouch2.position);
				
				// A spread of 800 pixels gives 1, lowering distance by scallSpeed to zoom in;
				// narrowing raises it.
				float offset160 = (newDistance - oldDistance) / 800;
				
				
				distance -= offset160 * scallSpeed;
				distance = Mathf.Clamp (distance, MinDistance, MaxDistance);
				offsetPosition = offsetPosition.normalized * distance;
				oldTouch1 = newTouch1;
				oldTouch2 = newTouch2;
			}
		}

		if(ARmove){
			if(Input.touchCount <= 0){
				return;
			}
			if (Input.touchCount == 1) {
				isRotating = true;
				if (Input.touches [0].phase == TouchPhase.Moved && isRotating) {
					this.Calculate ();


					// A swipe of 1% of screen height gives 2, so the target angle changes by 1
					// degree per frame.
					Vector2 filpartPosition = Input.touches [0].deltaPosition / (float)mycamera.GetComponent<Camera> ().pixelHeight * 200;
					XAngle -= filpartPosition.y * 0.5f;
					YAngle += filpartPosition.x * 0.5f;
				}
			}
		}
	}

	





	

}
