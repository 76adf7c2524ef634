/*
 * Turns eligible feet into powered wheels: each continuous action value sets the target angular
 * velocity of one foot's ConfigurableJoint. Eligible feet are rig limbs of type Foot that are
 * flagged DisableLimbFromJointControllerControl, and their count sets how many actions the ability
 * declares. Initialize makes sure each eligible foot has an initialized WheelFoot and stores those
 * components. ActivateContinuous reapplies the joint drive settings on every call, then hands out
 * the action values to the feet in name order. The declared action count and the number of feet
 * actually driven must match, or an error is logged.
 */
using System.Linq;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Agent.Humanoid;
using UnityEngine;

namespace GALVOTIA.Video.V013
{
    public class WheelFeetAbility : AgentAbilityMulti
    {
        /// <summary>
        /// Chooses which component of the joint's target angular velocity receives the action
        /// value.
        /// </summary>
        private enum Axis
        {
            X,Y,Z
        };

        [SerializeField] Axis axisToSpinOn = Axis.X;

        [Tooltip("You can get into this script and use LimbSide/zLimbSide if you want individual feet to have different strengths")]
        [SerializeField] private float allStrengthMultiplier = 10;

        /// <summary>
        /// Drive settings written into each foot joint on every activation, so changes made in the
        /// Inspector take effect at runtime.
        /// </summary>
        [SerializeField] private float positionSpring = 50000;
        [SerializeField] private float positionDamper = 200;
        [SerializeField] private float maximumForce = 50000;
        [SerializeField] private WheelFoot[] wheelFeet;

        private AgentRigHumanoid Rig => Agent.Rig as AgentRigHumanoid;

        protected override MultiAbilityInfo CreateMultiAbilityInfo()
        {
            Rig?.ValidateLimbs();
            // One action per eligible foot, counted again from the rig each time the info is
            // created.
            return new MultiAbilityInfo(null, GetContinuousActionsCount(), "WheelFeet Ability");
        }

        private int GetContinuousActionsCount()
        {
            // Limbs are validated before being filtered, so the count reflects the rig's current
            // limb list.
            Rig.ValidateLimbs();
            return GetEligibleLimbs().Length;
        }

        private HumanoidLimb[] GetEligibleLimbs()
        {
            // A foot must pass both tests; a foot still under joint-controller control is not
            // counted and gets no wheel.
            return Rig.Limbs.Where(l => l.DisableLimbFromJointControllerControl && l.LimbType == LimbType.Foot).ToArray();
        }

        public override void Initialize()
        {
            // The base setup runs first, then the foot components are added or reused.
            base.Initialize();
            InitializeFootScripts();
        }

        public override void ActivateContinuous(float[] continuousValues)
        {
            if (Rig == null || wheelFeet == null) { return; }

            if (!active) { return; }

            if (!Rig.Initialized)
            {
                Rig.LogInitializeError();
                return;
            }

            int valuesIndex = 0; // Tracks index used up by continuousValues
            
            // sort by name
            foreach (WheelFoot wheelFoot in wheelFeet.OrderBy(l => l.name))
            {
                // A skipped foot uses up no value, so the length check after the loop will log an
                // error.
                if (wheelFoot == null || wheelFoot.Limb == null) { continue; }

                // X uses the angular X drive; Y and Z share angularYZDrive, because a
                // ConfigurableJoint drives those two axes together.
                if(axisToSpinOn == Axis.X)
                {
                    wheelFoot.Joint.angularXDrive = new JointDrive
                    {
                        positionSpring = positionSpring,
                        positionDamper = positionDamper,
                        maximumForce = maximumForce
                    };
                }
                else
                {
                    wheelFoot.Joint.angularYZDrive = new JointDrive
                    {
                        positionSpring = positionSpring,
                        positionDamper = positionDamper,
                        maximumForce = maximumForce
                    };
                }

                // For example, a value of 0.5 times the multiplier of 10 gives 5 on the chosen
                // axis.
                float value = continuousValues[valuesIndex++] * allStrengthMultiplier;

                switch (axisToSpinOn)
                {
                    case Axis.X:
                        wheelFoot.Joint.targetAngularVelocity = new Vector3(value, 0, 0);
                        break;
                    case Axis.Y:
                        wheelFoot.Joint.targetAngularVelocity = new Vector3(0, value, 0);
                        break;
                    case Axis.Z:
                        wheelFoot.Joint.targetAngularVelocity = new Vector3(0, 0, value);
                        break;
                }
            }

            // Fewer values than feet throws at the read above instead of reaching this log.
            if (valuesIndex != continuousValues.Length)
            {
                Debug.LogError("Action array has " + continuousValues.Length + " values, " +
                               "but only used " + valuesIndex + ". Check rig configuration!");
            }
        }

        private void InitializeFootScripts()
        {
            HumanoidLimb[] feet = GetEligibleLimbs();
            foreach (HumanoidLimb foot in feet)
            {
                // An existing WheelFoot is reused, so repeated initialization does not stack
                // components.
                if (!foot.gameObject.TryGetComponent(out WheelFoot wheelFoot))
                {
                    wheelFoot = foot.gameObject.AddComponent<WheelFoot>();
                }

                wheelFoot.Initialize();
            }

            // Replaces any serialized array with the eligible feet, in the order GetEligibleLimbs
            // returns them.
            wheelFeet = feet.Select(f => f.GetComponent<WheelFoot>()).ToArray();
        }
    }
}
