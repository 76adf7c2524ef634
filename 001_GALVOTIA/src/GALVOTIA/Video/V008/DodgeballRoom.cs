/*
 * Runs an Albert-versus-Kai dodgeball room. LateInitialize sorts agents into two ML-Agents groups
 * by name. At attempt end, the winner chosen by DetermineWinner gets a group reward of 1 and the
 * loser gets -1, both group episodes end, active balls are reset and the randomizer picks a new
 * active set. When the timer finishes during the cooldown phase, the losing team is killed first.
 * Dodgeballs report cross-team hits through HitHappened, which credits the thrower's
 * DodgeballHandler.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.MLAgents;

namespace GALVOTIA.Video.V008
{
    public class DodgeballRoom : AgentVsAgentRoomController
    {
        [SerializeField] private bool logHits = false;

        public WinPercentageDisplay albertWinPercentageDisplay;
        public WinPercentageDisplay kaiWinPercentageDisplay;

        private SimpleMultiAgentGroup albertGroup;
        private SimpleMultiAgentGroup kaiGroup;
        private float totalAlbertGroupReward;
        private float totalKaiGroupReward;
        private bool endedRoom = false;
        private bool timerFinishedCalled = false;

        /// <summary>
        /// Uses GetComponentsInChildren without includeInactive, so balls the randomizer switched
        /// off are neither counted by DetermineWinner nor reset.
        /// </summary>
        public List<Dodgeball> Dodgeballs =>
            GetComponentsInChildren<Dodgeball>().ToList();
        public DodgeballRandomizer DodgeballRandomizer =>
            GetComponentInChildren<DodgeballRandomizer>();

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void EarlyInitialize()
        {
            base.EarlyInitialize();
        }

        protected override void LateInitialize()
        {
            albertGroup = new SimpleMultiAgentGroup();
            kaiGroup = new SimpleMultiAgentGroup();

            foreach (GALVOTIAAgentController agent in Agents)
            {
                if (agent == null)
                {
                    Debug.Log("Agent is null in the RoomController", gameObject);
                }

                // Any agent not named Albert joins the Kai group.
                if (agent.AgentName == "Albert")
                {
                    albertGroup.RegisterAgent(agent);
                    alberts.Add(agent);
                }
                else
                {
                    kaiGroup.RegisterAgent(agent);
                    kais.Add(agent);
                }
            }

            // The groups are filled before base.LateInitialize runs.
            base.LateInitialize();
        }

        protected override void OnTimerFinished()
        {
            base.OnTimerFinished();

            // Only the first timer finish of an attempt that lands in the cooldown phase kills the
            // losing team.
            if (PhaseController.CurrentPhase == Phases.AttemptCooldown && !timerFinishedCalled)
            {
                if (DetermineWinner() == "Albert")
                {
                    Helper.KillAllAgentsByName("Kai");
                }
                else
                {
                    Helper.KillAllAgentsByName("Albert");
                }
            }

            // Set even when the phase check failed, so a later finish in the same attempt does
            // nothing until OnPhaseAttemptEnd clears it.
            timerFinishedCalled = true;
        }

        protected override void OnPhaseAttemptEnd()
        {
            if (DetermineWinner() == "Albert")
            {
                albertGroup.SetGroupReward(1f);
                albertWinPercentageDisplay?.UpdateWinPercentageDisplay(true);

                kaiGroup.SetGroupReward(-1f);
                kaiWinPercentageDisplay?.UpdateWinPercentageDisplay(false);
            }
            else
            {
                albertGroup.SetGroupReward(-1f);
                albertWinPercentageDisplay?.UpdateWinPercentageDisplay(false);

                kaiGroup.SetGroupReward(1f);
                kaiWinPercentageDisplay?.UpdateWinPercentageDisplay(true);
            }

            albertGroup.EndGroupEpisode();
            kaiGroup.EndGroupEpisode();

            totalAlbertGroupReward = 0;
            totalKaiGroupReward = 0;

            // Only the currently active balls are reset here; the randomizer then activates a new
            // set, which may include balls this loop did not reset.
            foreach (Dodgeball dodgeball in Dodgeballs)
            {
                dodgeball.ResetPosition();
            }

            DodgeballRandomizer?.ResetDodgeballs();

            timerFinishedCalled = false;
        }

        public void HitHappened(GALVOTIAAgentController agentHit, GALVOTIAAgentController thrower)
        {
            if (agentHit.AgentName != thrower.AgentName)
            {
                // Only the thrower is credited; DodgeballRewards pays this counter and sets it
                // back to zero.
                thrower.GetHandlerOfType<DodgeballHandler>().agentsHit++;
            }
        }

        public string DetermineWinner()
        {
            // Elimination decides first: IsOneTeamLeft reports the surviving name, and any name
            // other than Albert counts as Kai.
            if (Helper.IsOneTeamLeft(out string alive))
            {
                if (alive == "Albert")
                {
                    return "Albert";
                }

                return "Kai";
            }

            int albertCount = 0;
            int kaiCount = 0;

            foreach (Dodgeball dodgeball in Dodgeballs)
            {
                if (dodgeball.side == Dodgeball.Side.ALBERT)
                {
                    albertCount++;
                }

                if (dodgeball.side == Dodgeball.Side.KAI)
                {
                    kaiCount++;
                }
            }

            // With both teams alive, the team with more balls on its own side loses, and a tie
            // goes to Kai: 3 balls on Albert's side against 2 on Kai's, or 2 against 2, both
            // return Kai.
            if (albertCount >= kaiCount)
            {
                return "Kai";
            }

            return "Albert";
        }

        private List<GALVOTIAAgentController> alberts = new();
        private List<GALVOTIAAgentController> kais = new();
    }
}
