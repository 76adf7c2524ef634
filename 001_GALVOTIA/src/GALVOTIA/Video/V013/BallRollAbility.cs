/*
 * Continuous ability that reads two action values and pushes a Rigidbody horizontally along world
 * X and Z. It stops early if the agent has no humanoid rig, the ability is inactive, or the rig
 * has not been initialized.
 */
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Agent.Humanoid;
using UnityEngine;

namespace GALVOTIA.Video.V013
{
    public class BallRollAbility : AgentAbilityMulti
    {
        [SerializeField] private float strengthMultiplier = 10;
        [SerializeField] private Rigidbody rb;

        private AgentRigHumanoid Rig => Agent.Rig as AgentRigHumanoid;

        protected override MultiAbilityInfo CreateMultiAbilityInfo()
        {
            // Declares 2 continuous actions, read in the order x then z.
            return new MultiAbilityInfo(null, 2, "Ball Roll Ability");
        }

        public override void ActivateContinuous(float[] continuousValues)
        {
            if (Rig == null) { return; }

            if (!active) { return; }

            if (!Rig.Initialized)
            {
                Rig.LogInitializeError();
                return;
            }
            
            // Uses the serialized Rigidbody if one is assigned, otherwise the first Rigidbody
            // among the rig's children.
            if (!rb) rb = Rig.GetComponentInChildren<Rigidbody>();
            
            int index = 0;
            float x = continuousValues[index++];
            float z = continuousValues[index++];
            
            // For example, x = 0.5 with a multiplier of 10 gives a force of 5 along world X and no
            // vertical force.
            rb.AddForce(x * strengthMultiplier, 0, z * strengthMultiplier);
            
            // Only extra values reach this log; an array shorter than 2 throws when it is read
            // above.
            if (index != continuousValues.Length)
            {
                Debug.LogError("Action array has " + continuousValues.Length + " values, " +
                               "but only used " + index + ". Check rig configuration!");
            }
            
        }
    }
}
