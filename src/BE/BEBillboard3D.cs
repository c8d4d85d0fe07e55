/*
 * Turns the object every frame to face the main camera. By default it copies the camera's
 * rotation, so it stays parallel to the view. With UsePosition, it points its forward axis along
 * the line from the camera.
 */
using UnityEngine;

namespace BE {
    // Attachplayer rotation to the specified CAM
    public class BEBillboard3D :MonoBehaviour
    {
		public bool UsePosition = false;
        private Camera cam = null;

        void Start()
        {
            cam = Camera.main;
        }
        void Update()
        {
			if(UsePosition)
			{
				Vector3 v = this.cam.transform.position - this.transform.position;
				v.Normalize();
				this.transform.rotation = Quaternion.LookRotation(-v);
			}
			else
			{
            	this.transform.rotation = this.cam.transform.rotation; 
			}
        }
    } //Class Over
}
