/*
 * Jumps like the regular jump but adds a forward push. All of it happens in OnDiscreteActivate, so
 * Execute does nothing.
 */
using UnityEngine;

namespace GALVOTIA.Agent.Abilities
{
    [AddComponentMenu("Agent/Abilities/Abilities/" + nameof(LongJump))]
    public class LongJump : AgentAbility
    {
        public override AbilityInfo AbilityInfo { get; } =
            new(ActionBufferType.Discrete, nameof(LongJump), 2);

        protected override void OnDiscreteActivate(int value)
        {
            if (this.Agent.isGrounded && value == 1)
            {
                var velocity = rb.linearVelocity;
                velocity = new Vector3(velocity.x, 0f, velocity.z);
                rb.linearVelocity = velocity + Vector3.up * this.Agent.jumpVelocity;
                // Adds 3 units/s along this component's forward axis, e.g. velocity (0, -2, 1),
                // jumpVelocity 6 and forward +z give (0, 6, 4).
                rb.linearVelocity += transform.forward * 3f;
                Agent.isGrounded = false;
            }
        }

        protected override void Execute(float value)
        {
        }
    }
}
