/*
 * Drives a cube agent forward or lets it stop through a two-value discrete action, by writing the
 * Rigidbody's velocity directly. OnDiscreteActivate decides which value is actually applied.
 * Tipping over forces a stop, airborne steps ignore the incoming action and repeat or cancel the
 * last one, and only grounded steps use the action and count changes. Execute then sets the
 * horizontal velocity, projecting forward onto the ground under the cube, and keeps the vertical
 * component from physics. The sibling Dash, fetched from aac at Initialize, is read to block or
 * cancel movement around dashes.
 */
using GALVOTIA.Agent;
using GALVOTIA.Scene;
using GALVOTIA.Recording.Replay;
using DG.Tweening;
using Drawing;
using MEC;
using UnityEngine;
using GALVOTIA.Agent.Abilities;
using UnityEngine.InputSystem;
using GALVOTIA.Agent.Cube;
using Physics = UnityEngine.Physics;

namespace GALVOTIA.Video.V009
{
    [AddComponentMenu("")]
    public class CubeMovementSoccer : AgentAbility, IResettable
    {
        public override AbilityInfo AbilityInfo { get; } = new AbilityInfo(ActionBufferType.Discrete, "Cube Movement", 2);
        private AgentRecoverOnAllSides agentRecoverOnAllSides;
        private Dash dashAbility;

        [Tooltip("If true the agent will keep its value while in the air (aka, it will move transform.forward locally instead of world position) \n AKA: Is this movement based in local transform?")]
        [SerializeField]
        private bool shouldKeepValueInAir = true;

        private Vector3 velocity = Vector3.zero;

        public int numMovementChanges = 0;
        public int lastMovementValue = 0;

        public const int NONE = 0;
        public const int FORWARD = 1;
        public override void Initialize()
        {
            base.Initialize();
            agentRecoverOnAllSides = Agent.GetComponentInChildren<AgentRecoverOnAllSides>();
            if (!aac)
            {
                Debug.LogError("aaaa", gameObject);
            }

            aac.TryGetAgentAbilityOfType(out dashAbility);
        }

        public override float Heuristics()
        {
            var albert = Agent.AgentInfo.AgentName == "Albert";
            var kai = Agent.AgentInfo.AgentName == "Kai";
            // `&` binds tighter than `||`, so each key counts only for its own agent name: W for
            // one agent, the up arrow for the other.
            if (Keyboard.current.wKey.isPressed & albert || Keyboard.current.upArrowKey.isPressed & kai)
            {
                return 1f;
            }

            return 0;
        }

        protected override void OnDiscreteActivate(int value)
        {
            if (!Agent.Rig.Initialized)
            {
                return;
            }

            // Seeding from the current Rigidbody velocity means Execute(NONE) writes the unchanged
            // velocity back whenever it does not zero it, for example mid-dash or in the air.
            velocity = rb.linearVelocity;

            if (IsTippedOver)
            {
                Execute(NONE);
                return;
            }

            // In the air the incoming value is never applied. With shouldKeepValueInAir off and no
            // air dash, nothing executes and physics keeps the cube's momentum.
            if (!Agent.isGrounded) // Is in air
            {
                if (shouldKeepValueInAir && !HasDashed) // and shouldKeepValueInAir is true and has no air dashed
                {
                    if (lastMovementValue == FORWARD)
                    {
                        // A 0.5-unit forward probe from the body's position stops the forward
                        // carry when a wall, obstacle or ground face is directly ahead.
                        var rayDist = 0.5f;
                        var rayOrigin = rb.position;
                        var rayDir = rb.transform.forward;
                        var wallHit = Physics.Raycast(rayOrigin, rayDir, rayDist, LayerMask.GetMask("Default", "Walls", "Obstacles", "Ground"));

                        if (wallHit)
                        {
                            Execute(NONE); // If there is a wall in front keep the val to none
                            return;
                        }
                        else
                        {
                            Execute(lastMovementValue); // no wall, keep moving forward
                        }

                        return;
                    }

                    Execute(lastMovementValue);
                    return;
                }
                else if (HasDashed) // if has dashed, in air, and we shouldNotKeepValue
                {
                    Execute(NONE); // Mvoe none
                }

                return;
            }

            if (Agent.isGrounded)
            {
                // Only grounded changes, such as 0→1 or 1→0, add to numMovementChanges and play a
                // walk sound.
                if (value != lastMovementValue) // if has moved to a different val
                {
                    numMovementChanges += 1;
                    Agent.PlayRandomSoundEffect("walk");
                }

                Execute(value);
                return;
            }
        }

        protected override void Execute(float value)
        {
            var movement = Vector3.zero;

            // Horizontal velocity is zeroed only when the cube is grounded or tipped and not
            // dashing. A stop in the air or during a dash leaves the existing velocity in place.
            if (value == NONE)
            {
                if (!IsInDash)
                {
                    if (Agent.isGrounded || IsTippedOver)
                    {
                        velocity = new Vector3(0, rb.linearVelocity.y, 0);
                    }
                }
            }
            else if (value == FORWARD)
            {
                movement = rb.transform.forward;
            }

            if (value != NONE)
            {
                // Move along slope
                var ray = new Ray(rb.position, Vector3.down);
                var cubeHeight = 1f;
                var rayDist = cubeHeight + 0.5f;
                // Probes 1.5 units down, an assumed cube height plus margin, for a surface to
                // follow.
                var hit = Physics.Raycast(ray, out var hitInfo, rayDist, LayerMask.GetMask("Ground", "Walls", "Obstacles"));
                if (hit)
                {
                    var perpNormal = hitInfo.normal;
                    movement = Vector3.ProjectOnPlane(movement, perpNormal).normalized;
                }

                // Only x and z of the projected direction are used, and y comes from physics.
                // Facing uphill on a 30° slope, the normalized direction's horizontal part is
                // about 0.87, so horizontal speed is 0.87 × moveSpeed.
                velocity = new Vector3(movement.x * Agent.moveSpeed, rb.linearVelocity.y, movement.z * Agent.moveSpeed);
            }


            rb.linearVelocity = velocity;
            // Kept for the airborne carry-over and the change counting in OnDiscreteActivate.
            lastMovementValue = (int)value;
        }

        /// <summary>
        /// A missing sibling component reads as false through Unity's object-to-bool conversion, so
        /// these default to false.
        /// </summary>
        private bool IsTippedOver => agentRecoverOnAllSides && agentRecoverOnAllSides.IsTippedOver();
        private bool HasDashed => dashAbility && dashAbility.HasAirDashed;
        private bool IsInDash => dashAbility && dashAbility.IsInDash;

        public void OnReset()
        {
            numMovementChanges = 0;
            lastMovementValue = NONE;
        }

    }
}
