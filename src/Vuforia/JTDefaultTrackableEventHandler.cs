/*
 * Relays Vuforia tracking-state changes for the object it is attached to. On Start it registers
 * with the TrackableBehaviour on the same object. On every later state change it fires either the
 * Found or Lost UnityEvent, then shows or hides every renderer and collider beneath it. Detected,
 * tracked and extended-tracked all count as found, and every other status counts as lost.
 * Listeners wired to the events, such as the scene scripts' found and lost handlers, run before
 * the child components are toggled.
 */
using UnityEngine;
using Vuforia;
using UnityEngine.Events;

namespace Vuforia
{
    /// <summary>
    /// A custom handler that implements the ITrackableEventHandler interface.
    /// </summary>
    public class JTDefaultTrackableEventHandler : MonoBehaviour,
                                                ITrackableEventHandler
    {
        #region PRIVATE_MEMBER_VARIABLES

        private TrackableBehaviour mTrackableBehaviour;

        #endregion // PRIVATE_MEMBER_VARIABLES

        public UnityEvent Found;
        public UnityEvent Lost;

        #region UNTIY_MONOBEHAVIOUR_METHODS

        void Start()
        {
            // If there is no TrackableBehaviour on the same object, the handler is never
            // registered and neither event ever fires.
            mTrackableBehaviour = GetComponent<TrackableBehaviour>();
            if (mTrackableBehaviour)
            {
                mTrackableBehaviour.RegisterTrackableEventHandler(this);
            }
        }

        #endregion // UNTIY_MONOBEHAVIOUR_METHODS

        #region PUBLIC_METHODS

        /// <summary>
        /// Implementation of the ITrackableEventHandler function called when the
        /// tracking state changes.
        /// </summary>
        public void OnTrackableStateChanged(
                                        TrackableBehaviour.Status previousStatus,
                                        TrackableBehaviour.Status newStatus)
        {
            // Found or Lost fires on every change, so a listener can be called more than once for
            // the same state; for example, DETECTED followed by TRACKED gives two Found calls.
            if (newStatus == TrackableBehaviour.Status.DETECTED ||
                newStatus == TrackableBehaviour.Status.TRACKED ||
                newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
            {
                Found.Invoke();
                OnTrackingFound();
            }
            else
            {
                Lost.Invoke();
                OnTrackingLost();
            }
        }

        #endregion // PUBLIC_METHODS

        #region PRIVATE_METHODS


        private void OnTrackingFound()
        {
            // Passing true also collects components on inactive children, so their enabled state
            // is already set when those children are activated later.
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer>(true);
            Collider[] colliderComponents = GetComponentsInChildren<Collider>(true);

            // Enable rendering:
            foreach (Renderer component in rendererComponents)
                component.enabled = true;

            // Enable colliders:
            foreach (Collider component in colliderComponents)
                component.enabled = true;

            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
        }


        private void OnTrackingLost()
        {
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer>(true);
            Collider[] colliderComponents = GetComponentsInChildren<Collider>(true);

            // Disable rendering:
            foreach (Renderer component in rendererComponents)
                component.enabled = false;

            // Disable colliders:
            foreach (Collider component in colliderComponents)
                component.enabled = false;

            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");
        }

        #endregion // PRIVATE_METHODS
    }
}
