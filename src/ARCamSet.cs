/*
 * Controls the device camera through Vuforia. A finger held still on screen re-requests continuous
 * autofocus while the camera runs. SetCameraDevice starts or stops the back camera, guarded by
 * both the camera's state and the static cam flag, so repeated calls are ignored.
 */
using UnityEngine;
using Vuforia;

public class ARCamSet : MonoBehaviour
{
    void Update()
    {
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Stationary)
            {
                if (CameraDevice.Instance.IsActive() == true)
                {
                    CameraDevice.Instance.SetFocusMode(Vuforia.CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);//自动聚焦
                }

            }
        }
    }
    /// <summary>
    /// Starts true, so a call to turn the camera on does nothing until it has been turned off once.
    /// </summary>
    public static bool cam = true;
    public static void SetCameraDevice(bool set)
    {
        if (set)
        {
            if (CameraDevice.Instance.IsActive() == false)
            {
                if (cam == false)
                {
                    cam = true;
                    // Start order is init, choose a speed-optimised video mode, then start.
                    // Shutdown stops before deinitialising.
                    CameraDevice.Instance.Init(CameraDevice.CameraDirection.CAMERA_BACK);
                    CameraDevice.Instance.SelectVideoMode((CameraDevice.CameraDeviceMode.MODE_OPTIMIZE_SPEED));
                    CameraDevice.Instance.Start();
                }
            }
        }
        else
        {
            if (CameraDevice.Instance.IsActive() == true)
            {
                if (cam)
                {
                    cam = false;
                    CameraDevice.Instance.Stop();
                    CameraDevice.Instance.Deinit();
                }
            }
        }
    }
}
