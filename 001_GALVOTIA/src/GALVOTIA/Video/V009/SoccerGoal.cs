/*
 * Represents a goal inside a SoccerRoom. A child trigger reports a ball crossing to Scored, which
 * passes this goal and the ball's last toucher to the room. The two UpdateGoalSettings methods lay
 * the goal out for two room sizes. Each one first picks scale and lateral z from the size and
 * side, then picks x, height and facing from the placement mode. In recording sessions a
 * TransformReplayableEntity component is also added.
 */
using GALVOTIA.Agent;
using GALVOTIA.Recording.Replay.Types;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;

namespace GALVOTIA.Video.V009
{
    public class SoccerGoal : MonoBehaviour
    {
        [field: SerializeField]
        public GALVOTIAAgentInfo Team { get; private set; }
        [field: SerializeField]
        public GALVOTIAAgentInfo DefendingTeam { get; private set; }

        public enum GOAL_PLACEMENT_MODE
        {
            AGAINST_WALL,
            RANDOM_AGAINST_WALL
        }

        /// <summary>
        /// SUPER_SMALL has a case only in UpdateGoalSettingsRoom2.
        /// </summary>
        public enum GOAL_SIZE
        {
            LARGE,
            MEDIUM,
            SMALL,
            SUPER_SMALL
        };

        public enum GOAL_SIDE
        {
            LEFT,
            RIGHT
        };

        [SerializeField]
        private Rigidbody rigidbody;

        private SoccerRoom room;
        
        void Start()
        {
            // The cast yields null if the parent RoomController is not a SoccerRoom, so Scored
            // requires a SoccerRoom parent.
            room = GetComponentInParent<RoomController>() as SoccerRoom;

            if (SessionType.IsRecording)
            {
                gameObject.AddComponent<TransformReplayableEntity>();
            }
        }

        [SerializeField]
        public Transform ScoredDetectionCube;

        public void Scored(SoccerBall ball)
        {
            // The last toucher may be null if no agent has touched the ball since its reset.
            room.AgentScored(this, ball.LastAgentToInteract);
        }

        /// <summary>
        /// Size sets scale and z, then placement sets x, y and yaw while keeping that z, except in
        /// RANDOM_AGAINST_WALL mode, which replaces z. SUPER_SMALL has no case here, so it keeps
        /// the old scale and z. Example: LARGE, AGAINST_WALL, RIGHT gives scale (4,1,1), then
        /// position (4.1,-1,4) and yaw -90.
        /// </summary>
        public void UpdateGoalSettingsRoom1(GOAL_SIZE goalSize, GOAL_PLACEMENT_MODE goalPlacementMode, GOAL_SIDE goalSide, bool moveable)
        {
            // Keep only the Y rotation
            transform.rotation = Quaternion.Euler(0, transform.eulerAngles.y, 0);
            switch (goalSize)
            {
                case GOAL_SIZE.LARGE:
                    transform.localScale = new Vector3(4, 1, 1);
                    // GOAL_SIDE has only LEFT and RIGHT, so exactly one of each pair of branches
                    // runs.
                    if (goalSide == GOAL_SIDE.LEFT)
                        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -3f);
                    if (goalSide == GOAL_SIDE.RIGHT)
                        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 4f);
                    break;
                case GOAL_SIZE.MEDIUM:
                    transform.localScale = new Vector3(1, 1, 1);
                    if (goalSide == GOAL_SIDE.LEFT)
                        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -0.444f);
                    if (goalSide == GOAL_SIDE.RIGHT)
                        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 1.433f);
                    break;
                case GOAL_SIZE.SMALL:
                    transform.localScale = new Vector3(.5f, 1, 1);
                    if (goalSide == GOAL_SIDE.LEFT)
                        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -0f);
                    if (goalSide == GOAL_SIDE.RIGHT)
                        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 1.5f);
                    break;
            }
            switch (goalPlacementMode)
            {
                case GOAL_PLACEMENT_MODE.AGAINST_WALL:
                    if (goalSide == GOAL_SIDE.LEFT)
                    {
                        transform.localPosition = new Vector3(-4.1f, -1, (transform.localPosition.z));
                        transform.localEulerAngles = new Vector3(0, 90, 0);
                    }
                    if (goalSide == GOAL_SIDE.RIGHT)
                    {
                        transform.localPosition = new Vector3(4.1f, -1, (transform.localPosition.z));
                        transform.localEulerAngles = new Vector3(0, -90, 0);
                    }
                    break;
                // Unity's float Random.Range includes both ends, so left z falls in [-3,2] and
                // right z in [-1,4], discarding the size-based z.
                case GOAL_PLACEMENT_MODE.RANDOM_AGAINST_WALL:
                    if (goalSide == GOAL_SIDE.LEFT)
                    {
                        transform.localPosition = new Vector3(-4.1f, -1, (Random.Range(-3f, 2f)));
                        transform.localEulerAngles = new Vector3(0, 90, 0);
                    }
                    if (goalSide == GOAL_SIDE.RIGHT)
                    {
                        transform.localPosition = new Vector3(4.1f, -1, (Random.Range(-1f, 4f)));
                        transform.localEulerAngles = new Vector3(0, -90, 0);
                    }
                    break;
            }
        }

        /// <summary>
        /// This uses the same two-step scheme at a larger scale, with z offsets mirrored around
        /// zero. Its placement switch handles only AGAINST_WALL, so RANDOM_AGAINST_WALL changes
        /// only scale and z and keeps the earlier x, y and yaw.
        /// </summary>
        public void UpdateGoalSettingsRoom2(GOAL_SIZE goalSize, GOAL_PLACEMENT_MODE goalPlacementMode, GOAL_SIDE goalSide, bool moveable)
        {
            // This drops any pitch and roll, keeping only yaw, before scale and position are
            // applied.
            transform.rotation = Quaternion.Euler(0, transform.eulerAngles.y, 0);
            switch (goalSize)
            {
                case GOAL_SIZE.LARGE:
                    transform.localScale = new Vector3(7, 1.75f, 1.75f);
                    if (goalSide == GOAL_SIDE.LEFT)
                        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -6.5f);
                    if (goalSide == GOAL_SIDE.RIGHT)
                        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 6.5f);
                    break;
                case GOAL_SIZE.MEDIUM:
                    transform.localScale = new Vector3(4, 1.75f, 1.75f);
                    if (goalSide == GOAL_SIDE.LEFT)
                        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -3.75f);
                    if (goalSide == GOAL_SIDE.RIGHT)
                        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 3.75f);
                    break;
                case GOAL_SIZE.SMALL:
                    transform.localScale = new Vector3(3f, 1.75f, 1.75f);
                    if (goalSide == GOAL_SIDE.LEFT)
                        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -2.8f);
                    if (goalSide == GOAL_SIDE.RIGHT)
                        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 2.8f);
                    break;
                case GOAL_SIZE.SUPER_SMALL:
                    transform.localScale = new Vector3(1.75f, 1.75f, 1.75f);
                    if (goalSide == GOAL_SIDE.LEFT)
                        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -1.65f);
                    if (goalSide == GOAL_SIDE.RIGHT)
                        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 1.65f);
                    break;
            }
            switch (goalPlacementMode)
            {
                case GOAL_PLACEMENT_MODE.AGAINST_WALL:
                    if (goalSide == GOAL_SIDE.LEFT)
                    {
                        // SUPER_SMALL sits half a unit further out. Example: SUPER_SMALL,
                        // AGAINST_WALL, LEFT gives uniform scale 1.75, then position
                        // (-8,-2.5,-1.65) and yaw 90.
                        if(goalSize != GOAL_SIZE.SUPER_SMALL)
                            transform.localPosition = new Vector3(-7.5f, -2.5f, (transform.localPosition.z));
                        else
                            transform.localPosition = new Vector3(-8f, -2.5f, (transform.localPosition.z));
                        transform.localEulerAngles = new Vector3(0, 90, 0);
                    }
                    if (goalSide == GOAL_SIDE.RIGHT)
                    {
                        if(goalSize != GOAL_SIZE.SUPER_SMALL)
                            transform.localPosition = new Vector3(7.5f, -2.5f, (transform.localPosition.z));
                        else
                            transform.localPosition = new Vector3(8f, -2.5f, (transform.localPosition.z));
                        transform.localEulerAngles = new Vector3(0, -90, 0);
                    }
                    break;
            }
        }
    }
}
