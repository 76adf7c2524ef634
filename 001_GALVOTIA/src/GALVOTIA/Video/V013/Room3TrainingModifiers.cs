/*
 * In training sessions, resizes and moves the wall at the start of each attempt. Its X scale is
 * set to a random absolute value, and its Y position is offset from the height captured in Awake.
 */
using UnityEngine;

namespace GALVOTIA.Video.V013
{
    public class Room3TrainingModifiers : MonoBehaviour
    {
        [SerializeField] GameObject wall;
        public float minWidth = 0.5f;
        public float maxWidth = 1.5f;
        public float minHeight = 0;
        public float maxHeight = 0;
        private float initialHeight = 0;
        private float initialWidth = 0;
        
        
        void Awake()
        {
            // Captured before subscribing, so every randomized height is measured from the scene's
            // starting position.
            initialHeight = wall.transform.position.y;
            initialWidth = wall.transform.localScale.x;
            
            if (SessionType.IsTraining)
            {
                PhasePublisher.Subscribe(Phases.AttemptStart, Randomize);
            }
        }

        void Randomize()
        {
            float randomWidth = Random.Range(minWidth, maxWidth);
            // For example, an initial Y of 2 with minHeight 0 and maxHeight 1 gives a new Y in [2,
            // 3].
            float randomHeight = initialHeight + Random.Range(minHeight, maxHeight);
            
            var wallScale = wall.transform.localScale;
            // Absolute, not relative: with the defaults the width is always in [0.5, 1.5].
            wallScale.x = randomWidth;
            wall.transform.localScale = wallScale;
            
            var wallPos = wall.transform.position;
            wallPos.y = randomHeight;
            wall.transform.position = wallPos;
        }
    }
}
