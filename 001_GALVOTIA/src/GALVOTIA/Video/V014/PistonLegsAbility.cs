/*
 * Drives piston joints along their local Y axis, using two continuous values for each joint. The
 * first value sets the target position within the joint's linear limit. The second sets how much
 * force the drive may use.
 */
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Agent.Humanoid;
using System.Linq;
using GALVOTIA.Scripts.Utils;
using UnityEngine;

namespace GALVOTIA.Video.V014
{
    public class PistonLegsAbility : AgentAbilityMulti
    {
        AgentRigHumanoid Rig => Agent.Rig as AgentRigHumanoid;

        private bool IsInitialized => Rig != null && Rig.ControllableLimbs() != null;

        [SerializeField] private float jointSpring = 40000;
        [SerializeField] private float jointDampen = 5000;
        [SerializeField] private float maxStrength = 20000;
        [SerializeField] ConfigurableJoint[] pistonJoints;

        protected override MultiAbilityInfo CreateMultiAbilityInfo()
        {
            Rig?.ValidateLimbs();

            // Values are laid out as direction then strength for each joint in turn, e.g. [dir0,
            // str0, dir1, str1] for two joints.
            return new MultiAbilityInfo(null, pistonJoints.Length * 2, "Humanoid Joint Controller");
        }

        public override void ActivateContinuous(float[] continuousValues)
        {
            int actionIndex = 0;
            foreach (ConfigurableJoint pistonJoint in pistonJoints)
            {
                float yDirValue = continuousValues[actionIndex++]; //-1 to 1
                float yStrength = continuousValues[actionIndex++]; //-1 to 1


                pistonJoint.yDrive =
                    new JointDrive
                    {
                        maximumForce = (yStrength + 1) * 0.5f * maxStrength,
                        positionDamper = jointDampen,
                        positionSpring = jointSpring
                    };

                // The direction value is mapped into [0, linearLimit.limit] and placed on the Y
                // axis of the target position.
                pistonJoint.targetPosition = new Vector3(0, MLUtils.MapAction(yDirValue, positionMinToMove: 0,
                    pistonJoint.linearLimit.limit), 0);
            }
        }
    }
}
