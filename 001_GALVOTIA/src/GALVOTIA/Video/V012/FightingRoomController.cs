/*
 * Runs an agent-versus-agent fight between agents named Albert and Kai. Late initialization sorts
 * the room's agents by name into two lists and two SimpleMultiAgentGroups before base
 * initialization runs. Each attempt start sets scene gravity from the ML-Agents environment
 * parameters. Each kill updates the two win streaks and their text boxes; each attempt end
 * increments a static episode counter and flushes the custom data tracker. FightingRewards adds to
 * the static reward totals kept here.
 */
using System;
using System.Collections.Generic;
using GALVOTIA.Agent;
using Cinemachine;
using DG.Tweening;
using Unity.MLAgents;
using Unity.MLAgents.Policies;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;
using Unity.MLAgents.Sensors;
using GALVOTIA.Scene.Helpers;
using Sirenix.OdinInspector;
using UnityEngine.Serialization;
using TMPro;

namespace GALVOTIA.Video.V012
{
    public class FightingRoomController : AgentVsAgentRoomController
    {
        [Header("References")]
        public Transform currentArenaFloor;

        [Header("Static Variables")]
        public static float MaxDistanceFromCenter = 5f; 

        /// <summary>
        /// These statics are shared by every room instance, so totals and the counter accumulate
        /// across all rooms; nothing in this class resets them.
        /// </summary>
        [Header("Mean Rewards")]
        public static float AlbertTotalIndividualReward = 0f;
        public static float KaiTotalIndividualReward = 0f;
        public static float episodeCounter = 0f;

        [Header("Fighting Room Data")]
        public FightingEnvironmentCustomDataTracker environmentCustomDataTracker;

        [Header("Agents & Groups")]
        public List<GALVOTIAAgentController> alberts = new List<GALVOTIAAgentController>();
        public List<GALVOTIAAgentController> kais = new List<GALVOTIAAgentController>();

        private SimpleMultiAgentGroup albertGroup;
        private SimpleMultiAgentGroup kaiGroup;

        private EnvironmentParameters m_ResetParams;
        [SerializeField] 
        private TMP_Text albertWinStreakTextBox;
        [SerializeField] 
        private TMP_Text kaiWinStreakTextBox;
        [SerializeField] 
        private int albertWinStreak;
        [SerializeField] 
        private int kaiWinStreak;
        public GALVOTIAAgentController AgentOnAStreak;
        private GALVOTIAAgentController agentToDuplicateLimbs;
        [SerializeField] internal Volume room2Vol;

        [SerializeField]
        public RoomNum roomNum;
        public enum RoomNum
        {
            One = 0,
            Two = 1,
        }

        protected override void EarlyInitialize()
        {
            base.EarlyInitialize();

            environmentCustomDataTracker = new FightingEnvironmentCustomDataTracker();
            environmentCustomDataTracker.SetUp();
            // Cached here because OnPhaseAttemptStart reads gravity from it, so early
            // initialization must run before any attempt starts.
            m_ResetParams = Academy.Instance.EnvironmentParameters;
        }

        protected override void LateInitialize()
        {
            albertGroup = new SimpleMultiAgentGroup();
            kaiGroup = new SimpleMultiAgentGroup();

            
            foreach (var agent in Agents)
            {
                if (agent == null)
                {
                    Debug.Log("Agent is null in the RoomController", this.gameObject);
                }

                // The continue means an agent joins at most one group, and agents with any other
                // name join neither.
                if (agent.AgentName == "Albert")
                {
                    albertGroup.RegisterAgent(agent);
                    alberts.Add(agent);
                    continue;
                }

                if (agent.AgentName == "Kai")
                {
                    kaiGroup.RegisterAgent(agent);
                    kais.Add(agent);
                }  
            }

            alberts.RemoveAll(a => a == null);
            kais.RemoveAll(a => a == null);

           
            // Base initialization runs only after both groups and lists are filled.
            base.LateInitialize();
        }

        protected override void OnPhaseAttemptStart()
        {
            base.OnPhaseAttemptStart();

            // Falls back to the current gravity's y when the Gravity parameter is absent; x and z
            // are forced to 0. Physics.gravity is scene-wide, so this affects every room.
            Physics.gravity = new Vector3(0, m_ResetParams.GetWithDefault("Gravity", Physics.gravity.y), 0);
          
            
        }

        protected override void OnTimerFinished()
        {
            // Both kill references are cleared when the timer ends the room.
            AgentOnAStreak = null;
            agentToDuplicateLimbs = null;
            base.OnTimerFinished();
        }

        public override void AgentKilledHandler(GALVOTIAAgentController agent)
        {
            // Kills are ignored once the timer has ended the room or during the attempt cooldown.
            if (RoomEndedByTimer || CurrentPhase == Phases.AttemptCooldown)
            {
                return;
            }

            if (CheckIfAttemptOver())
            {
                Helper.ResetAttempt();
            }

            if (RoomEndedByTimer)
            {
                albertWinStreak = 0;
                kaiWinStreak = 0;
            }
            else
            {
                // The killed agent's opponent gains a streak and the victim's streak resets; for
                // example, with Kai at 2, Albert dying makes Kai 3 and Albert 0.
                if (agent.AgentName == "Albert")
                {
                    kaiWinStreak++;
                    albertWinStreak = 0;
                }
                else if (agent.AgentName == "Kai")
                {
                    albertWinStreak++;
                    kaiWinStreak = 0;
                }
            }

            // Both fields hold the agent that was just killed.
            agentToDuplicateLimbs = agent;
            AgentOnAStreak = agent;
            albertWinStreakTextBox.text = albertWinStreak.ToString();
            kaiWinStreakTextBox.text = kaiWinStreak.ToString();
        }

        protected override void OnPhaseAttemptEnd()
        {
            episodeCounter++;
            // The data is sent first and then reset, so each attempt's data is reported once.
            environmentCustomDataTracker.SendCustomDataToTensorboard();
            environmentCustomDataTracker.ResetCustomData();
            
            
        }

        protected override void OnPhaseRoomEnd()
        {
            base.OnPhaseRoomEnd();
        }

        public void EndRoom()
        {
            // Ends the room after the current attempt rather than immediately.
            Helper.EndRoom(Scene.Helpers.RoomControllerHelper.EndType.AfterAttempt);
        }
    }
}
