/*
 * Discrete ability with two values, none and jump, that pushes the rig's first child Rigidbody
 * upward when the chest limb is grounded.
 */
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Agent.Humanoid;
using UnityEngine;

namespace GALVOTIA.Video.V013
{
    public class BallJumpAbility : AgentAbility
    {
        private AgentRigHumanoid Rig => Agent.Rig as AgentRigHumanoid;

        /// <summary>
        /// The discrete branch size of 2 matches the NONE and JUMP values below.
        /// </summary>
        public override AbilityInfo AbilityInfo => new AbilityInfo(GALVOTIA.Agent.ActionBufferType.Discrete, "Ball Jump", 2);


        [SerializeField] private float strengthMultiplier = 10;

        private Rigidbody rb;

        private readonly int NONE = 0;
        private readonly int JUMP = 1;

        protected override void OnDiscreteActivate(int value)
        {
            // The Rigidbody is looked up once, on first activation, and then reused.
            if (!rb) rb = Rig.GetComponentInChildren<Rigidbody>();

            // Limb 0 of the rig is taken to be the chest.
            HumanoidLimb chest = Rig.Limbs[0];
            if (value == JUMP && chest.IsGrounded)
            {
                rb.AddForce(Vector3.up * strengthMultiplier);
            }
        }


        protected override void Execute(float value)
        {
            // No continuous action activation for this. No non-discrete stuff.
        }
    }
}
