/*
 * Lets an agent grab a Grabbable and throw it, driven by a three-value discrete action. 0 opens
 * the hands unless something is held, 1 closes them and tries to grab what the child
 * AgentInteractionTrigger offers, and 2 throws. A grab pins the object to the agent's rig with a
 * ConfigurableJoint anchored half a unit ahead of the agent. A throw frees and destroys that
 * joint, releases the object and applies impulses. grabbedObject, grabJoint and Agent.isHolding
 * together mark the held state, which a throw, the death check in FixedUpdate or OnReset clears.
 */
using System;
using GALVOTIA.Scene;
using GALVOTIA.Video.V008;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.InputSystem;

namespace GALVOTIA.Agent.Abilities {
    [RequireComponent(typeof(Collider), typeof(AgentInteractionTrigger))]
    public class DodgeballGrabAndThrowAbility : AgentAbility, IResettable {
        /// <summary>
        /// Scales the rig's angular speed into extra air-throw impulse. For example, 4 rad/s times
        /// 2 gives 8, under the cap; 10 rad/s gives 20, which is clamped to maxAngularForceFudge.
        /// </summary>
        [SerializeField]
        private float angularForceFudgeMultiplier = 2;
        [SerializeField]
        private float maxAngularForceFudge = 15;

        private ConfigurableJoint grabJoint;
        public Grabbable grabbedObject = null;
        public bool HandsClosed { get; private set; }
        private Rigidbody grabbedRb;
        private SoundProfile soundProfile;

        [SerializeField]
        private float forwardThrowForce = 10f;

        /// <summary>
        /// Added to the y of the agent's forward before normalizing. For example, forward (0,0,1)
        /// becomes (0,0.4,1), which normalizes to about (0,0.371,0.928) and, times a force of 10,
        /// gives an impulse of about (0,3.71,9.28).
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField]
        private float forwardThrowUpwardsWeight = 0.4f;
        public override AbilityInfo AbilityInfo { get; } = new(ActionBufferType.Discrete, "grab & throw", 3);

        protected override void OnDiscreteActivate(int value) {
            switch (value) {
                case 0: // Idle
                    // While an object is held, idle keeps the hands closed, so a no-op action does
                    // not drop the grip.
                    if(grabbedObject != null) return;
                    HandsClosed = false;
                    break;
                case 1: // Grab
                    // A failed grab also leaves HandsClosed true. The agent must send idle with
                    // nothing held before another grab attempt can run.
                    if (HandsClosed) break;
                    HandsClosed = true;

                    // GetGrabbable may return null; the joint setup returns at once in that case
                    // and nothing else changes.
                    var possibleGrabbedObject = GetComponentInChildren<AgentInteractionTrigger>().GetGrabbable();
                    InitializeConfigurableJointForGrab(possibleGrabbedObject);
                    
                    break;
                case 2: // Throw
                    Throw();
                    break;
            }
        }

        protected override void Start() {
            soundProfile = SoundProfile.Instance;
        }

        protected override void Execute(float value) {
        }

        public void Throw() {
            if (grabbedObject == null) return;

            ThrowBall();
        }

        public void OnReset() {
            DestroyConfigurableJoint();
            HandsClosed = false;
            grabbedObject = null;
        }

        private void FixedUpdate() {
            // When an agent dies, just drop the ball
            if (grabbedObject != null && Agent.isDead) {
                ReleaseBall();
            }
        }

        private void InitializeConfigurableJointForGrab(Grabbable other) {
            if (!other) return;
            if (grabJoint) return; // Agent is already holding something
            // If Grab refuses, setup stops before isHolding, grabbedObject or any joint is
            // touched.
            if (!other.Grab(Agent)) return;

            if (SessionType.IsRecording) {
                soundProfile.ballGrabbed.Play();
            }

            Agent.isHolding = true;
            Agent.GetHandlerOfType<DodgeballHandler>()?.GrabbedBall();

            grabbedObject = other;

            // Create a joint dynamically from the hand (agent) to the ball
            if (grabJoint == null)
                grabJoint = Agent.Rig.gameObject.AddComponent<ConfigurableJoint>();

            grabJoint.connectedBody = other.GetComponent<Rigidbody>();

            // All six axes are Limited while held; DestroyConfigurableJoint switches them back to
            // Free before removing the joint.
            grabJoint.xMotion = ConfigurableJointMotion.Limited;
            grabJoint.yMotion = ConfigurableJointMotion.Limited;
            grabJoint.zMotion = ConfigurableJointMotion.Limited;
            grabJoint.angularXMotion = ConfigurableJointMotion.Limited;
            grabJoint.angularYMotion = ConfigurableJointMotion.Limited;
            grabJoint.angularZMotion = ConfigurableJointMotion.Limited;

            grabJoint.enableCollision = true;
            // Auto-configure is off so connectedAnchor stays at the ball's own origin (zero)
            // instead of being recomputed from the current positions.
            grabJoint.autoConfigureConnectedAnchor = false;

            // These tiny adjustments make it so that the ball grabs almost exactly as if its right 
            // in front of the agent, not fully between the agent and the ball
            var anchorOffset = Agent.transform.forward * 0.5f;  

            // Takes the point 0.5 units ahead of the agent in world space and expresses it in
            // Agent.transform's local space.
            grabJoint.anchor = Agent.transform.InverseTransformPoint(Agent.transform.position + anchorOffset);
            grabJoint.connectedAnchor = Vector3.zero;

            grabJoint.connectedMassScale = other.ConnectedMassScale;

            // Maintains stability of the joint
            grabJoint.projectionMode = JointProjectionMode.PositionAndRotation;

            // Cached so ThrowBall can apply its impulses and read the ball's velocity after the
            // grab.
            grabbedRb = grabbedObject.GetComponent<Rigidbody>();
        }

        private void ThrowBall() {
            Vector3 AgentForwardForce() =>
                (Agent.transform.forward + new Vector3(0, forwardThrowUpwardsWeight, 0)).normalized * forwardThrowForce;

            Vector3 AgentRotationalForce() {
                // Only an AgentRigSimple rig supplies angular velocity for the bonus; other rigs
                // add nothing.
                if (Agent.Rig is not AgentRigSimple rigSimple) return Vector3.zero;

                var rb = rigSimple.Rb;

                // This will help the agent throw the ball faster if it is currently turning.
                var angularSpeed = rb.angularVelocity.magnitude;
                var adjustedMagnitude = Mathf.Clamp(angularForceFudgeMultiplier * angularSpeed, 0, maxAngularForceFudge);

                // A ground throw gets no extra force, an air throw gets additional force based on body rotation
                if (Agent.isGrounded) return Vector3.zero;

                var ballLinearVelocity = grabbedRb.linearVelocity;

                // The bonus points along the ball's current velocity. A ball at rest normalizes to
                // a zero vector, so it gets no bonus.
                return ballLinearVelocity.normalized * adjustedMagnitude;
            }

            // The joint must go while grabbedObject is still set, because DestroyConfigurableJoint
            // returns early without it. The joint also has to be freed so the impulses below act
            // on an unpinned body, which is why grabbedObject is cleared only at the end.
            DestroyConfigurableJoint();
            if (grabbedObject == null) return;

            if (SessionType.IsRecording) soundProfile.ballThrown.Play();

            grabbedObject.Release();

            if (grabbedRb != null)
            {
                // Both are Impulse forces, so each changes the ball's velocity at once: first the
                // spin bonus, then the forward and upward throw.
                grabbedRb.AddForce(AgentRotationalForce(), ForceMode.Impulse);
                grabbedRb.AddForce(AgentForwardForce(), ForceMode.Impulse);

                Agent.GetHandlerOfType<DodgeballHandler>().ThrewBall(Agent.isGrounded);
            }

            // Clearing both lets the next grab action (value 1) try again.
            HandsClosed = false;
            grabbedObject = null;
        }

        /// <summary>
        /// Should release the ball when an agent dies so its not stuck forever.
        /// </summary>
        private void ReleaseBall() {
            if (grabbedObject != null) {
                grabbedObject.Release();
                
                var dodgeball = grabbedObject.GetComponent<Dodgeball>();
                // A ball dropped because its holder died is marked not lethal before the joint is
                // removed.
                if (dodgeball != null) dodgeball.SetLethal(false);
                
                DestroyConfigurableJoint();
                grabbedObject = null;
            }
        }

        private void DestroyConfigurableJoint() {
            // isHolding is cleared first, even when no joint exists or nothing is held, so OnReset
            // and the throw path always drop the flag.
            Agent.isHolding = false;

            if (grabJoint == null) return;
            if (grabbedObject == null) return;

            // Destroy takes effect only at the end of the frame, so the axes are freed first to
            // release the ball immediately.
            grabJoint.xMotion = ConfigurableJointMotion.Free;
            grabJoint.yMotion = ConfigurableJointMotion.Free;
            grabJoint.zMotion = ConfigurableJointMotion.Free;
            grabJoint.angularXMotion = ConfigurableJointMotion.Free;
            grabJoint.angularYMotion = ConfigurableJointMotion.Free;
            grabJoint.angularZMotion = ConfigurableJointMotion.Free;

            grabbedObject.Release();

            Destroy(grabJoint);
        }
    }
}
