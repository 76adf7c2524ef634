/*
 * Stores a continuous action as Value. When DodgeballJumpAbility calls ApplyRotation on a jump, it
 * applies a relative torque of Value times forceMultiplier about one chosen local axis. Heuristics
 * returns the stored Value, which HeuristicsSetValue can also set.
 */
using GALVOTIA.Agent;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.InputSystem;

namespace GALVOTIA.Agent.Abilities {
    public class SpinOnJumpAbility : AgentValueAbility {
        [SerializeField] private InputActionReference inputAction;
        [SerializeField] private float forceMultiplier = 115f;

        public override AbilityInfo AbilityInfo { get; } = new(ActionBufferType.Continuous, "jumprot");

        public enum Direction {
            x,
            y,
            z
        }

        public Direction direction = Direction.x;
        private bool overrideWithMidi;

        public override float Heuristics() {
            return Value;
        }

        protected override void OnContinuousActivate(float value) {
            Value = value;
        }

        protected override void Execute(float value) {
        }

        public void ApplyRotation() {
            var torqueX = 0f;
            var torqueY = 0f;
            var torqueZ = 0f;

            switch (direction) {
                case Direction.x:
                    // Only the chosen axis gets torque. For example, Value 0.5 with
                    // forceMultiplier 115 gives 57.5 about local x and zero on y and z.
                    torqueX = Value * forceMultiplier;
                    break;
                case Direction.y:
                    torqueY = Value * forceMultiplier;
                    break;
                case Direction.z:
                    torqueZ = Value * forceMultiplier;
                    break;
                default:
                    Debug.LogWarning($"Issue with SpinOnJumpAbility, {direction} direction not found.");
                    break;
            }

            // AddRelativeTorque works in the body's local frame with the default Force mode, so
            // this call pushes for a single physics step.
            rb.AddRelativeTorque(torqueX, torqueY, torqueZ);
        }
    }
}
