using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GALVOTIA.Agent;
using GALVOTIA.Scene.Entities;
using Sirenix.Utilities;
using UnityEngine;

namespace GALVOTIA.Scene.Helpers
{
    /// <summary>
    /// Shortcuts to agent, timer, attempt and phase operations on the RoomController on the same
    /// object.
    /// </summary>
    public class RoomControllerHelper : MonoBehaviour
    {
        private RoomController _room;

        /// <summary>
        /// Looked up lazily so the helper works even if it is called before its own Awake.
        /// </summary>
        private RoomController Room
        {
            get
            {
                if (_room == null)
                {
                    _room = GetComponent<RoomController>();
                }

                return _room;
            }
        }

        private RoomPhaseController phaseController;

        private RoomPhaseController PhaseController
        {
            get
            {
                if (phaseController == null)
                {
                    phaseController = GetComponent<RoomPhaseController>();
                }

                return phaseController;
            }
        }

        #region Agent Helpers
        
        public void KillAllAgents()
        {
            Room.Agents.ForEach(a =>
            {
                a.KillAgent();
            });
        }

        /// <summary>
        /// Matches by substring, so a name that is part of another agent's name kills that agent as
        /// well.
        /// </summary>
        public void KillAllAgentsByName(string name)
        {
            Room.Agents.ForEach(agent =>
            {
                if (agent.AgentName.Contains(name))
                {
                    agent.KillAgent();
                }
            });
        }

        public void KillAllAgentsExcept(string name)
        {
            Room.Agents.ForEach(agent =>
            {
                if (!agent.AgentName.Contains(name))
                {
                    agent.KillAgent();
                }
            });
        }

        public int GetNumOfTotalAgents()
        {
            return Room.Agents.Count;
        }

        public GALVOTIAAgentController[] GetAliveAgents()
        {
            return Room.Agents.Where(a => !a.isDead).ToArray();
        }

        /// <summary>
        /// Digits are removed from both names before comparing, so "Runner" and "Runner2" both
        /// match "Runner3". Logs an error and returns an empty list when nothing matches.
        /// </summary>
        public List<GALVOTIAAgentController> GetAgentsByName(string agentName, bool includeDeadAgents = true)
        {
            List<GALVOTIAAgentController> agents = new List<GALVOTIAAgentController>();
            string regex = "\\d";
            
            // Strip out the numbers from this string
            agentName = Regex.Replace(agentName, regex, "");
            
            foreach (var agent in Room.Agents)
            {
                // Strip out the numbers from the agent's agent name
                string strippedAgentName = Regex.Replace(agent.AgentName, regex, "");
                
                if(strippedAgentName == agentName)
                {
                    if (!agent.isDead || includeDeadAgents)
                    {
                        agents.Add(agent);
                    }
                }
            }

            if (agents.Count == 0)
            {
                Debug.LogError($"No agent with name {agentName} found.");
            }

            return agents;
        }
        
        /// <summary>
        /// Returns null when no agent matches.
        /// </summary>
        public GALVOTIAAgentController GetAgentByName(string agentName, bool includeDeadAgents = true)
        {
            return GetAgentsByName(agentName, includeDeadAgents).FirstOrDefault();
        }
        
        /// <summary>
        /// Retrieves a list of agents that match any of the specified GALVOTIAAgentInfo instances.
        /// </summary>
        /// <param name="agentInfos">The collection of GALVOTIAAgentInfo objects to match against.</param>
        /// <param name="includeDeadAgents">Indicates whether to include agents that are dead.</param>
        /// <returns>A List of agents matching any of the specified GALVOTIAAgentInfo instances.</returns>
        public List<GALVOTIAAgentController> GetAgentsByAgentInfos(IEnumerable<GALVOTIAAgentInfo> agentInfos,
            bool includeDeadAgents = true)
        {
            List<GALVOTIAAgentController> agents = new List<GALVOTIAAgentController>();

            // Convert the input enumerable to a HashSet for efficient lookups
            HashSet<GALVOTIAAgentInfo> agentInfoSet = new HashSet<GALVOTIAAgentInfo>(agentInfos);

            foreach (var agent in Room.Agents)
            {
                if (agentInfoSet.Contains(agent.AgentInfo))
                {
                    if (!agent.isDead || includeDeadAgents)
                    {
                        agents.Add(agent);
                    }
                }
            }

            if (agents.Count == 0)
            {
                Debug.LogWarning("No agents found matching any of the specified GALVOTIAAgentInfo instances.");
            }

            return agents;
        }

        /// <summary>
        /// Unlike GetAgentsByName, this needs an exact name, digits included.
        /// </summary>
        public int GetNumOfAliveAgentsByName(string name)
        {
            var count = 0;
            foreach (var agent in GetAliveAgents())
            {
                if (agent.AgentName == name)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Checks to see if only a single team remains, returned in the out parameter.
        /// If more than a team, or no team is left, the string is empty.
        /// </summary>
        public bool IsOneTeamLeft(out string teamName)
        {
            GALVOTIAAgentController[] agents = GetAliveAgents();
            
            // nobody is left
            if (agents.Length == 0)
            {
                teamName = "";
                return false;
            }

            teamName = agents[0].AgentName;
            
            for (int i = 0; i < agents.Length; i++)
            {
                if (agents[i].AgentName != teamName)
                {
                    teamName = "";
                    return false;
                }
            }

            return true;
        }

        #endregion
        
        #region Timer & Attempt Helpers

        private DigitalTimer[] GetTimers()
        {
            return Room.GetComponentsInChildren<DigitalTimer>();
        }

        private AttemptCounter[] GetAttemptCounters()
        {
            return Room.GetComponentsInChildren<AttemptCounter>();
        }
        
        /// <summary>
        /// The handler is never removed, so each call adds another listener for as long as the room
        /// lives.
        /// </summary>
        public void SubscribeToAttemptNumber(int attemptNumber, System.Action action)
        {
            Room.OnSpecificAttemptReached += (currentAttempt) =>
            {
                if (currentAttempt == attemptNumber)
                {
                    action?.Invoke();
                }
            };
        }
        
        /// <summary>
        /// Pauses the current room timer from counting down.
        /// </summary>
        public void PauseTimer()
        {
            Room.TimerPaused = true;
        }

        /// <summary>
        /// Resumes the current room timer counting down.
        /// </summary>
        public void ResumeTimer()
        {
            Room.TimerPaused = false;
        }
        
        /// <summary>
        /// Restarts the timer to the initial time.
        /// </summary>
        public void ResetTimer()
        {
            // Resets only the remaining time; a paused timer stays paused.
            Room.timerTimeRemaining = Room.MaxTimerTime;
        }
        
        /// <summary>
        /// Extends the current timer by a certain amount.
        /// </summary>
        public void ExtendTimer(float amount)
        {
            Room.timerTimeRemaining += amount;
        }

        /// <summary>
        /// Freezes the attempt counter, does not allow any changes to the value.
        /// </summary>
        public void FreezeAttemptCounters()
        {
            GetAttemptCounters().ForEach(counter =>
            {
                counter.Freeze();
            });
        }
        
        /// <summary>
        /// Unfreezes the attempt counter, allowing it to increment on a new attempt.
        /// </summary>
        public void ResumeAttemptCounters()
        {
            GetAttemptCounters().ForEach(counter =>
            {
                counter.Unfreeze();
            });
        }
        
        #endregion

        #region Lifecycle Helpers

        public void StartRoom()
        {
            PhaseController.RequestStartRoom();
        }

        /// <summary>
        /// AfterAttempt lets the current attempt finish first; Immediately also ends the attempt
        /// now, without an immediate reset.
        /// </summary>
        public void EndRoom(EndType endType)
        {
            switch (endType)
            {
                case EndType.AfterAttempt:
                {
                    PhaseController.MarkRoomAsEnding();
                    break;
                }
                case EndType.Immediately:
                {
                    PhaseController.MarkRoomAsEnding();
                    PhaseController.RequestEndAttempt(false);
                    break;
                }
            }
        }

        /// <summary>
        /// Triggers a reset for the next attempt.
        /// </summary>
        public void ResetAttempt(bool resetImmediately = false)
        {
            PhaseController.RequestEndAttempt(resetImmediately);
        }

        /// <summary>
        /// Checks if the room is in the process of ending.
        /// </summary>
        public bool IsRoomEnding()
        {
            return PhaseController.IsEndingRoom;
        }

        /// <summary>
        /// Checks to see if the current room has ended and is in the end phase.
        /// </summary>
        public bool IsRoomEnded()
        {
            if (PhaseController.CurrentPhase == Phases.RoomEnd)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Checks to see if the room is in the start phase.
        /// </summary>
        public bool HasRoomStarted()
        {
            if (PhaseController.CurrentPhase == Phases.RoomStart)
            {
                return false;
            }

            return true;
        }

        public enum EndType
        {
            AfterAttempt,
            Immediately,
        }
        #endregion
        
        #region Camera Helpers

        /// <summary>
        /// Searched again on every access; null when the room has no camera helper.
        /// </summary>
        public RoomCameraHelper Cameras => GetComponentInChildren<RoomCameraHelper>();

        #endregion
    }
}
