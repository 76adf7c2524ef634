/*
 * Room controller for a finish-line game with a doll detector. At each attempt start it picks a
 * training stage from AttemptCount and sets the doll's detection threshold and the episode timer
 * for it. At room start it attaches a movement detector prefab to every agent, and an attempt ends
 * when no agent is alive. When recording, an agent that reaches the finish line moves from agents
 * to finishedAgents and raises agentFinished for a while. Otherwise the agent's SquidGameHandler
 * is flagged and the agent is killed.
 */
using System.Collections.Generic;
using GALVOTIA;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Scene.Helpers;
using MEC;
using Sirenix.OdinInspector;
using UnityEngine;

namespace GALVOTIA.Scene
{
    public class v015RoomController : RoomController
    {
        /// <summary>
        /// One copy is parented under each agent's transform at room start.
        /// </summary>
        [SerializeField]
        [Tooltip("The prefab for the movement threshold and detection")]
        private GameObject MovementThresholdDetectorPrefab;
        /// <summary>
        /// Agents taken out of agents after finishing while recording.
        /// </summary>
        public List<GALVOTIAAgentController> finishedAgents;
        /// <summary>
        /// True during the finish-line hold window and cleared when the attempt ends.
        /// </summary>
        internal bool agentFinished;
        public float timeToHoldOnFinishLine;

        [SerializeField] public Video.V015.DollController DollController;
        [SerializeField] public Transform FinishLine;
        /// <summary>
        /// Overwritten at every attempt start, so an inspector value lasts only until the first
        /// attempt.
        /// </summary>
        [SerializeField] public float TrainingStage;
        public void DebugEndRoomNow()
        {
            Helper.EndRoom(RoomControllerHelper.EndType.Immediately);
        }
        protected override void Awake()
        {
            base.Awake();
            finishedAgents = new List<GALVOTIAAgentController>();
        }
        /// <summary>
        /// The stage overrides the episode time, so stages 11 and 12 get 20 and 100 seconds
        /// whatever value the caller passes; the timer, armed by the room before the attempt
        /// starts, is re-armed with it.
        /// </summary>
        private void SetCurriculumLearning(float detectionThreshold, float episodeTime=100)
        {
            MaxTimerTime = episodeTime;
            if(TrainingStage == 11)
            {
                MaxTimerTime = 20;
            } else if(TrainingStage == 12)
            {
                MaxTimerTime = 100;
            }
            timerTimeRemaining = MaxTimerTime;
            // The doll's initial wait range is set to 2 to 4 at every stage.
            DollController.minInitialWaitTime = 2;
            DollController.maxInitialWaitTime = 4f;
            DollController.detectionThreshold = detectionThreshold;
        }
        protected override void OnPhaseAttemptStart()
        {
            base.OnPhaseAttemptStart();
            // Setup the different training stages.
            TrainingStage = AttemptCount / 1000 + 11;
            // With an integer AttemptCount, attempts 0 to 999 give stage 11, 1000 to 1999 give 12
            // and 2000 to 2999 give 13. From 3000 no case matches, so the last applied settings
            // stay. Stage 11 sets threshold 0.03 and a 20 second timer.
            switch (TrainingStage)
            {
                case 1: SetCurriculumLearning(1f, 15); break;
                case 2: SetCurriculumLearning(0.20f, 100); break;
                case 3: SetCurriculumLearning(0.15f, 100); break;
                case 4: SetCurriculumLearning(0.1f, 100); break;
                case 5: SetCurriculumLearning(0.09f, 100); break;
                case 6: SetCurriculumLearning(0.08f, 100); break;
                case 7: SetCurriculumLearning(0.07f, 100); break;
                case 8: SetCurriculumLearning(0.06f, 100); break;
                case 9: SetCurriculumLearning(0.05f, 100); break;
                case 10: SetCurriculumLearning(0.04f, 100); break;
                case 11: SetCurriculumLearning(0.03f, 100); break;
                case 12: SetCurriculumLearning(0.02f, 100); break;
                case 13: SetCurriculumLearning(0.01f, 100); break;
            }
              
        }
        /// <summary>
        /// Runs after the base phase handling, so each agent already in agents gets its own
        /// detector.
        /// </summary>
        protected override void OnPhaseRoomStart()
        {
            base.OnPhaseRoomStart();
            
            foreach (var agent in agents)
            {
                Instantiate(MovementThresholdDetectorPrefab, agent.transform);
            }
        }
        /// <summary>
        /// Only clears agentFinished; the base handler is not called here.
        /// </summary>
        protected override void OnPhaseAttemptEnd()
        {
            agentFinished = false;
        }
        /// <summary>
        /// Kills are ignored once the timer has ended the room; otherwise the attempt is reset as
        /// soon as no agent is left alive.
        /// </summary>
        public override void AgentKilledHandler(GALVOTIAAgentController agent)
        {
            if (RoomEndedByTimer)
                return;

            if (CheckIfAttemptOver())
            {
                Helper.ResetAttempt(false);
            }
        }
        /// <summary>
        /// The attempt is over only when GetAliveAgents returns none.
        /// </summary>
        public override bool CheckIfAttemptOver()
        {
            if (Helper.GetAliveAgents().Length == 0)
                return true;

            return false;
        }

        /// <summary>
        /// An override agent is returned as is. Otherwise null, dead and rig-less agents are
        /// skipped, and the rest are compared by the x of their first main limb. A tie keeps the
        /// earlier agent, and null comes back when none qualifies. The rig is cast to
        /// AgentRigHumanoid.
        /// </summary>
        public GALVOTIAAgentController GetAgentInLead(GALVOTIAAgentController overrideAgent = null)
        {
            GALVOTIAAgentController leader = null;
            if (overrideAgent == null)
            {
                float highestX = float.MinValue;
                foreach(var agent in agents)
                {
                    if (agent == null)
                        continue;

                    if(agent.isDead)
                        continue;

                    if (agent.Rig?.transform == null)
                        continue;

                    var x = ((AgentRigHumanoid)agent.Rig).GetMainLimbs()[0].transform.position.x;
                    if (x > highestX)
                    {
                        highestX = x;
                        leader = agent;
                    }
                }
            }
            else
            {
                leader = overrideAgent;
            }
            return leader;
        }
        
        /// <summary>
        /// When recording, the agent must be in agents; it is removed and a new hold coroutine
        /// starts on every finish. When not recording, it is rewarded and killed.
        /// </summary>
        public void AgentReachFinishLine(GALVOTIAAgentController agent)
        {
            if(RoomManager.Instance.IsRecording)
            {
                if (this.agents.Contains(agent))
                {
                    finishedAgents.Add(agent);
                    agent.DebugDisabled();
                    agents.Remove(agent);
                    Timing.RunCoroutine(_HoldCameraOnFinishLine());
                }
                else
                {
                    Debug.LogError("This Agent" + agent.AgentName + ", is NOT part of the agents list.");
                }
            }
            else
            {
                RewardAgentForFinish(agent);
                agent.KillAgent();
            }
        }
        /// <summary>
        /// Raises agentFinished, waits timeToHoldOnFinishLine seconds, then lowers it.
        /// </summary>
        public IEnumerator<float> _HoldCameraOnFinishLine()
        {
            agentFinished = true;
            yield return Timing.WaitForSeconds(timeToHoldOnFinishLine);
            agentFinished = false;
        }
        public void RewardAgentForFinish(GALVOTIAAgentController agent)
        {
            agent.GetHandlerOfType<SquidGameHandler>().ReachedFinishLine = true;
        }
    }
} 
