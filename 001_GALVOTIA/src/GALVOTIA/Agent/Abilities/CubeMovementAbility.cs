/*
 * Turns a three-valued discrete action (none, forward, backward) into the cube agent's horizontal
 * Rigidbody velocity. OnDiscreteActivate picks the value to apply. Grounded agents use the
 * incoming action. Airborne agents replay lastMovementValue unless a short raycast finds something
 * ahead or an air dash was used, and tipped-over agents get the none action. Execute turns that
 * value into a slope-following direction scaled by the agent's move speed and leaves vertical
 * velocity untouched. Initialize must run first so the recover and dash components are found, and
 * OnReset clears the change counter and the last value.
 */
using GALVOTIA.Agent.Cube;
using GALVOTIA.Scene;
using GALVOTIA.Video.V009;
using Drawing;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GALVOTIA.Agent.Abilities
{
    public class CubeMovementAbility : AgentAbility, IResettable
    {
        private const int NONE = 0;
        private const int FORWARD = 1;
        private const int BACKWARD = 2;
        /// <summary>
        /// Discrete branch of size 3, matching NONE, FORWARD and BACKWARD.
        /// </summary>
        public override AbilityInfo AbilityInfo { get; } =
            new(ActionBufferType.Discrete, "Movement", 3);

        [Tooltip(
            "If true the agent will keep its value while in the air (aka, it will move transform.forward locally instead of world position) \n AKA: Is this movement based in local transform?")]
        [SerializeField]
        private bool shouldKeepValueInAir = true;

        private AgentRecoverOnAllSides agentRecoverOnAllSides;
        /// <summary>
        /// Velocity that Execute writes to the Rigidbody; OnDiscreteActivate seeds it from the
        /// current velocity, so a NONE that does not zero it re-applies the existing motion.
        /// </summary>
        private Vector3 velocity = Vector3.zero;
        private Dash dashAbility;

        /// <summary>
        /// Counts grounded steps whose action differs from the previous one; cleared by OnReset.
        /// </summary>
        public int numMovementChanges = 0;
        public int lastMovementValue = 0;

        public override void Initialize()
        {
            base.Initialize();
            // Either lookup may find nothing; IsTippedOver, HasDashed and IsInDash treat a missing
            // component as false.
            agentRecoverOnAllSides = Agent.GetComponentInChildren<AgentRecoverOnAllSides>();
            aac.TryGetAgentAbilityOfType(out dashAbility);
        }

        public override float Heuristics()
        {
            // Albert, Calvin and Bailey use W/S, Kai uses the arrow keys, and any other name
            // always gets NONE.
            var isAlbert = Agent.AgentInfo.AgentName == "Albert" ||
                           Agent.AgentInfo.AgentName == "Calvin" ||
                           Agent.AgentInfo.AgentName == "Bailey";
            var isKai = Agent.AgentInfo.AgentName == "Kai";

            if (Keyboard.current.wKey.isPressed && isAlbert || Keyboard.current.upArrowKey.isPressed && isKai)
            {
                return FORWARD;
            }

            if (Keyboard.current.sKey.isPressed && isAlbert || Keyboard.current.downArrowKey.isPressed && isKai)
            {
                return BACKWARD;
            }

            return NONE;
        }

        protected override void OnDiscreteActivate(int value)
        {
            var isClosingHands = AbilityMediator.GetAbility<GrabAbility>() ? AbilityMediator.GetAbility<GrabAbility>().IsClosingHands : false;

            velocity = rb.linearVelocity;

            if (IsTippedOver)
            {
                Execute(NONE);
                return;
            }

            // If the agent is not grounded and the agent should keep its movement in the air
            if (Agent.isGrounded is false)
            {
                // In the air the incoming value is ignored and the last grounded value continues
                // unless an air dash was used; with shouldKeepValueInAir off and no dash, nothing
                // is executed and the Rigidbody keeps its velocity.
                if (shouldKeepValueInAir && HasDashed is false)
                {
                    if(lastMovementValue == FORWARD || lastMovementValue == BACKWARD)
                    {
                        // A 0.5 unit ray from the body centre along the carried travel direction
                        // stops the carry-over when a wall, obstacle or ground lies just ahead.
                        float rayLength = 0.5f;
                        Vector3 origin = rb.position;
                        Vector3 direction = lastMovementValue == FORWARD ? rb.transform.forward : -rb.transform.forward;

                        int layers = LayerMask.GetMask("Walls", "Obstacles", "Ground");

                        // Perform raycast
                        if (Physics.Raycast(origin, direction, rayLength, layers))
                        {
                            // Obstacle detected, execute NONE movement
                            Execute(NONE);
                        }
                        else
                        {
                            // No obstacle, proceed with the movement
                            Execute(lastMovementValue);
                        }
                    }
                    else
                    {
                        Execute(lastMovementValue);
                    }
                }
                else if (HasDashed)
                {
                    Execute(NONE);
                }

                return;
            }


            if (Agent.isGrounded is true)
            {
                // lastMovementValue starts at 0, so actions 1, 1, 2 after a reset count two
                // changes (0 to 1, then 1 to 2).
                if (value != lastMovementValue)
                {
                    numMovementChanges++;
                    Agent.PlayRandomSoundEffect("walk");
                }
                
                Execute(value);

                return;
            }
        }

        protected override void Execute(float value)
        {
            var direction = Vector3.zero;

            // The float value matches the int constants exactly; any other value leaves direction
            // at zero.
            switch (value)
            {
                case FORWARD:
                    direction = rb.transform.forward;
                    break;
                case BACKWARD:
                    direction = -rb.transform.forward;
                    break;
                case NONE:
                    // Horizontal velocity is zeroed only when grounded or tipped over and not
                    // dashing; otherwise the velocity captured in OnDiscreteActivate is kept, so
                    // airborne momentum and dash speed survive.
                    if (IsInDash is false && (Agent.isGrounded || IsTippedOver))
                        velocity = new Vector3(0f, rb.linearVelocity.y, 0f);
                    break;
            }

            if (value != NONE)
            {
                // Deal with slope variance
                RaycastHit slopeHit;
                // A 1.5 unit downward ray finds the surface under the agent, and projecting onto
                // it keeps travel along a slope; only x and z are used afterwards, so facing up a
                // 30 degree incline gives about 0.87 times moveSpeed horizontally.
                if (Physics.Raycast(new(rb.position, Vector3.down), out slopeHit, 1.5f, LayerMask.GetMask("Ground", "Walls", "Obstacles")))
                {
                    // Adjust direction to be tangent to the surface
                    Vector3 surfaceNormal = slopeHit.normal;
                    direction = Vector3.ProjectOnPlane(direction, surfaceNormal).normalized;
                }

                using (Draw.WithDuration(0.5f))
                {
                }

                // Vertical velocity is kept so gravity and jumps are unaffected, e.g. moveSpeed 4
                // facing +z on flat ground gives (0, vy, 4).
                velocity = new Vector3(direction.x * Agent.moveSpeed, rb.linearVelocity.y, direction.z * Agent.moveSpeed);
            }

            rb.linearVelocity = velocity;
            // Airborne steps replay this value and grounded steps compare against it to count
            // changes.
            lastMovementValue = (int) value;
        }

        private bool IsTippedOver => agentRecoverOnAllSides && agentRecoverOnAllSides.IsTippedOver();
        private bool HasDashed => dashAbility && dashAbility.HasAirDashed;
        private bool IsInDash => dashAbility && dashAbility.IsInDash;

        public void OnReset()
        {
            numMovementChanges = 0;
            lastMovementValue = 0;
        }
    }
}
