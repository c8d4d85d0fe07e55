// Stand-in for Vuforia's tracking behaviours (not the real SDK): targets whose status the host sets, and the empty bases src/ derives from.
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
	public interface ITrackableEventHandler
	{
		void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
	}

	public class TrackableBehaviour : MonoBehaviour
	{
		public enum Status { UNKNOWN, UNDEFINED, NOT_FOUND, DETECTED, TRACKED, EXTENDED_TRACKED }

		readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();
		string trackableName;

		// The target's name in its data set; the GameObject's name unless the host sets one.
		public string TrackableName
		{
			get { return trackableName ?? name; }
			set { trackableName = value; }
		}

		public Status CurrentStatus { get; private set; } = Status.NOT_FOUND;

		public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
		{
			if (!handlers.Contains(handler))
				handlers.Add(handler);
		}

		// Stand-in only: the host's way to report what the camera sees. While the behaviour is enabled and its
		// GameObject active, a new status is stored and every registered handler gets (previous, new); otherwise
		// the target is not tracked and nothing happens. Returns whether the status changed.
		public bool SetStatus(Status status)
		{
			if (!enabled || !gameObject.activeInHierarchy || status == CurrentStatus)
				return false;
			Status previous = CurrentStatus;
			CurrentStatus = status;
			foreach (ITrackableEventHandler handler in handlers.ToArray())
				handler.OnTrackableStateChanged(previous, status);
			return true;
		}
	}

	public class ImageTargetBehaviour : TrackableBehaviour { }
	public class CylinderTargetAbstractBehaviour : TrackableBehaviour { }
	public class WordAbstractBehaviour : TrackableBehaviour { }
	public class BackgroundPlaneAbstractBehaviour : MonoBehaviour { }
	public class CloudRecoAbstractBehaviour : MonoBehaviour { }
	public class WireframeBehaviour : MonoBehaviour { }
}
