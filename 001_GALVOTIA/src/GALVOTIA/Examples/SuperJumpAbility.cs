/*
 * Turns a three-way discrete decision into a jump. OnDiscreteActivate filters the decision by the
 * agent's grounded flag. HandleResult maps 0, 1 and 2 to idle, a normal jump or a double-strength
 * jump, and DoJump sets the vertical velocity and plays a sound. DoJump clears Agent.isGrounded,
 * so later decisions resolve to 0 until that flag is set true again.
 */
using System;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using UnityEngine;

namespace GALVOTIA.Examples
{
    public class SuperJumpAbility : AgentAbility
    {
        public sealed override AbilityInfo AbilityInfo { get; } = new(
            bufferType: ActionBufferType.Discrete,
            friendlyName: "Super Jump",
            branchSize: 3 // we have three choices : nothing (0), jump (1), jump high (2)
        );
        
        /// <summary>
        /// Values 1 and 2 are handled only while grounded; an agent that is not grounded is given 0.
        /// </summary>
        protected override void OnDiscreteActivate(int value)
        {
            // Starts at 0, so any value other than 1 or 2, and every value while airborne, reaches
            // the idle case; e.g. value 2 with the agent airborne reaches HandleResult as 0.
            float result = 0;
            bool agentIsGrounded = Agent.isGrounded;
            
            Debug.Log($"Is Grounded: {agentIsGrounded}");
            
            if (agentIsGrounded)
            {
                if (value == 1 || value == 2)
                {
                    // set results to the provided decision
                    result = value;
                }
            }

            // handle the ability
            HandleResult(result);
        }

        protected override void OnContinuousActivate(float value)
        {
            // AbilityInfo declares a discrete buffer, so continuous input is refused with an
            // error.
            LogDoesNotSupportContinuousError();
        }

        protected override void Execute(float value)
        {
        }
        
        private void HandleResult(float value)
        {
            // Values arrive from OnDiscreteActivate as 0, 1 or 2; with a jumpVelocity of 5, case 1
            // jumps at 5 and case 2 at 10.
            switch (value)
            {
                case 0: // idle behavior
                    break;
                case 1: // jump behavior
                    DoJump(Agent.jumpVelocity);
                    break;
                case 2: // jump high behavior
                    DoJump(Agent.jumpVelocity * 2);
                    break;
                default:
                    Debug.LogError("Unhandled result value on ability", this);
                    break;
            }
        }

        private void DoJump(float power)
        {
            // do jump 
            Vector3 flatVelocity = rb.linearVelocity;
            // Keeps the horizontal velocity and drops the vertical part, so the jump speed
            // replaces any current rise or fall instead of adding to it.
            flatVelocity = new Vector3(flatVelocity.x, 0, flatVelocity.z);

            rb.linearVelocity = (flatVelocity + Vector3.up * power);
            Agent.isGrounded = false; // done in head hit
            
            // audio
            PlayAudio();
        }
        
        private void PlayAudio()
        {
            if (RoomManager.Instance.GlobalRecordingSettings.UseAudio)
            {
                System.Random rnd = new System.Random();
                // Next(1, 4) excludes its upper bound, giving 1, 2 or 3, one for each of the three
                // clips.
                int r = rnd.Next(1, 4);

                if (r == 1)
                {
                    SoundProfile.Instance.headHit1.Play();
                    SoundProfile.Instance.headHit1.Play();
                }
                else if (r == 2)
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
    }
}
