/*
 * Attaches an object to the agent with a ConfigurableJoint while the grab action is held, and
 * detaches it when the action returns to zero. OnDiscreteActivate reacts only to transitions,
 * which it tracks with IsClosingHands. A rising edge asks the interaction trigger for a grabbable
 * and builds the joint, and a falling edge calls Drop. Drop also runs when the agent is killed,
 * and it does nothing harmful when nothing is held.
 */
using GALVOTIA.Video.V009;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GALVOTIA.Agent.Abilities
{
    public class GrabAbility : AgentAbility
    {
        public override AbilityInfo AbilityInfo { get; } =
            new(ActionBufferType.Discrete, "Cube Grab", 2);
        private const int NONE = 0;
        private const int GRAB = 1;
        
        [SerializeField]
        private Vector3 grabOffset = Vector3.zero;
        private ConfigurableJoint grabJoint;
        public Grabbable grabbedObject = null;
        /// <summary>
        /// Set on every rising edge even when nothing was attached, so holding the action does not
        /// retry the grab until it goes back to NONE.
        /// </summary>
        public bool IsClosingHands { get; private set; } = false;
        public override float Heuristics()
        {
            if (Keyboard.current.fKey.isPressed)
            {
                return GRAB;
            }

            return NONE;
        }
        
        protected override void OnDiscreteActivate(int value)
        {

            if (value == GRAB && !IsClosingHands)
            {
                InitializeConfigurableJointForGrab(Agent.GetComponentInChildren<AgentInteractionTrigger>().GetGrabbable());
                IsClosingHands = true;
                SoundProfile.Instance.agentGrab?.Play();
            } else if (value == NONE && IsClosingHands)
            {
                Drop();
                IsClosingHands = false;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            if (Agent.GetComponentInChildren<AgentInteractionTrigger>() == null)
            {
                Debug.LogError("Agent needs an interact trigger module for grabability.", gameObject);
            }
            
            // Killing the agent drops the object but leaves IsClosingHands set; the next NONE
            // action then calls Drop again, which finds nothing to release.
            Agent.OnAgentKilled += () =>
            {
                Drop();
            };
        }
        
        /// <summary>
        /// Grabbing is driven entirely from OnDiscreteActivate, so Execute does nothing.
        /// </summary>
        protected override void Execute(float value)
        {
        }

        private void InitializeConfigurableJointForGrab(Grabbable other)
        {
            // If no grabbable is in range, or the object refuses the grab, no joint is made and
            // grabbedObject is unchanged.
            if (!other)
                return;

            if (!other.Grab(Agent))
                return;
            
            grabbedObject = other;
            // The joint lives on the rig object and ties the grabbed Rigidbody to it.
            grabJoint = Agent.Rig.gameObject.AddComponent<ConfigurableJoint>();
            grabJoint.connectedBody = other.GetComponent<Rigidbody>();

            // Limit translational movement
            grabJoint.xMotion = ConfigurableJointMotion.Limited;
            grabJoint.yMotion = ConfigurableJointMotion.Limited;
            grabJoint.zMotion = ConfigurableJointMotion.Limited;

            // Limit rotational movement
            grabJoint.angularXMotion = ConfigurableJointMotion.Limited;
            grabJoint.angularYMotion = ConfigurableJointMotion.Limited;
            grabJoint.angularZMotion = ConfigurableJointMotion.Limited;

            // Lets the agent and the held object still collide with each other.
            grabJoint.enableCollision = true;

            // With auto-configure on, connectedAnchor matches the current relative pose; copying
            // it and then turning auto-configure off freezes that pose as the hold position.
            var connectedAnchorSnapshot = grabJoint.connectedAnchor;

            grabJoint.autoConfigureConnectedAnchor = false;
            grabJoint.connectedAnchor = connectedAnchorSnapshot;
            grabJoint.anchor = grabOffset;
            // The anchor is grabOffset moved 0.013 along local z, e.g. (0, 0, 0) becomes (0, 0,
            // 0.013).
            grabJoint.anchor = new Vector3(grabJoint.anchor.x, grabJoint.anchor.y, grabJoint.anchor.z + .013f);

            // Adjust mass scales to make the joint firmer
            grabJoint.connectedMassScale = other.ConnectedMassScale;
        }


        public void Drop()
        {
            // The destroy is skipped when no joint exists, and the null-conditional Release covers
            // the case where nothing is held.
            if (grabJoint != null)
                Destroy(grabJoint);

            grabbedObject?.Release();
            grabbedObject = null;
        }
    }
}
