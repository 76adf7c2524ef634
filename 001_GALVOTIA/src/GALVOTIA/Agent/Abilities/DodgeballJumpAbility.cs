/*
 * Makes a grounded agent jump when its two-value discrete action is 1. It replaces the vertical
 * velocity with Agent.jumpVelocity, keeps the horizontal velocity, and lets every
 * SpinOnJumpAbility on the same controller add its torque. When audio is on it plays a random
 * head-hit clip. numUses counts jumps until OnReset sets it back to zero.
 */
using System;
using System.Linq;
using GALVOTIA.Scene;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;
using GALVOTIA.Agent.Cube;
using Random = System.Random;

namespace GALVOTIA.Agent.Abilities {
    [AddComponentMenu("Agent/Abilities/008 Dodgeball/Jump")]
    public class DodgeballJumpAbility : AgentAbility, IResettable {
        private AgentRecoverOnAllSides agentRecoverOnAllSides;    
        public int numUses;

        public override AbilityInfo AbilityInfo { get; } = new(ActionBufferType.Discrete, "dodgeball jump", 2);

        public override void Initialize() {
            base.Initialize();
        }

        protected override void Start() {
            agentRecoverOnAllSides = Agent.GetComponent<AgentRecoverOnAllSides>();
        }

        protected override void OnDiscreteActivate(int value) {
            var isGrounded = Agent.isGrounded;

            // No jump is allowed while the recovery component is uprighting the agent.
            if (agentRecoverOnAllSides && agentRecoverOnAllSides.Uprighting) {
                return;
            }

            if (isGrounded && value == 1) {
                var rbVelocity = rb.linearVelocity;
                // Zeroing y first makes the jump speed the same whether the agent was falling or
                // rising. For example, (3,-2,1) becomes (3, jumpVelocity, 1).
                rbVelocity = new Vector3(rbVelocity.x, 0, rbVelocity.z);
                rb.linearVelocity = rbVelocity +
                                          Vector3.up * Agent.jumpVelocity;

                ApplyRotationIfExists();

                if (RoomManager.Instance.GlobalRecordingSettings.UseAudio) {
                    Random random = new Random();
                    // Next(1, 4) excludes its upper bound, so it yields 1, 2 or 3, one for each of
                    // the three clips below; each branch plays its clip twice.
                    var randomAudio = random.Next(1, 4);

                    if (randomAudio == 1) {
                        SoundProfile.Instance.headHit1.Play();
                        SoundProfile.Instance.headHit1.Play();

                    } else if (randomAudio == 2) {
                        SoundProfile.Instance.headHit2.Play();
                        SoundProfile.Instance.headHit2.Play();
                    } else {
                        SoundProfile.Instance.headHit3.Play();
                        SoundProfile.Instance.headHit3.Play();
                    }
                }

                // Marking the agent airborne at once blocks a repeat jump on later actions until
                // isGrounded is set true again.
                Agent.isGrounded = false;
                numUses++;
            }
        }

        protected override void Execute(float value) {
        }

        private void ApplyRotationIfExists() {
            // The as cast turns every non-spin ability, and any null ability, into null, which the
            // filter drops. All remaining spin abilities apply their torque, so several would
            // stack.
            GetComponentInParent<AgentAbilityController>()
                .AbilityLinks
                .Select(a => a.Ability as SpinOnJumpAbility)
                .Where(a => a != null)
                .ForEach(a => a.ApplyRotation());
        }

        public void OnReset() {
            numUses = 0;
        }
    }
}
