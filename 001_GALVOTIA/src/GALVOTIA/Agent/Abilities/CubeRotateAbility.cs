/*
 * Maps a three-valued discrete action (none, left, right) to yaw angular velocity on the agent's
 * Rigidbody and leaves x and z spin untouched. OnDiscreteActivate acts only when the agent is
 * grounded: it plays sounds on changes, calls Execute and records the value in the base lastValue.
 * In the air it either holds the current spin or, with shouldKeepValueInAir off, stops yaw.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace GALVOTIA.Agent.Abilities
{
    public class CubeRotateAbility : AgentAbility
    {
        public const int NONE = 0;
        public const int LEFT = 1;
        public const int RIGHT = 2;

        public override AbilityInfo AbilityInfo { get; } =
            new(ActionBufferType.Discrete, "Rotate", 3);

        [Tooltip("If true the agent will keep its value while in the air")]
        [SerializeField]
        private bool shouldKeepValueInAir = true;
        public int lastRotateValue = 0;
        protected override void OnDiscreteActivate(int value)
        {
            // lastValue is written only on grounded steps, so after a jump the comparison is
            // against the last grounded action.
            int previousValue = Mathf.RoundToInt(lastValue);


            if (Agent.isGrounded is false)
            {
                // Returning without updating lastValue means that landing with an unchanged action
                // plays no sound.
                if (shouldKeepValueInAir is false)
                {
                    rb.angularVelocity = new Vector3(rb.angularVelocity.x, 0, rb.angularVelocity.z); 
                }

                return;
            }

            // The footstep needs both the GameObject name and the agent name to be Albert and
            // audio enabled; Next(1, 4) picks 1, 2 or 3 uniformly.
            if (value != previousValue && name == "Albert" && RoomManager.Instance.GlobalRecordingSettings.UseAudio && this.Agent.AgentName == "Albert" && this.Agent.isActiveAndEnabled)
            {
                var randomSound = new System.Random().Next(1, 4);
                if (randomSound == 1)
                {
                    SoundProfile.Instance.footHit1.Play();
                }
                else if (randomSound == 2)
                {
                    SoundProfile.Instance.footHit2.Play();
                }
                else
                {
                    SoundProfile.Instance.footHit3.Play();
                }
            }

            if (value != previousValue && value != NONE)
            {
                this.Agent.PlayRandomSoundEffect("walk");
            }

            Execute(value);
            lastValue = value;
        }



        protected override void Execute(float value)
        {
            // Raised so Unity's default angular velocity cap does not clip the yaw speed set
            // below.
            rb.maxAngularVelocity = 100000;
            switch (value)
            {
                case RIGHT:
                    // Yaw speed is turnSpeed times the fixed step, e.g. 300 * 0.02 = 6 rad/s;
                    // RIGHT is positive y and LEFT negative.
                    rb.angularVelocity = new Vector3(rb.angularVelocity.x, Agent.turnSpeed * Time.fixedDeltaTime, rb.angularVelocity.z);
                    break;
                case LEFT:
                    rb.angularVelocity = new Vector3(rb.angularVelocity.x, -Agent.turnSpeed * Time.fixedDeltaTime, rb.angularVelocity.z);
                    break;
                case NONE:
                    rb.angularVelocity = new Vector3(rb.angularVelocity.x, 0, rb.angularVelocity.z);
                    break;
            }
            // Unlike lastValue, this records every executed value, including ones set outside
            // grounded steps.
            lastRotateValue = (int)value;
        }

        public override float Heuristics()
        {
            var isAlbert = Agent.AgentName == "Albert";
            var isKai = Agent.AgentName == "Kai";
            // A/D for Albert and the arrow keys for Kai; other agents always get NONE.
            if (Keyboard.current.aKey.isPressed && isAlbert || Keyboard.current.leftArrowKey.isPressed && isKai)
            {
                return LEFT;
            }

            if (Keyboard.current.dKey.isPressed && isAlbert || Keyboard.current.rightArrowKey.isPressed && isKai)
            {
                return RIGHT;
            }

            return NONE;
        }
    }
}
