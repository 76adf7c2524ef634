/*
 * Gives each thruster one continuous action value. The value is mapped to [0, 1], scaled by
 * maxForce and passed to that thruster's Activate. If there are no thrusters, nothing happens; if
 * the action count differs from the thruster count, an error is logged and no thruster fires.
 */
using System.Linq;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Scripts.Utils;
using UnityEngine;

namespace GALVOTIA.Video.V014
{
    public class ThrusterController : AgentAbilityMulti
    {
        [SerializeField]
        private ThrusterEntity[] thrusters;

        [SerializeField]
        private float maxForce = 100;

        protected override MultiAbilityInfo CreateMultiAbilityInfo()
        {
            // The action count is fixed by the serialized thruster array.
            return new MultiAbilityInfo(null, thrusters.Length, "Thruster Controller");
        }

        public override void ActivateContinuous(float[] continuousValues)
        {
            if (thrusters == null || thrusters.Length == 0) { return; }

            // A length mismatch is rejected as a whole, so no thruster fires with values meant for
            // another.
            if (continuousValues == null || continuousValues.Length != thrusters.Length)
            {
                Debug.LogError($"ThrusterController: Expected {thrusters.Length} actions, got {continuousValues?.Length ?? 0}");
                return;
            }

            for (int i = 0; i < continuousValues.Length; i++)
            {
                var thruster = thrusters[i];
                float value = continuousValues[i];

                // Map from [-1,1] to [0,1]
                value = MLUtils.MapAction(value, 0, 1);

                // A null entry is skipped but keeps its index, so the remaining thrusters still
                // line up with their values.
                if (thruster == null) continue;

                // For example, a mapped value of 1 with the default maxForce gives 100.
                float multipliedForce = value * maxForce;
                thruster.Activate(multipliedForce);
            }
        }

        private void Awake()
        {
            // Only logs; activation later returns early when the array is empty.
            if (thrusters == null || !thrusters.Any())
            {
                Debug.LogError("No thrusters found on " + gameObject.name);
            }
        }
    }
}
