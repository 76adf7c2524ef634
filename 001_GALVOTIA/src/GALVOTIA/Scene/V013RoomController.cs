/*
 * Room controller in which an attempt ends only when no agents are left alive, and the room never
 * reports itself over. In recording sessions each cooldown resets the attempt. When the attempt
 * count equals AttemptNumberAgentsExplodeOn, every agent is killed and humanoid limbs are blown
 * off.
 */
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Agent;
using MEC;
using GALVOTIA.Agent.Abilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using static MEC.Timing;
using Object = UnityEngine.Object;
namespace GALVOTIA.Scene
{
    public class V013RoomController : RoomController
    {
        /// <summary>
        /// With the default of 10000, the explosion happens only if that many attempts are reached.
        /// </summary>
        [SerializeField] private int AttemptNumberAgentsExplodeOn = 10000;

        protected override void OnPhaseCooldownStart()
        {
            base.OnPhaseCooldownStart();
            if (SessionType.IsRecording)
            {
                Helper.ResetAttempt(false);
                
                // The check is for equality, so it fires on that one attempt count and not on
                // later ones.
                if(AttemptCount == AttemptNumberAgentsExplodeOn)
                    ExplodeAgents();
            }
        }

        protected override void OnTimerFinished()
        {
            base.OnTimerFinished();
            
        }
        
        public override bool CheckIfAttemptOver()
        {
            if (Helper.GetAliveAgents().Length == 0)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Always returns false, so this controller never ends the room by itself.
        /// </summary>
        protected override bool CheckIfRoomOver()
        {
            return false;
        }

        private void ExplodeAgents()
        {
            // As a bomb does: each agent is killed and a humanoid's limbs are blown off.
            foreach (var agent in Agents)
            {
                // The cast gives null for rigs that are not humanoid, so those agents are only
                // killed.
                agent.KillAgent();
                (agent.Rig as AgentRigHumanoid)?.ExplodeAllLimbs();
            }
        }
    }
}
