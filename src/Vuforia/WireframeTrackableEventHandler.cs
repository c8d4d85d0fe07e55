/*
 * Shows or hides everything under this object as its image target is found or lost. Start looks up
 * the TrackableBehaviour on the same object and registers this handler with it, so
 * OnTrackableStateChanged is called on each status change. DETECTED or TRACKED counts as found and
 * any other status as lost. Found enables every Renderer, Collider and WireframeBehaviour among
 * the children, and lost disables the same three sets, so the model and its wireframe appear and
 * vanish together.
 */
using UnityEngine;

namespace Vuforia
{
    public class WireframeTrackableEventHandler : MonoBehaviour, ITrackableEventHandler
    {
        #region PRIVATE_MEMBER_VARIABLES
    
        /// <summary>
        /// Set in Start. When the object has no TrackableBehaviour it stays null and no handler is
        /// registered, so tracking never calls the methods below that log its TrackableName.
        /// </summary>
        private TrackableBehaviour mTrackableBehaviour;
        
        #endregion // PRIVATE_MEMBER_VARIABLES
        
        
        #region UNTIY_MONOBEHAVIOUR_METHODS
        
        void Start()
        {
            mTrackableBehaviour = GetComponent<TrackableBehaviour>();
            // The bool conversion of a Unity object is false for a missing component, so
            // registration is skipped instead of throwing.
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
            // Every other status, such as NOT_FOUND, takes the lost path and hides the content.
            if (newStatus == TrackableBehaviour.Status.DETECTED ||
                newStatus == TrackableBehaviour.Status.TRACKED)
            {
                OnTrackingFound();
            }
            else
            {
                OnTrackingLost();
            }
        }

        #endregion // PUBLIC_METHODS



        #region PRIVATE_METHODS

        private void OnTrackingFound()
        {
            // Passing true includes components on inactive children. The lists are gathered again
            // on every call, so children added after Start are switched too.
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer>(true);
            Collider[] colliderComponents = GetComponentsInChildren<Collider>(true);
            WireframeBehaviour[] wireframeComponents = GetComponentsInChildren<WireframeBehaviour>(true);

            // Enable rendering:
            foreach (Renderer component in rendererComponents)
                component.enabled = true;

            // Enable collider:
            foreach (Collider component in colliderComponents)
                component.enabled = true;

            // Enable components that draw wireframe:
            foreach (WireframeBehaviour component in wireframeComponents)
                component.enabled = true;
                
            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
        }


        /// <summary>
        /// Mirrors OnTrackingFound over the same three component sets, so a new kind of component
        /// must be added to both methods.
        /// </summary>
        private void OnTrackingLost()
        {
            Renderer[] rendererComponents = GetComponentsInChildren<Renderer>(true);
            Collider[] colliderComponents = GetComponentsInChildren<Collider>(true);
            WireframeBehaviour[] wireframeComponents = GetComponentsInChildren<WireframeBehaviour>(true);

            // Disable rendering:
            foreach (Renderer component in rendererComponents)
                component.enabled = false;

            // Disable colider:
            foreach (Collider component in colliderComponents)
                component.enabled = false;

            // Disable components that draw wireframe:
            foreach (WireframeBehaviour component in wireframeComponents)
                component.enabled = false;

            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");
        }

        #endregion // PRIVATE_METHODS
    }
}
