/*
 * Hand grabbing driven by a discrete action. Execute with 1 attaches the first Rigidbody reported
 * by a child AgentInteractionTrigger through a fully locked ConfigurableJoint, and Execute with 0
 * removes that joint and notifies an IInteractable on the held body. Initialize hooks the drop
 * into the parent agent's OnAgentKilled event, so a killed agent lets go, and grabbing runs
 * Initialize on demand. Outside recording, Update tints the hand red while holding, blue while
 * closing on nothing and white when open.
 */
using UnityEngine;
using Unity.Mathematics;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Physic;

namespace GALVOTIA.Video.V012
{
    public class Grabber : MonoBehaviour
    {
        private const int RELEASE = 0;
        private const int GRAB = 1;

        /// <summary>
        /// The discrete action values Execute takes.
        /// </summary>
        public enum GrabAction
        {
            Release = RELEASE,
            Grab = GRAB
        }

        /// <summary>
        /// Non-null only while a grab joint connects this hand to that body.
        /// </summary>
        public Rigidbody GrabbedObject { get; private set; }

        private bool isClosingHand;

        private ConfigurableJoint grabJoint;
        private GALVOTIAAgentController agent;
        private AgentInteractionTrigger interactionTrigger;
        private bool debugGrabberColors;

        private bool isInitialized;


        public void Initialize()
        {
            // Guards against subscribing to OnAgentKilled more than once.
            if (isInitialized)
            {
                return;
            }

            agent = GetComponentInParent<GALVOTIAAgentController>();
            agent.OnAgentKilled += DropGrabbedObject;

            interactionTrigger = GetComponentInChildren<AgentInteractionTrigger>();

            isInitialized = true;

            if (RoomManager.Instance.IsRecording)
            {
                debugGrabberColors = false; 
            }
            else
            {
                debugGrabberColors = true;
            }
        }

        void Update()
        {
            if (!debugGrabberColors)
            {
                return;
            }

            // Renderer.material gives this renderer its own material instance, so the tint changes
            // only this hand.
            var mr = GetComponent<MeshRenderer>();

            if (grabJoint != null)
            {
                mr.material.SetColor("_BaseColor", Color.red);
            }
            else
            {
                if (isClosingHand)
                {
                    mr.material.SetColor("_BaseColor", Color.blue);
                }
                else
                {
                    mr.material.SetColor("_BaseColor", Color.white);
                }
            }
        }

        public void Execute(int value)
        {
            // A grab while already holding does nothing. A grab while empty checks the trigger
            // again on each call, so holding the action at 1 picks up the first body that comes
            // into range.
            if (value == GRAB && GrabbedObject == null)
            {
                if (TryGrabSomethingInRange(out Rigidbody otherRb))
                {
                    CreateNewConfigurableJointForGrab(otherRb);
                    GrabbedObject = otherRb;
                }

                isClosingHand = true;
            }
            else if (value == RELEASE)
            {
                // Releasing with nothing held only opens the hand.
                if (GrabbedObject != null)
                {
                    DropGrabbedObject();
                }

                isClosingHand = false;
            }
        }

        void DropGrabbedObject()
        {
            isClosingHand = false;

            if (grabJoint != null)
            {
                // Destroy takes effect at the end of the frame, so the joint still exists for the
                // two calls that follow.
                Destroy(grabJoint);
                grabJoint.SetAllLinearMotion(ConfigurableJointMotion.Free);
                grabJoint.SetAllAngularMotion(ConfigurableJointMotion.Free);
            }

            grabJoint = null;

            // Only bodies carrying an IInteractable component are told they were released.
            if (GrabbedObject != null && GrabbedObject.TryGetComponent(out IInteractable interactableObject))
            {
                interactableObject.OnReleased();
            }

            GrabbedObject = null;
            isClosingHand = false;
        }

        bool TryGrabSomethingInRange(out Rigidbody otherRb)
        {
            if (!isInitialized)
            {
                Initialize();
            }

            // A null result means nothing in range; the hand still counts as closing.
            otherRb = interactionTrigger.GetFirstTouchedObjectOfType<Rigidbody>();

            if (otherRb != null)
            {
                return true;
            }

            return false;
        }

        void CreateNewConfigurableJointForGrab(Rigidbody otherRb)
        {
            // Unity's bool conversion treats a destroyed Rigidbody as missing too.
            if (!otherRb)
            {
                return;
            }

            GrabbedObject = otherRb;

            // The joint goes on the hand's own GameObject with all six axes locked, so the held
            // body moves rigidly with the hand; enableCollision keeps the two colliding with each
            // other.
            grabJoint = gameObject.AddComponent<ConfigurableJoint>();
            grabJoint.connectedBody = otherRb;

            grabJoint.xMotion = ConfigurableJointMotion.Locked;
            grabJoint.yMotion = ConfigurableJointMotion.Locked;
            grabJoint.zMotion = ConfigurableJointMotion.Locked;
            grabJoint.angularXMotion = ConfigurableJointMotion.Locked;
            grabJoint.angularYMotion = ConfigurableJointMotion.Locked;
            grabJoint.angularZMotion = ConfigurableJointMotion.Locked;

            grabJoint.enableCollision = true;
        }
    }
}
