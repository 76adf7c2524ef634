/*
 * Turns one continuous action vector into joint targets and strengths for a humanoid rig's
 * controllable limbs, and ragdolls the limbs while the agent is disabled. The action count it
 * declares and the layout it reads share one rule per limb: one value for each degree of freedom,
 * then, when that count is not zero, a strength value plus a dampening value if the limb uses
 * dampening. Limbs are read in name order, each taking its block of values in turn, and a vector
 * that is too short or too long is logged.
 */
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Physic;
using System;
using System.Linq;
using UnityEngine;

namespace GALVOTIA.Agent.Humanoid
{
    public class HumanoidJointController : AgentAbilityMulti
    {
        [SerializeField] private bool debug_showNumOfContinuousActions;

        /// <summary>
        /// When false, a dismembered limb gets zero strength instead of following its actions.
        /// </summary>
        [SerializeField] bool wiggleOnDismember;

        [SerializeField] private float jointSpring;
        [SerializeField] private float jointDampen;
        [SerializeField] private float maxJointForce;

        private AgentRigHumanoid Rig => Agent.Rig as AgentRigHumanoid;

        private bool IsInitialized => Rig != null && Rig.ControllableLimbs() != null;

        protected override MultiAbilityInfo CreateMultiAbilityInfo()
        {
            Rig?.ValidateLimbs();
            // The declared action size is fixed from the limbs as they stand at this call.
            return new MultiAbilityInfo(null, GetContinuousActionCountBasedOnLimbs(), "Humanoid Joint Controller");
        }

        private void Debug_NewAbilityInfo()
        {
            // Rebuilds the cached ability info so the action size matches the current limbs.
            _multiAbilityInfo = new MultiAbilityInfo(null, GetContinuousActionCountBasedOnLimbs(), "Humanoid Joint Controller");
        }

        private int GetContinuousActionCountBasedOnLimbs()
        {
            if (Rig == null) return 0;

            Rig.ValidateLimbs();

            int sum = 0;
            try
            {
                // Null limbs and limbs without joint info add nothing. Example: a limb with 2
                // degrees of freedom and dampening declares 2 + 1 + 1 = 4 values, while a limb
                // with none declares 0.
                sum = Rig.ControllableLimbs().Where(limb => limb != null).Where(limb => limb.JointInfo != null)
                    .Sum(limb =>
                    {
                        int valueCount = limb.JointInfo.DegreesOfFreedomCount();
                        if (valueCount != 0)
                        {
                            valueCount++;
                            if (limb.useDampening)
                                valueCount++;
                        }
                        return valueCount;
                    });
            }
            catch (NullReferenceException e)
            {
                // The sum is only assigned once Sum finishes, so when any limb throws, the ability
                // declares zero actions.
                Debug.LogError($"Limb initialization failed: {e.Message} \n\n {e.StackTrace}");
            }
            return sum;
        }

        private void Update()
        {
            // Ragdoll state follows Agent.Disabled every frame: disabling ragdolls each limb not
            // yet ragdolled, and enabling restores each ragdolled one.
            if (Agent.Disabled)
            {
                if (Rig == null || Rig.ControllableLimbs() == null) return;

                foreach (var limb in Rig.ControllableLimbs())
                {
                    if (limb != null && !limb.limbRagdolled)
                    {
                        limb.RagdollLimb();
                    }
                }
                return;
            }

            if (Rig == null || Rig.ControllableLimbs() == null) return;

            foreach (var limb in Rig.ControllableLimbs())
            {
                if (limb != null && limb.limbRagdolled)
                {
                    limb.UnragdollLimb();
                }
            }
        }

        private void ConfigureLimbWithNoDoF(HumanoidLimb limb)
        {
            // A limb with no motion axis in use, or with no connected body, gets a slerp drive
            // with zero maximum force.
            if ((!limb.JointInfo.UsesXAngularMotion && !limb.JointInfo.UsesYAngularMotion && !limb.JointInfo.UsesZAngularMotion && !limb.JointInfo.UsesXLinearMotion && !limb.JointInfo.UsesYLinearMotion && !limb.JointInfo.UsesZLinearMotion) || limb.Joint.connectedBody == null)
            {
                limb.Joint.slerpDrive = new JointDrive() { maximumForce = 0 };
            }

            if (limb.Joint.connectedBody == null)
            {
                // A limb with no connected body is left free on every linear and angular axis.
                limb.Joint.SetAllLinearMotion(ConfigurableJointMotion.Free);
                limb.Joint.SetAllAngularMotion(ConfigurableJointMotion.Free);
            }

            limb.SetJointStrength(0f, 0f, 0f, 0f);
        }

        public override void ActivateContinuous(float[] continuousValues)
        {
            if (Rig == null || Rig.ControllableLimbs() == null) return;
            if (!Rig.Initialized)
            {
                Rig.LogInitializeError();
                return;
            }

            int continuousActionIndex = 0;

            // Name order decides which block of the vector each limb reads, so renaming a limb can
            // move its block to another position.
            foreach (var limb in Rig.ControllableLimbs().OrderBy(l => l.name))
            {
                // Missing limbs are skipped and consume no actions, as the action count leaves them out.
                if (limb == null) continue;

                // NaN marks an axis the limb does not use; the fatigue step skips NaN, and
                // SetJointTargetRotation receives NaN for unused axes.
                float rtSwingInput = Mathf.NaN, rtTwistInput = Mathf.NaN, rtAnyDirInput = Mathf.NaN, strengthInput = Mathf.NaN, dampeningInput = Mathf.NaN;

                int limbActionCount = limb.JointInfo.DegreesOfFreedomCount();
                // The extra slots are the strength value and, when the limb uses it, the dampening
                // value, so the bounds check includes both.
                if (limbActionCount != 0)
                    limbActionCount += limb.useDampening ? 2 : 1;

                // With a short vector the method stops here, so this limb and every later one are
                // not updated on this step.
                if (continuousActionIndex + limbActionCount> continuousValues.Length)
                {
                    Debug.LogError($"Action array mismatch! Limb {limb.name} requires {limbActionCount} actions, " +
                                   $"but only {continuousValues.Length - continuousActionIndex} remaining", limb.gameObject);
                    return;
                }

                if (limbActionCount != 0)
                {
                    // Values are taken in X, Y, Z angular order, then strength, then dampening,
                    // matching the declared count.
                    if (limb.JointInfo.UsesXAngularMotion)
                        rtSwingInput = continuousValues[continuousActionIndex++];
                    if (limb.JointInfo.UsesYAngularMotion)
                        rtTwistInput = continuousValues[continuousActionIndex++];
                    if (limb.JointInfo.UsesZAngularMotion)
                        rtAnyDirInput = continuousValues[continuousActionIndex++];

                    if (limbActionCount != 0)
                        strengthInput = continuousValues[continuousActionIndex++];
                }

                if (limbActionCount != 0 && limb.useDampening)
                    dampeningInput = continuousValues[continuousActionIndex++];

                // A ragdolled limb still consumes its actions, so the limbs that follow keep their own.
                if (limb.limbRagdolled) continue;

                // Each used axis value is passed to the fatigue; the strength value is not.
                if(limb.HasLimbFatigue(out LimbFatigue fatigue))
                {
                    if (!float.IsNaN(rtSwingInput))
                        fatigue.UpdateFatigueFromStrength(rtSwingInput);
                    if (!float.IsNaN(rtTwistInput))
                        fatigue.UpdateFatigueFromStrength(rtTwistInput);
                    if (!float.IsNaN(rtAnyDirInput))
                        fatigue.UpdateFatigueFromStrength(rtAnyDirInput);
                }

                limb.SetJointTargetRotation(rtSwingInput, rtTwistInput, rtAnyDirInput);

                // A dismembered limb still has its target set above, then gets all-zero strength.
                if (!wiggleOnDismember && limb.IsDismembered)
                {
                    limb.SetJointStrength(0, 0, 0, 0);
                }

                else if (limbActionCount == 0)
                {
                    ConfigureLimbWithNoDoF(limb);
                }

                else
                {
                    if (limb.useDampening)
                    {
                        // Maps the action range -1 to 1 onto 0 to 1; for example 0.2 gives 0.6,
                        // placing the dampening 60% of the way from the low value to the high one.
                        limb.SetJointDampenRatio = (dampeningInput + 1f) / 2f;
                        limb.SetJointDampen = Mathf.Lerp(limb.SetLowJointDampen, limb.SetHighJointDampen, limb.SetJointDampenRatio);
                    }
                    // The strength action is passed as it came; force limit, spring and dampening
                    // come from the limb's own settings.
                    limb.SetJointStrength(strengthInput, limb.SetMaxJointForce, limb.SetJointSpring, limb.SetJointDampen);
                }
            }

            // Leftover values mean the vector is longer than the limbs consume, for example when
            // limbs changed after the action size was declared.
            if (continuousActionIndex != continuousValues.Length)
            {
                Debug.LogError($"Action array has {continuousValues.Length} values, " +
                               $"but only used {continuousActionIndex}. Check rig configuration!");
            }
        }

        public override void HeuristicMultiContinuous(float[] continuousOut)
        {
        }

    }
}
