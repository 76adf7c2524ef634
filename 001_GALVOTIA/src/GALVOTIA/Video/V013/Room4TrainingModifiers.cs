/*
 * In training sessions, raises the floor at each attempt start by a random amount in [0,
 * maxHeightToMoveUp] above its Y position from Awake.
 */
using UnityEngine;

namespace GALVOTIA.Video.V013
{
    public class Room4TrainingModifiers : MonoBehaviour
    {
        [SerializeField] GameObject floor;
        public float maxHeightToMoveUp = 0;
        private float initialY = 0;

        private void Awake()
        {
            initialY = floor.transform.position.y;
            
            if (SessionType.IsTraining)
            {
                PhasePublisher.Subscribe(Phases.AttemptStart, Randomize);
            }
        }

        void Randomize()
        {
            // The float overload is used, so any fractional height in the range can come out.
            float y = Random.Range(0, maxHeightToMoveUp);
            var pos = floor.transform.position;
            pos.y = initialY + y;
            floor.transform.position = pos;

        }
    }
}
