/*
 * Variant of the tracked/untracked control. While the marker is tracked, drags ease
 * Imagetargetpar's world rotation. When tracking is lost, DOTween moves and turns mycamera to
 * CameraToPos over half a second, then Init seeds the orbit state and Camove starts. During orbit,
 * MobileInput, run from LateUpdate, turns xDeg and yDeg into a damped rotation, places this
 * component's own transform behind target, and pulls target toward targetTO. A two-finger gesture
 * zooms and, when scenes2 is set, pans target within fixed x and z bounds. The orbit writes this
 * component's transform, while the tween and tracked mode write mycamera.
 */
using UnityEngine;
using BelteMex.Tween;
using DG.Tweening;

public class TouchControl2 : MonoBehaviour {
	
	
	public Transform mycamera;
	public Transform Imagetargetpar;
	public Transform CameraToPos;

	public bool scenes2 = false;
	public bool ARFound = false;
	public bool ARmove = false;
	public bool Camove = false;
	public bool ARscene = false;


	public float distance = 5.0f;
	public float maxDistance = 20;
	public float minDistance = .6f;
	public float xSpeed = 200.0f;
	public float ySpeed = 200.0f;
	public int yMinLimit = -80;
	public int yMaxLimit = 80;
	public int zoomRate = 40;
	public float zoomDampening = 5.0f;

	private Vector3 delta = Vector3.zero;
	private Vector3 lastPos = Vector3.zero;

	public Transform target;
	public Transform targetTO;

	
	
	public Vector3 targetOffset;
	
	/// <summary>
	/// Orbit yaw and pitch in degrees. Init sets them, and pitch is clamped to yMinLimit..yMaxLimit
	/// on every orbit frame.
	/// </summary>
	public float xDeg = 0.0f;
	public float yDeg = 0.0f;
	/// <summary>
	/// Only MouseInput eases currentDistance toward desiredDistance; MobileInput places the camera
	/// at desiredDistance directly.
	/// </summary>
	public float currentDistance;
	public float desiredDistance;
	private Quaternion currentRotation;
	private Quaternion desiredRotation;
	public Quaternion rotation;
	private Vector3 position;
	
	private Touch oldTouch1;  //上次触摸点1(手指1)  
	private Touch oldTouch2;  //上次触摸点2(手指2)  
	
	
	public float X = 0.0f;
	public float Y = 0.0f;
	private float XAngle = 0;
	private float YAngle = 0;
	private float XA2 = 0;
	private float YA2 = 0;
	private float ZA2 = 0;
	private bool isRotating;
	
	private BelteMex.Tween.TweenParameter tp2;
	
	private Vector2 _TouchBegan = Vector2.zero;
	private Vector2 _TouchEnd = Vector2.zero;
	
	/// <summary>
	/// _ModelScreenPos keeps the target's screen depth from the start of the gesture, and _Offset
	/// holds the world gap between the target and the point under the mouse at that depth.
	/// </summary>
	private Vector3 _ModelScreenPos = new Vector3 ();
	private Vector3 _ModelWorldPos = new Vector3 ();
	private Vector3 _MouseScreenPos = new Vector3 ();
	private Vector3 _Offset = new Vector3 ();
	private Camera cam;
	public 	float  CameDistance;
	
	/// <summary>
	/// Imagetargetpar's world rotation at Start, restored when tracking returns.
	/// </summary>
	private Quaternion cardrot;
	/// <summary>
	/// Target's start position, restored when tracking returns.
	/// </summary>
	private Vector3 oritargerpos;
	
	
	/// <summary>
	/// Seeds X and Y from CameraToPos's local angles and caches the start poses that
	/// ARFoundControl(true) restores.
	/// </summary>
	void Start () {

		X = CameraToPos.transform.localEulerAngles.y;
		Y = CameraToPos.transform.localEulerAngles.x;
		
		
		cardrot = Imagetargetpar.transform.rotation;
		
		cam = mycamera.GetComponent<Camera>();
		
		oritargerpos = target.position;
	}


	public void ResetAngle(){
		XAngle = 0;
		YAngle = 0;
		XA2 = 0;
		YA2 = 0;
		ZA2 = 0;
		this.Calculate ();
	}
	
	/// <summary>
	/// Eases the smoothed angles 10% toward their targets and clamps pitch to -10..30. It builds a
	/// rotation, with pitch on z when scenes2 is set, then blends it toward currentRotation by
	/// deltaTime*zoomDampening. Example: 0.016*5 gives 0.08. The result is written as a world
	/// rotation.
	/// </summary>
	public void Calculate(){
		XA2 = Mathf.Lerp (XA2, XAngle, 0.1f);
		YA2 = Mathf.Lerp (YA2, YAngle, 0.1f);
		ZA2 = Mathf.Lerp (ZA2, 0, 0.1f);
		if (XA2 < -10) {
			XA2 = -10;
		}
		if (XA2 > 30) {
			XA2 = 30;
		}
		
		Quaternion lastrotate = Imagetargetpar.transform.rotation;
		Quaternion newrotate;
		
		if (scenes2) {
			newrotate = Quaternion.Lerp (Quaternion.Euler (0, YA2, XA2), currentRotation, Time.deltaTime * zoomDampening);
		} else {
			newrotate = Quaternion.Lerp (Quaternion.Euler (XA2, YA2, 0), currentRotation, Time.deltaTime * zoomDampening);
		}
		
		Imagetargetpar.transform.rotation = newrotate;
	}
	
	public void ARFoundControl(bool open){
		if (!ARscene) {
			return;
		}
		ARFound = true;
		ARmove = false;
		Camove = false;

		// Killing mycamera's tweens stops the move's OnComplete from starting orbit after tracking
		// returns.
		mycamera.DOKill ();

		if (open) {
			Camove = false;
			ARmove = true;
			this.ResetAngle ();
			
			// Restored explicitly because ResetAngle's Calculate blends toward currentRotation and
			// would not reach the start pose alone.
			Imagetargetpar.transform.rotation = cardrot;

			mycamera.transform.localPosition = Vector3.zero;
			mycamera.transform.localRotation = Quaternion.Euler (Vector3.zero);
			target.position = oritargerpos;
		} else {
			
			ARmove = false;
			Camove = false;
			Vector3 pos = mycamera.position;
			Quaternion rotate = mycamera.rotation;
			Quaternion torotate = CameraToPos.rotation;
			Vector3 topos = CameraToPos.position;

			// Rotation and move run in parallel; only the move's completion calls Init and enables
			// orbit.
			mycamera.DORotate(CameraToPos.eulerAngles, 0.5f);
			mycamera.transform.DOMove(topos, 0.5f).OnComplete(()=>{
				this.Init();
				Camove = true;
			});
		}
	}
	
	//初始化位置 
	public void Init()  
	{  
		//如果没有制定target，那摄像头当作就是目标物体  
		if (!target)  
		{  
			// Without a target, mycamera is placed distance ahead of this transform and becomes
			// the target itself.
			mycamera.position = transform.position + transform.forward * distance;  
			
			target = mycamera.transform;  
		}  
		
		//主摄像机"Main Camera"和目标物体之间的距离[1-4]  
		distance = Vector3.Distance(transform.position, target.position);
		currentDistance = distance;  
		desiredDistance = distance;  
		
		//当前摄像机的位置[1-11]  
		position = transform.position;  
		//当前摄像机的角度  
		rotation = transform.rotation;  
		currentRotation = transform.rotation;  
		desiredRotation = transform.rotation;  
		// These fixed angles override X and Y, so the first orbit frames ease the rotation toward
		// Euler(32, 272, 0).
		xDeg = 272;  
		yDeg = 32;  
	}  

	// Update is called once per frame
	void LateUpdate () {
		
		// LateUpdate runs after every Update in the frame, so placement uses the positions other
		// scripts set this frame.
		if (!ARFound) {
			return;
		}
		if (!ARscene) {
			return;
		}
		this.MobileInput ();
	}
	
	private void MouseInput(){
		
		if (Camove) {
			this.mycamera.transform.LookAt (target.transform.position);
			
			//判断：如果左键按下  
			if (Input.GetMouseButton(0) )  
			{  
				
				xDeg += Input.GetAxis ("Mouse X") * xSpeed * 0.02f;
				yDeg -= Input.GetAxis ("Mouse Y") * ySpeed * 0.02f;  
				
				
			}  
			
			
			//限制摄像机视角的范围  
			yDeg = ClampAngle(yDeg, yMinLimit, yMaxLimit);  
			
			//横向角度和纵向角度组成一个四元数  
			//理解：主相机围绕目标物体  
			desiredRotation = Quaternion.Euler(yDeg, xDeg, 0);
			currentRotation = transform.rotation;  
			rotation = Quaternion.Lerp(currentRotation, desiredRotation, Time.deltaTime * zoomDampening);  
			transform.rotation = rotation;  
			
			//主相机围绕目标物体移动                        
			desiredDistance -= Input.GetAxis("Mouse ScrollWheel") * Time.deltaTime * zoomRate * Mathf.Abs(desiredDistance);  
			//限制主相机和目标物体的最大距离和最小距离  
			desiredDistance = Mathf.Clamp (desiredDistance, minDistance, maxDistance);  
			// currentDistance lags desiredDistance by deltaTime*zoomDampening, so wheel zoom
			// glides.
			currentDistance = Mathf.Lerp (currentDistance, desiredDistance, Time.deltaTime * zoomDampening);  
			// Target moves deltaTime*5 of the way to targetTO each frame, about 8% at 60 fps.
			target.transform.position = Vector3.Lerp (target.transform.position, targetTO.transform.position, Time.deltaTime*5);
			
			// The camera sits currentDistance behind the target along the rotation's forward axis,
			// shifted by targetOffset.
			position = target.transform.position - (rotation * Vector3.forward * currentDistance + targetOffset);  
			//让摄像机的位置在目标物体偏移量(rotation * Vector3.forward * currentDistance)和(targetOffset)相加，        
			transform.position = position;  
		}
		
		
		// In tracked mode the camera is pinned to its parent's pose every frame.
		if (ARmove) {
			this.mycamera.transform.localPosition = Vector3.zero;
			this.mycamera.transform.localRotation = Quaternion.Euler (Vector3.zero);
			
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
				
				// Without the 0.5 factor used elsewhere, a drag of a tenth of the screen height
				// changes the target angle by 3 degrees.
				Vector2 filpartPosition = delta / (float)mycamera.GetComponent<Camera> ().pixelHeight * 30;
				XAngle -= filpartPosition.y ;
				YAngle += filpartPosition.x ;
			}
		}
	}
	
	
	private void MobileInput(){  
		
		if (Camove) {
			// Mouse axes times 0.02 times xSpeed/ySpeed: with 200, each axis unit is 4 degrees.
			if (Input.touchCount == 1) {
				if (Input.touches [0].phase == TouchPhase.Moved) {
					xDeg += Input.GetAxis ("Mouse X") * xSpeed * 0.02f;
					yDeg -= Input.GetAxis ("Mouse Y") * ySpeed * 0.02f;  
				}
			}
			
			//限制摄像机视角的范围  
			yDeg = ClampAngle(yDeg, yMinLimit, yMaxLimit);  
			
			//横向角度和纵向角度组成一个四元数  
			//理解：主相机围绕目标物体  
			desiredRotation = Quaternion.Euler(yDeg, xDeg, 0);
			currentRotation = transform.rotation;  
			// Rotation moves deltaTime*zoomDampening toward the desired angle, about 8% per frame
			// at 60 fps with 5.
			rotation = Quaternion.Lerp(currentRotation, desiredRotation, Time.deltaTime * zoomDampening);  
			transform.rotation = rotation;  
			
			//主相机围绕目标物体移动                        
			//限制主相机和目标物体的最大距离和最小距离  
			desiredDistance = Mathf.Clamp (desiredDistance, minDistance, maxDistance);  
			target.transform.position = Vector3.Lerp (target.transform.position, targetTO.transform.position, Time.deltaTime*5);
			
			position = target.transform.position - (rotation * Vector3.forward * desiredDistance + targetOffset);  
			//让摄像机的位置在目标物体偏移量(rotation * Vector3.forward * currentDistance)和(targetOffset)相加，        
			transform.position = position;  
			
			//This is Zoom In , Zoom Out
			//判断：如果屏幕上有触摸点存在  
			if (Input.touchCount == 2) {  
				//记录两个触摸点的信息(第一根手指和第二根手指)  
				Touch newTouch1 = Input.GetTouch(0);  
				Touch newTouch2 = Input.GetTouch(1); //两指的触击点  
				
				// When either finger lands, both touches are recorded along with the pan anchor:
				// the target's screen depth and its offset from the point under
				// Input.mousePosition.
				if (newTouch1.phase == TouchPhase.Began || newTouch2.phase == TouchPhase.Began) //手指开始触摸屏幕
				{  
					oldTouch2 = newTouch2;  
					oldTouch1 = newTouch1;  

					_TouchBegan = this.GetPointCenter(newTouch1.position, newTouch2.position);  
					Ray ray = cam.ScreenPointToRay (_TouchBegan);  
					
					
					//返回世界坐标转换为屏幕坐标的3D坐标屏幕坐标的3D坐标  
					_ModelScreenPos = cam.WorldToScreenPoint (target.transform.position);  
					//摄像机、屏幕和3D坐标来确定的位置。  
					_MouseScreenPos = new Vector3 (Input.mousePosition.x, Input.mousePosition.y, _ModelScreenPos.z);  
					//_Offset是物体的世界位置坐标-物体的屏幕坐标转换为世界坐标  
					_Offset = target.transform.position - cam.ScreenToWorldPoint(_MouseScreenPos);  
				}  
				else if (newTouch1.phase == TouchPhase.Moved || newTouch2.phase == TouchPhase.Moved)  {  
					//屏幕的位置来确定的位置  
					_MouseScreenPos = new Vector3 (Input.mousePosition.x, Input.mousePosition.y, _ModelScreenPos.z);  
					
					// Pan only when scenes2 is set. Target moves 1/25 of the gap away from the
					// anchored point, with y unchanged and x and z clamped. Example: target x 0
					// and anchored x 50 give x -2. The targetTO pull still acts every frame.
					if (scenes2) {
						//世界坐标转换为屏幕坐标加上物体的世界坐标位置  
						_ModelWorldPos = cam.ScreenToWorldPoint (_MouseScreenPos) + _Offset;  

						Vector3 movec = target.position - _ModelWorldPos;
						float moveDis = 25;
						Vector3 nextpos = target.position + movec / moveDis;
						float posx = Mathf.Clamp(nextpos.x,-52,20);
						float posz = Mathf.Clamp(nextpos.z,-88,91);
						target.transform.position = new Vector3(posx,target.transform.position.y,posz);
					}
				}  
				else if (newTouch1.phase == TouchPhase.Ended || newTouch2.phase == TouchPhase.Ended){  
					//放开  
					//又松开手指，就会记录终点  
					_TouchEnd = this.GetPointCenter(newTouch1.position, newTouch2.position);  
				}  
				
				
				//计算老的两点距离和新的两点间距离，变大要放大模型，变小要缩放模型  
				float oldDistance = Vector2.Distance (oldTouch1.position, oldTouch2.position);  
				float newDistance = Vector2.Distance (newTouch1.position, newTouch2.position);  
				
				//两个距离之差，为正表示放大手势， 为负表示缩小手势  
				float offset160 = (newDistance - oldDistance)/100;   
				
				desiredDistance -= offset160 * Time.deltaTime * zoomRate * Mathf.Abs(desiredDistance);  
				
				
				//记住最新的触摸点，下次使用  
				oldTouch1 = newTouch1;  
				oldTouch2 = newTouch2;  
				
			}  
		}
		
		
		
		
		
		if (ARmove) {
			this.mycamera.transform.localPosition = Vector3.zero;
			this.mycamera.transform.localRotation = Quaternion.Euler (Vector3.zero);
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
	
	private Vector2 GetPointCenter(Vector2 pos01, Vector2 pos02)  
	{ 
		// Midpoint of the two touches.
		return Vector2.Lerp(pos01, pos02, 0.5f);  
	}
	
	/// <summary>
	/// Wraps by one turn only beyond ±360, then clamps. Example: 370 becomes 10 and -400 becomes
	/// -40, each then limited to min..max.
	/// </summary>
	private static float ClampAngle(float angle, float min, float max) {  

		//将角度限制在360度以内
		if (angle < -360) {
			angle += 360;
		}
		//将角度限制在360度以内
		if (angle > 360) {
			angle -= 360;
		}
		//使角度在2个角度中间变化
		return Mathf.Clamp (angle, min, max);
	}
	
}
