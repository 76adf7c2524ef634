/*
 * In training sessions, sets the bridge's local Z scale at the start of each attempt to a random
 * value in [minWidth, maxWidth].
 */
using UnityEngine;

namespace GALVOTIA.Video.V013
{
    public class Room2TrainingModifiers : MonoBehaviour
    {
        [SerializeField] private GameObject bridge;
        // These are for Z scale not X
        public float minWidth = 0;
        public float maxWidth = 0;

        void Awake()
        {
            if (SessionType.IsTraining)
            {
                PhasePublisher.Subscribe(Phases.AttemptStart, Randomize);
            }
        }

        void Randomize()
        {
            // With both bounds left at their defaults of 0, the Z scale becomes 0.
            float randomZ = Random.Range(minWidth, maxWidth);
            var bridgeScale = bridge.transform.localScale;
            bridgeScale.z = randomZ;
            bridge.transform.localScale = bridgeScale;
        }
    }
}
