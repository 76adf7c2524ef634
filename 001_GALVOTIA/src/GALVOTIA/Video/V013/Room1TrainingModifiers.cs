/*
 * In training sessions, moves two objects in opposite directions along world X at the start of
 * each attempt. Start records their starting positions, and Randomize always offsets from those,
 * so the offsets do not add up across attempts. An unassigned object is simply skipped.
 */
using UnityEngine;

namespace GALVOTIA.Video.V013
{
    public class Room1TrainingModifiers : MonoBehaviour
    {
        [SerializeField] GameObject leftObject;
        [SerializeField] GameObject rightObject;
        
        [Tooltip("How many units to move inwards")]
        [SerializeField] float maxInnerAmount = 0;
        [Tooltip("How many units to move outwards")]
        public float maxOuterAmount = 0;
        
        private Vector3 leftStartPos;
        private Vector3 rightStartPos;

        void Awake()
        {
            if (SessionType.IsTraining)
            {
                PhasePublisher.Subscribe(Phases.AttemptStart, Randomize);
            }
        }

        private void Start()
        {
            if(leftObject != null) leftStartPos = leftObject.transform.position;
            if(rightObject != null) rightStartPos = rightObject.transform.position;
        }

        // Random between max inner (inwards) and max outer (outwards) X positions
        void Randomize()
        {
            // For example, maxInnerAmount 2 and maxOuterAmount 3 give randomX in [-2, 3]. A
            // randomX of 1 moves the left object 1 unit toward -X and the right object 1 unit
            // toward +X.
            var randomX = Random.Range(-maxInnerAmount, maxOuterAmount);
            
            if (leftObject != null)
            {
                leftObject.transform.position = leftStartPos + new Vector3(- randomX, 0, 0);
            }

            if (rightObject != null)
            {
                rightObject.transform.position = rightStartPos + new Vector3(randomX, 0, 0);
            }
        }
    }
}
