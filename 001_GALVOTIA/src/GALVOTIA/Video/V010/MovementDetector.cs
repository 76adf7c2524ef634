/*
 * Picks the agent whose MovementLevelCalculator currently reports the highest or the lowest
 * DetectionLevel, and returns the GALVOTIAAgentController found on that calculator's object or
 * above it. The calculators are gathered once in Start, so only those active at that moment are
 * searched. LateUpdate refreshes the LiveWatch values every frame.
 */
using UnityEngine;
using GALVOTIA.Modules;


namespace GALVOTIA.Video.V010 {
    public class MovementDetector : Module {
        private MovementLevelCalculator[] movementBroadcasters;

        private void Start()
        {
            movementBroadcasters = FindObjectsByType<MovementLevelCalculator>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        }
        
        private void LateUpdate()
        {
            Ingvar.LiveWatch.Watch.UpdateAll();
        }

        public GALVOTIAAgentController GetLoudestAgent()
        {
            if (movementBroadcasters == null || movementBroadcasters.Length == 0)
            {
                Debug.LogWarning("No movement broadcasters found.");
                return null;
            }

            MovementLevelCalculator loudestCalculator = null;
            // Starting at zero with a strict comparison means a level of zero never counts: if
            // every calculator reads 0, the result is null. Ties go to the first calculator in the
            // unsorted search order.
            float highestDetectionLevel = 0f;

            foreach (var broadcaster in movementBroadcasters)
            {
                if (broadcaster.DetectionLevel > highestDetectionLevel)
                {
                    highestDetectionLevel = broadcaster.DetectionLevel;
                    loudestCalculator = broadcaster;
                }
            }

            return loudestCalculator?.GetComponentInParent<GALVOTIAAgentController>();
        }

        public GALVOTIAAgentController GetQuietestAgent()
        {
            if (movementBroadcasters == null || movementBroadcasters.Length == 0)
            {
                Debug.LogWarning("No movement broadcasters found.");
                return null;
            }

            MovementLevelCalculator quietestCalculator = null;
            // Starting at float.MaxValue lets the first finite level win at once; levels 0.4, 0.2,
            // 0.2 pick the first 0.2.
            float lowestDetectionLevel = float.MaxValue;

            foreach (var broadcaster in movementBroadcasters)
            {
                if (broadcaster.DetectionLevel < lowestDetectionLevel)
                {
                    lowestDetectionLevel = broadcaster.DetectionLevel;
                    quietestCalculator = broadcaster;
                }
            }

            // Null when the chosen calculator has no GALVOTIAAgentController on its object or its
            // parents.
            return quietestCalculator?.GetComponentInParent<GALVOTIAAgentController>();
        }

        protected override ModuleType GetModuleType() => ModuleType.Agent;
    }
}
