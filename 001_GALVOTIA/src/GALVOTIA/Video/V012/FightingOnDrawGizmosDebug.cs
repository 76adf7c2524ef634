/*
 * Draws editor gizmos for one selected agent instead of writing text. Each frame, UpdateDebugText
 * stores the show toggle and wraps the flat index over the Albert and Kai lists. It then caches
 * that agent's FightingHandler in agentHandler. Unity later calls OnDrawGizmos, which reads the
 * same two fields and, when both allow it, runs the action, observation and distance-to-target
 * groups, each drawing only the parts its toggles enable.
 */
using UnityEngine;

namespace GALVOTIA.Video.V012
{
    public class FightingOnDrawGizmosDebug : MonoBehaviour
    {
        /// <summary>
        /// This holds the last showDebug value, and OnDrawGizmos draws nothing while it is false.
        /// </summary>
        private bool show = false;
        /// <summary>
        /// The handler starts null and stays null until an agent is found. It is replaced on each
        /// valid lookup. It keeps the previous agent's handler when a lookup stops at a bounds
        /// check.
        /// </summary>
        private FightingHandler agentHandler;

        #region Action Gizmos
        [Header("Action Gizmos")]
        [SerializeField]
        private bool MuscleForces;
        [SerializeField]
        private bool MuscleStrengthRatios;
        [SerializeField]
        private bool JointDampeningValues;
        [SerializeField]
        private bool JointDampeningRatios;
        [SerializeField]
        private bool FootFrictions;
        #endregion

        #region Observation Gizmos
        [Header("Observations Gizmos")]
        [SerializeField]
        private bool FootCornerRaycasts;
        #endregion

        #region DistanceToTarget Gizmos
        [Header("Distance To Target Gizmos")]
        [SerializeField]
        private bool CubeDistanceToTarget;
        [SerializeField]
        private bool LeftFootDistanceToTheTarget;
        [SerializeField]
        private bool RightFootDistanceToTheTarget;
        #endregion

        #region UpdateDebugText
        private void UpdateAlbertDebugText(int index = 0)
        {
            var alberts = FightingAIDevDebug.Instance.specificRoomController.alberts;

            if (alberts.Count < index+1)
                return;

            // The handler is looked up again on every update, so switching agents takes effect on
            // the next gizmo pass.
            agentHandler = alberts[index].GetComponentInChildren<FightingHandler>();
        }
        private void UpdateKaiDebugText(int index = 0)
        {
            var kais = FightingAIDevDebug.Instance.specificRoomController.kais;

            if (kais.Count < index+1)
                return;


            agentHandler = kais[index].GetComponentInChildren<FightingHandler>();
        }
        public void UpdateDebugText(int agentIndex = 0, bool showDebug = true)
        {
            // The flag is stored before the early return, so turning the toggle off stops drawing
            // even though the handler stays cached.
            show = showDebug;
            if (!show)
                return;

            // With 3 Alberts and 2 Kais, agentIndex 8 gives 8 % 5 = 3, which selects Kai 0. The
            // caller returns before this when both lists are empty, so the modulo never divides by
            // zero.
            var finalIndex = agentIndex % (FightingAIDevDebug.NumAlberts() + FightingAIDevDebug.NumKais());

            if (finalIndex < FightingAIDevDebug.NumAlberts())
            {
                UpdateAlbertDebugText(finalIndex);
                return;
            }

            if (finalIndex < FightingAIDevDebug.NumAlberts() + FightingAIDevDebug.NumKais())
                UpdateKaiDebugText(finalIndex - FightingAIDevDebug.NumAlberts());
        }
        #endregion

        #region Calling OnDrawGismos functions
        /// <summary>
        /// These group methods use agentHandler without a null check, and OnDrawGizmos checks it
        /// before calling them. The joint dampening gizmos get blue and red as their two colours,
        /// while foot friction gets the default value for both colour arguments.
        /// </summary>
        public void OnDrawGizmosActions()
        {
            if (MuscleForces)
                agentHandler.OnDrawGizmosMuscleForces();
            if (MuscleStrengthRatios)
                agentHandler.OnDrawGizmosMuscleStrengthRatios();

            if (JointDampeningValues)
                agentHandler.OnDrawGizmosJointDampeningValues(Color.blue, Color.red);
            if (JointDampeningRatios)
                agentHandler.OnDrawGizmosJointDampeningRatios(Color.blue, Color.red);

            if (FootFrictions)
                agentHandler.OnDrawGizmosFootFriction(default, default);
        }
        /// <summary>
        /// This draws the foot-corner raycasts used as observations.
        /// </summary>
        public void OnDrawGizmosObservations()
        {
            if (FootCornerRaycasts)
                agentHandler.OnDrawGizmosFootCorners();
        }
        /// <summary>
        /// The cube toggle measures from the hips, and the two foot toggles measure from the left
        /// and right foot, each through the same distance-to-target drawer.
        /// </summary>
        public void OnDrawGizmosPerformance()
        {
            if (CubeDistanceToTarget)
                agentHandler.OnDrawGizmosLimbDistanceToTarget(agentHandler.Hips);
            if (LeftFootDistanceToTheTarget)
                agentHandler.OnDrawGizmosLimbDistanceToTarget(agentHandler.Left_Foot);
            if (RightFootDistanceToTheTarget)
                agentHandler.OnDrawGizmosLimbDistanceToTarget(agentHandler.Right_Foot);
        }
        #endregion

        /// <summary>
        /// Unity calls this for scene-view gizmo drawing. Both the show flag and a cached handler
        /// are needed, and the groups then draw in the order actions, observations, performance.
        /// </summary>
        public void OnDrawGizmos()
        {
            if (!show)
                return;

            //We dont want gizmos to be drawn at the time when the group of agent is spawned
            //If there is no agent Handler, return(exit) out of the OnDrawGizmos function
            if (agentHandler == null)
                return;

            OnDrawGizmosActions();
            OnDrawGizmosObservations();
            OnDrawGizmosPerformance();
        }
    }
}
