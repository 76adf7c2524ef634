/*
 * Turns the agent about its vertical axis from a three-value discrete action. 1 sets a negative
 * yaw rate, 2 a positive one and 0 stops yaw, each with magnitude Agent.turnSpeed times the fixed
 * time step, and x and z spin are left as they were. Off the ground the call returns before
 * anything changes. A change of action plays footstep sounds.
 */
using System;
using UnityEngine;

namespace GALVOTIA.Agent.Abilities {
    public class DodgeballRotationAbility : AgentAbility {
        [Tooltip("If true the agent will keep its value while in the air")]
        [SerializeField]
        private bool shouldKeepValueInAir = true;
        public override AbilityInfo AbilityInfo { get; } = new(ActionBufferType.Discrete, "db rotation", 3);

        protected override void OnDiscreteActivate(int value) {
            // lastValue is rounded back to the integer action so it can be compared with the new
            // one.
            var previousValue = Mathf.RoundToInt(this.lastValue);

            // Returning here also skips the lastValue update, so the next grounded call compares
            // against the action held before leaving the ground.
            if (!Agent.isGrounded) return;

            // Both the GameObject name and Agent.AgentName must match. Next(1, 4) then picks one
            // of three foot clips.
            if (value != previousValue && name == "Albert" && RoomManager.Instance.GlobalRecordingSettings.UseAudio) {
                if (Agent.AgentName == "Albert" && Agent.isActiveAndEnabled) {
                    System.Random random = new System.Random();
                    var randomAudio = random.Next(1, 4);

                    if (randomAudio == 1) {
                        SoundProfile.Instance.footHit1.Play();

                    } else if (randomAudio == 2) {
                        SoundProfile.Instance.footHit2.Play();
                    } else {
                        SoundProfile.Instance.footHit3.Play();
                    }
                }
            }
            
            // A walk sound plays only when the action changes to a nonzero value, for example 0 to
            // 1 or 1 to 2, never on 1 to 0 or on a repeated 1.
            if (value != previousValue && value != 0) {
                Agent.PlayRandomSoundEffect("walk");
            }

            switch (value) {
                case 1:
                    // For example, turnSpeed 100 and a fixed step of 0.02 give a yaw rate of -2
                    // rad/s.
                    rb.angularVelocity = new Vector3(
                        rb.angularVelocity.x,
                        -Agent.turnSpeed * Time.fixedDeltaTime,
                        rb.angularVelocity.z
                    );

                    break;
                case 2:
                    rb.angularVelocity = new Vector3(
                        rb.angularVelocity.x,
                        Agent.turnSpeed * Time.fixedDeltaTime,
                        rb.angularVelocity.z
                    );

                    break;
                case 0:
                    rb.angularVelocity = new Vector3(
                        rb.angularVelocity.x,
                        0,
                        rb.angularVelocity.z
                    );
                    break;
            }

            // Remember this value so a change can be detected next time
            lastValue = value;
        }

        protected override void Execute(float value) {
        }
    }
}
