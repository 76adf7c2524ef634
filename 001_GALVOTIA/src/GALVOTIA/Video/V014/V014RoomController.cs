/*
 * Room whose attempts end once no agent is alive, and which never reports itself over through its
 * own check. In recording sessions, each cooldown resets the attempt. When the attempt count
 * equals the configured number, every agent is also killed and humanoid limbs are exploded.
 */
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Scene;
using GALVOTIA.Scene.Entities;
using UnityEngine;

namespace GALVOTIA.Video.V014
{
    public class V014RoomController : RoomController
    {
        [SerializeField] private int AttemptNumberAgentsExplodeOn = 10000;

        protected override void OnPhaseCooldownStart()
        {
            base.OnPhaseCooldownStart();
            if (SessionType.IsRecording)
            {
                Helper.ResetAttempt(false);
                // Exact equality, so the explosion happens on that one attempt only.
                if (AttemptCount == AttemptNumberAgentsExplodeOn)
                {
                    ExplodeAgents();
                }
            }
        }

        protected override void OnTimerFinished()
        {
            base.OnTimerFinished();
        }

        public override bool CheckIfAttemptOver()
        {
            // An empty room, or one where every agent has died, ends the attempt at once.
            if (Helper.GetAliveAgents().Length == 0) return true;
            return false;
        }

        protected override bool CheckIfRoomOver()
        {
            return false;
        }

        private void ExplodeAgents()
        {
            // As a bomb does: each agent is killed and a humanoid's limbs are blown off.
            foreach (var agent in Agents)
            {
                agent.KillAgent();
                (agent.Rig as AgentRigHumanoid)?.ExplodeAllLimbs();
            }
        }
    }
}
