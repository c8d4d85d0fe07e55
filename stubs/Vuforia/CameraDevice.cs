// Stand-in for Vuforia's camera device (not the real SDK): a plain device that keeps its state and reports each call.
using UnityEngine;

namespace Vuforia
{
	public class CameraDevice
	{
		public enum FocusMode { FOCUS_MODE_NORMAL, FOCUS_MODE_CONTINUOUSAUTO }
		public enum CameraDirection { CAMERA_DEFAULT, CAMERA_BACK, CAMERA_FRONT }
		public enum CameraDeviceMode { MODE_DEFAULT, MODE_OPTIMIZE_SPEED, MODE_OPTIMIZE_QUALITY }

		static readonly CameraDevice instance = new CameraDevice();
		public static CameraDevice Instance { get { return instance; } }

		// The AR camera starts the device with the scene, so it begins initialised and running.
		bool initialized = true, active = true;

		static bool Report(string call, bool result)
		{
			EngineHost.Report("Vuforia CameraDevice." + call + " -> " + result);
			return result;
		}

		public bool IsActive() { return Report("IsActive()", active); }

		public bool Init(CameraDirection cameraDirection)
		{
			bool ok = !initialized;
			initialized = true;
			return Report("Init(" + cameraDirection + ")", ok);
		}

		public bool SelectVideoMode(CameraDeviceMode mode) { return Report("SelectVideoMode(" + mode + ")", initialized); }

		public bool Start()
		{
			active = initialized;
			return Report("Start()", active);
		}

		public bool Stop()
		{
			bool ok = active;
			active = false;
			return Report("Stop()", ok);
		}

		public bool Deinit()
		{
			bool ok = initialized && !active;
			if (ok)
				initialized = false;
			return Report("Deinit()", ok);
		}

		public bool SetFocusMode(FocusMode mode) { return Report("SetFocusMode(" + mode + ")", active); }
	}
}
