/*
 * Lets an agent kick a Kickable that its interaction trigger is touching, aiming within a
 * horizontal and a vertical arc and scaling the force by a strength. Every FixedUpdate copies the
 * x, y and strength outputs of the agent's KickValues abilities into the rawVal fields. A kick
 * action later turns those three values into an impulse. The action is recorded for replay first,
 * then gated by the onCooldown flag that _KickCooldown sets and clears. With debug on, the arcs
 * and the current force are drawn in game every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GALVOTIA.Agent.Abilities;
using MEC;
using UnityEngine;
using Drawing;
using UnityEngine.InputSystem;
using Physics = UnityEngine.Physics;
using GALVOTIA.Recording.Replay;
using GALVOTIA.Scene;
using GALVOTIA.Agent;
using Unity.Mathematics;

namespace GALVOTIA.Video.V009
{
    public class Kick : AgentAbility
    {
        public override AbilityInfo AbilityInfo { get; } = new AbilityInfo(ActionBufferType.Discrete, "Kick", 2);
        [SerializeField]
        private float strengthForceMultiplier = 100f;

        [SerializeField]
        private float cooldownLengthInSeconds = 0.5f;
        /// <summary>
        /// Fraction of the cooldown left after the last kick. lastKickTime starts at negative
        /// infinity, so this is 0 before any kick.
        /// </summary>
        public float RemainingCoolDownTime01 => Mathf.Max(0f, lastKickTime + cooldownLengthInSeconds - Time.time) / cooldownLengthInSeconds;
        private float lastKickTime = Mathf.NegativeInfinity;

        [SerializeField]
        private AgentInteractionTrigger trigger;
        List<KickValues> kickValues = new List<KickValues>();
        [SerializeField]
        private float kickArcRadiusX;
        [SerializeField]
        [Range(-90f, 0f)]
        private float kickArcRadiusMinY;
        [SerializeField]
        [Range(0f, 90)]
        private float kickArcRadiusMaxY;


        [SerializeField]
        private bool debug = false;
        [SerializeField]
        private Vector3 previousKickDirection;
        private Vector3 debugKickForce;
        private float maxKickStrength;
        public bool onCooldown = false;
        private KickReplayableEntity kickReplayableEntity;

        private const int NONE = 0;
        private const int KICK = 1;

        public float rawValX;
        public float rawValY;
        public float rawValStrength;
        public override float Heuristics()
        {
            // `&&` binds tighter than `||`, so F counts only for one agent name and slash only for
            // the other.
            if (Keyboard.current.fKey.isPressed && Agent.AgentName == "Albert" || Keyboard.current.slashKey.isPressed && Agent.AgentName == "Kai")
            {
                return 1f;
            }

            return 0;
        }

        private void FixedUpdate()
        {
            GetKickValues();
        }

        private void Update()
        {
            if (debug)
            {
                DrawDebug();
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            // Collects every KickValues ability on the agent. These supply the aim and strength
            // that GetKickForce reads through the rawVal fields.
            aac.TryGetAgentAbilitiesOfType(out kickValues);
            kickReplayableEntity = GetComponent<KickReplayableEntity>();
            if (!kickReplayableEntity)
            {
                kickReplayableEntity = gameObject.AddComponent<KickReplayableEntity>();
            }

            if (trigger == null)
            {
                trigger = Agent.Rig.GetComponentInChildren<AgentInteractionTrigger>();
            }


        }

        protected override void OnDiscreteActivate(int value)
        {
            kickReplayableEntity.OnKickActivate(value);
            // Values other than KICK are still recorded above but do nothing here.
            if (value == KICK)
            {
                if (!onCooldown)
                {
                    Execute(value); // 1, kick
                }
            }
        }

        public void GetKickValues()
        {
            // When several KickValues share a type, the later one in the list overwrites the
            // earlier.
            foreach (var val in kickValues)
            {
                if (val.type == KickValues.Type.x)
                {
                    rawValX = val.Value;
                }
                if (val.type == KickValues.Type.y)
                {
                    rawValY = val.Value;
                }
                if (val.type == KickValues.Type.strength)
                {
                    rawValStrength = val.Value;
                }
            }

        }
        protected override void Execute(float value)
        {
            if (value == KICK)
            {
                var kickedObj = trigger.GetFirstTouchedObjectOfType<Kickable>();
                if (!kickedObj)
                {
                    // Touching nothing returns before the cooldown starts, so a missed kick can be
                    // tried again on the next step.
                    return;
                }
                Timing.RunCoroutine(_KickCooldown(), Segment.FixedUpdate);
                var kickForce = GetKickForce();
                // Impulse mode applies the whole force at once, so the ball's speed change is
                // force divided by its mass.
                kickedObj.GetComponent<Rigidbody>().AddForce(kickForce, ForceMode.Impulse);
            }

        }

        public void ExecuteFromReplay(int value)
        {
            Execute(value);
        }

        public bool BallInKickBox()
        {
            var kickedObj = trigger.GetFirstTouchedObjectOfType<Kickable>();
            if (!kickedObj)
            {
                return false;
            }

            // True only when the first touched Kickable also carries a SoccerBall.
            if(kickedObj.GetComponent<SoccerBall>() != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns the kick values into a direction within the kick arcs and scales it by the kick strength and strength force multiplier.
        /// </summary>
        public Vector3 GetKickForce()
        {
            // Maps strength from −1..1 to 0..1. A raw 0 gives 0.5, which is 50 with the default
            // multiplier of 100.
            float strength = (rawValStrength + 1) / 2;

            Vector3 forwardVector = Agent.Rig.transform.forward;
            Vector3 rightVector = Agent.Rig.transform.right;

            var (newX, newY) = GetXAndYValues();
            // Pitches forward about the agent's right axis by the Y angle, then yaws the result
            // about the agent's up axis by the X angle. A positive pitch tips the direction
            // downward, as a positive Euler x rotation does.
            Vector3 verticalArc = Quaternion.AngleAxis(newY, rightVector) * forwardVector;
            verticalArc = Quaternion.AngleAxis(newX, Agent.Rig.transform.up) * verticalArc;

            // Scale the direction by the force.
            Vector3 resultingForce = verticalArc * (strength * strengthForceMultiplier);
            debugKickForce = resultingForce;
            return resultingForce;
        }


        public Vector3 GetKickForceDirection()
        {
            Vector3 forwardVector = Agent.Rig.transform.forward;
            Vector3 rightVector = Agent.Rig.transform.right;

            var (newX, newY) = GetXAndYValues();
            Vector3 verticalArc = Quaternion.AngleAxis(newY, rightVector) * forwardVector;
            verticalArc = Quaternion.AngleAxis(newX, Agent.Rig.transform.up) * verticalArc;

            // Same unit direction as GetKickForce, but without strength scaling and without
            // updating debugKickForce.
            return verticalArc;
        }

        private (float newX, float newY) GetXAndYValues()
        {
            //Remaps X from (1 to -1) to the arc radius
            float rawX = rawValX * kickArcRadiusX;


            //Remaps Y from (1 to -1) to the arc radius
            float angleMapped = (rawValY + 1) / 2;

            // A rawValY of −1 gives kickArcRadiusMaxY and +1 gives kickArcRadiusMinY. Mathf.Lerp
            // clamps, so values past ±1 stop at the ends. X is scaled without clamping, so 0.5
            // with a 40° radius gives 20°.
            float rawY = Mathf.Lerp(kickArcRadiusMaxY, kickArcRadiusMinY, angleMapped);


            return (rawX, rawY);
        }

        private IEnumerator<float> _KickCooldown()
        {
            onCooldown = true;
            lastKickTime = Time.time;
            // onCooldown is what gates kicks. lastKickTime only drives RemainingCoolDownTime01.
            yield return Timing.WaitForSeconds(cooldownLengthInSeconds);
            onCooldown = false;
        }

        private void DrawDebug()
        {
            float3 origin = Agent.Rig.transform.position;
            var forward = Agent.Rig.transform.forward;

            //Horizontal

            float3 a = origin + (float3)(Quaternion.AngleAxis(-kickArcRadiusX, Vector3.up) * forward);
            float3 c = origin + (float3)(Quaternion.AngleAxis(kickArcRadiusX, Vector3.up) * forward);

            Draw.ingame.Arc(origin, a, c);

            //Vertical

            float3 max = origin + (float3)(Quaternion.AngleAxis(kickArcRadiusMaxY, Agent.Rig.transform.right) * forward);
            float3 min = origin + (float3)(Quaternion.AngleAxis(kickArcRadiusMinY, Agent.Rig.transform.right) * forward);

            Draw.ingame.Arc(origin, max, min);

            // The drawn line is shortened to the force's fraction of the multiplier, so a force of
            // 50 with a multiplier of 100 draws a 0.5-unit line.
            float val = Mathf.InverseLerp(0f, strengthForceMultiplier, debugKickForce.magnitude);
            Vector3 clampedKickForce = Vector3.ClampMagnitude(debugKickForce, val);

            Draw.ingame.Line(origin, origin + (float3)clampedKickForce, Color.blue);
            Draw.ingame.Label2D(origin + (float3)clampedKickForce, "Kick Direction", Color.blue);

            // Refreshes debugKickForce from the current inputs for the next drawn frame.
            GetKickForce();
        }

    }
}
