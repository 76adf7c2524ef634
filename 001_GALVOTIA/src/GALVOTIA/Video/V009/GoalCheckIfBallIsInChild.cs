/*
 * When a soccer ball leaves this trigger on the side that is not in front of this transform, the
 * parent SoccerGoal is told it was scored.
 */
using GALVOTIA.Utils.Math;
using UnityEngine;

namespace GALVOTIA.Video.V009
{
    public class GoalCheckIfBallIsInChild : MonoBehaviour
    {
        private bool isOuterCube;
        private SoccerGoal goal;

        private void Start()
        {
            goal = GetComponentInParent<SoccerGoal>();
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.TryGetComponent<SoccerBall>(out SoccerBall ball))
            {
                // An exit through the front face does not count, so a ball that enters and backs
                // out again scores nothing.
                if (!MathUtils.IsTargetInFront(transform, ball.transform))
                    goal.Scored(ball);
                
            }
        }
    }
}
