/*
 * Gives an agent three directional dashes (left, forward and right), each of which overwrites
 * Rigidbody velocity with a decaying speed. OnDiscreteActivate records the raw action for replay.
 * It then lets a dash start only when the agent is upright, not already dashing, off cooldown, has
 * not dashed in the air since landing, and the soccer handler is not moving forward. Execute
 * stamps the cooldown and starts _DoDash on MEC's FixedUpdate segment. There a DOTween value eases
 * the speed down, and its completion ends the dash. Replay calls Execute directly, skipping those
 * checks.
 */
using System.Collections;
using System.Collections.Generic;
using GALVOTIA.Agent.Abilities;
using DG.Tweening;
using MEC;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.InputSystem;
using GALVOTIA.Agent.Cube;
using GALVOTIA.Scene;
using GALVOTIA.Recording.Replay;
using GALVOTIA.Agent;

namespace GALVOTIA.Video.V009
{
    public class Dash : AgentAbility, IResettable
    {
        [SerializeField]
        private float dashForce;
        [SerializeField]
        private float sideDashForce;
        [SerializeField]
        private float cooldownLengthInSeconds = 3f;

        public Ease ease;
        public bool IsInDash { get; private set; }
        public bool HasAirDashed { get; private set; }

        public bool IsOnCoolDown => RemainingCoolDownTime01 > 0f;

        /// <summary>
        /// Fraction of the cooldown still left, from 1 just after a dash down to 0. With a 3 s
        /// cooldown, 1 s after a dash it is (3 − 1) / 3 ≈ 0.67.
        /// </summary>
        public float RemainingCoolDownTime01
        {
            get
            {
                var timeSinceLastDash = Time.time - lastDashTime;
                return Mathf.Max(0f, cooldownLengthInSeconds - timeSinceLastDash) / cooldownLengthInSeconds;
            }
        }

        [SerializeField]
        private GameObject agentDashTrail;

        public override AbilityInfo AbilityInfo { get; } = new AbilityInfo(ActionBufferType.Discrete, "Dash", 4);
        private DashReplayableEntity dashReplayableEntity;
        private float lastDashTime = 0f;
        private CoroutineHandle dashCoroutine;
        private AgentRecoverOnAllSides agentRecover;
        private DetectGroundedController groundedController;
        private float dashPercentage;


        public override float Heuristics()
        {
            if (Keyboard.current.iKey.isPressed)
            {
                return 1f;
            }
            else if (Keyboard.current.oKey.isPressed)
            {
                return 2f;
            }
            else if (Keyboard.current.pKey.isPressed)
            {
                return 3;
            }

            return 0f;
        }
        public override void Initialize()
        {
            base.Initialize();
            groundedController = Agent.GetComponentInChildren<DetectGroundedController>();
            agentRecover = Agent.GetComponentInChildren<AgentRecoverOnAllSides>();
            dashReplayableEntity = GetComponent<DashReplayableEntity>();
            if (!dashReplayableEntity)
            {
                dashReplayableEntity = gameObject.AddComponent<DashReplayableEntity>();
            }
            // Landing clears the air-dash lock, which allows one dash per airborne stretch.
            groundedController.OnBecameGrounded += () => HasAirDashed = false;

        }

        protected override void OnDiscreteActivate(int value)
        {
            // Recorded before any check, so replay frames hold the requested value even when no
            // dash happens here.
            dashReplayableEntity.OnDashActivate(value);
            if (agentRecover && agentRecover.IsTippedOver())
            {
                // 0 falls into Execute's default branch, which only turns the trail off when no
                // dash is running.
                Execute(0);
                return;
            }

            if (!IsInDash && value != 0 && !IsOnCoolDown && !HasAirDashed)
            {
                var soccerHandler = Agent.GetHandlerOfType<SoccerHandler>();
                if (soccerHandler != null)
                {
                    if (soccerHandler.moveForward)
                    {
                        return;
                    }
                }

                Execute(value);
            }
        }

        protected override void Execute(float value)
        {
            var dir = Vector3.zero;
            var force = 0f;

            if (agentDashTrail)
            {
                agentDashTrail?.SetActive(true);
            }

            switch (value)
            {
                case 1:
                    // Value 1 dashes to the agent's left with sideDashForce, 2 goes forward with
                    // dashForce, and 3 goes right with sideDashForce.
                    dir = -Agent.Rig.transform.right;
                    force = sideDashForce;
                    break;
                case 2:
                    dir = Agent.Rig.transform.forward;
                    force = dashForce;
                    break;
                case 3:
                    dir = Agent.Rig.transform.right;
                    force = sideDashForce;
                    break;
                default:
                    // Unknown values return before the cooldown is stamped, so 0 never starts a
                    // cooldown; the trail turned on above goes off again unless a dash runs.
                    if (agentDashTrail && !IsInDash) agentDashTrail.SetActive(false);
                    return;
            }

            lastDashTime = Time.time;
            // The handle is kept so OnReset can kill this coroutine.
            dashCoroutine = Timing.RunCoroutine(_DoDash(dir, force), Segment.FixedUpdate);
        }

        public void ExecuteFromReplay(int value)
        {
            Execute(value);
        }

        private IEnumerator<float> _DoDash(Vector3 direction, float force)
        {
            var rb = Agent.Rig.GetComponent<Rigidbody>();

            IsInDash = true;
            dashPercentage = 1;

            // Dashing while airborne blocks further dashes until OnBecameGrounded fires.
            if (!Agent.isGrounded)
            {
                HasAirDashed = true;
            }

            var endValue = 0.1f;
            // Tweens the speed factor from 1 to 0.1 over 0.4 s on physics steps. With force 20 the
            // velocity starts at 20 and ends at 2 before the dash releases control.
            var tween = DOTween.To(() => dashPercentage, x => dashPercentage = x, endValue, 0.4f);
            tween.SetEase(ease);
            tween.SetUpdate(UpdateType.Fixed);
            tween.OnComplete(() =>
            {
                IsInDash = false;

                if (agentDashTrail)
                {
                    agentDashTrail?.SetActive(false);
                }
            });

            while (IsInDash)
            {
                // The whole velocity is replaced each step, including its vertical part, so
                // momentum from before the dash does not carry through it.
                rb.linearVelocity = (direction * dashPercentage) * force;
                yield return 0f;
            }
        }

        public void OnReset()
        {
            HasAirDashed = false;
            // Backdating the last dash by one full cooldown makes RemainingCoolDownTime01 zero
            // right after a reset.
            lastDashTime = Time.time - cooldownLengthInSeconds;
            Timing.KillCoroutines(dashCoroutine);
            IsInDash = false;
        }
    }
}
