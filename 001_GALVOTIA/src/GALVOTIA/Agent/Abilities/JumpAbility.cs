/*
 * Performs a vertical jump for a grounded agent when the two-valued discrete action is 1. Execute
 * replaces vertical velocity with the agent's jumpVelocity, pushes a jumped signal and flags any
 * SoccerHandler. It also plays a random head-hit sound when recording audio is on and triggers
 * every linked SpinOnJumpAbility. Marking the agent ungrounded blocks a second jump until
 * grounding is detected again.
 */
using System;
using System.Linq;
using GALVOTIA.Video.V009;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GALVOTIA.Agent.Abilities
{
    public class JumpAbility : AgentAbility
    {
        public override AbilityInfo AbilityInfo { get; } =
            new(ActionBufferType.Discrete, "Jump", 2);

        private const int NONE = 0;
        private const int JUMP = 1;
        protected override void OnDiscreteActivate(int value)
        {
            // Grounding is checked here, not in Execute, so a direct Execute call skips it.
            if (Agent.isGrounded && value == JUMP)
            {
                Execute(JUMP);
            }
        }

        private void ApplyRotationIfExists()
        {
            // Each ability link whose ability is a SpinOnJumpAbility gets ApplyRotation; if none
            // is found, nothing happens.
            aac.AbilityLinks.Select(a => a.Ability as SpinOnJumpAbility).Where(a => a != null).ForEach(a => a.ApplyRotation());
        }

        protected override void Execute(float value)
        {
            if (value != 0)
            {
                switch (value)
                {
                    case JUMP:
                        var velocity = rb.linearVelocity;
                        // Dropping the old vertical speed gives every jump the same upward start,
                        // e.g. (2, -3, 0) with jumpVelocity 6 becomes (2, 6, 0), and horizontal
                        // speed carries through.
                        velocity = new Vector3(velocity.x, 0f, velocity.z);
                        var soccerHandler = Agent.GetComponentInChildren<SoccerHandler>();
                        this.Agent.AgentSignalHandler.PushSignal("jumped");
                        if (soccerHandler != null)
                        {
                            soccerHandler.jumpedFlag = true;
                        }

                        rb.linearVelocity = velocity + Vector3.up * this.Agent.jumpVelocity;
                        PlaySounds();
                        Agent.isGrounded = false;
                        ApplyRotationIfExists();
                        break;
                    default:
                        break;
                }
            }
        }

        private void PlaySounds()
        {
            if (RoomManager.Instance.GlobalRecordingSettings.UseAudio)
            {
                // Next(1, 4) returns 1, 2 or 3 and chooses one of three clips; each branch calls
                // Play on its clip twice.
                var randomSound = new System.Random().Next(1, 4);
                if (randomSound == 1)
                {
                    SoundProfile.Instance.headHit1.Play();
                    SoundProfile.Instance.headHit1.Play();
                }
                else if (randomSound == 2)
                {
                    SoundProfile.Instance.headHit2.Play();
                    SoundProfile.Instance.headHit2.Play();
                }
                else
                {
                    SoundProfile.Instance.headHit3.Play();
                    SoundProfile.Instance.headHit3.Play();
                }
            }
        }

        public override float Heuristics()
        {
            var isAlbert = Agent.AgentInfo.AgentName == "Albert";
            var isKai = Agent.AgentInfo.AgentName == "Kai";
            // Space jumps for Albert and Kai; other agents always get NONE.
            if (Keyboard.current.spaceKey.isPressed && isAlbert || Keyboard.current.spaceKey.isPressed && isKai)
            {
                return JUMP;
            }

            return NONE;
        }
    }
}
