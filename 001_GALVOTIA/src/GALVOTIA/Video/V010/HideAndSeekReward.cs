/*
 * Shapes the per-step reward of one hide-and-seek agent according to a serialized role. Each fixed
 * step re-caches the controller, HideAndSeekHandler, room and optional hider or seeker handler. It
 * stops there if a required one is missing or the agent is dead; otherwise it applies jump and
 * movement-change penalties, spotted rewards and role-specific distance shaping. The seeker gains
 * for each spotted hider and, once one hider is left, for closing on it. The other roles are paid
 * for distance change relative to hiderHandler.Kai, plus an existing term and a detection penalty.
 * Attempt and agent end repeat the spotted check.
 */
using System;
using System.Linq;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using GALVOTIA.Scene;
using MoreMountains.Tools;
using Sirenix.OdinInspector;
using Unity.MLAgents.Sensors;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GALVOTIA.Video.V010
{
    public class HideAndSeekReward : RewardModule
    {
        private enum Role
        {
            ALBERT,
            CALVIN,
            BAILEY,
            SEEKER,
        }

        /// <summary>
        /// This picks the branch of RewardFixedUpdate that runs: only Role.SEEKER uses
        /// seekerHandler, and the other three roles read hiderHandler.
        /// </summary>
        [SerializeField] private Role role;
        
        #region Miscellaneous Rewards
        [Header("Miscellaneous Rewards")] 
        [SerializeField] private float rewardJump           = -4f;
        /// <summary>
        /// A spotted hider receives this value as is, and the seeker receives it with the sign
        /// flipped, so with -2 a seeker gains 2 for each hider spotted that step.
        /// </summary>
        [SerializeField] private float rewardSpotted        = -2f;
        [SerializeField] private float rewardMovementChange = -0.002f;
        /// <summary>
        /// It is scaled by Time.fixedDeltaTime, so at a 0.02 s step the default comes to -0.0001
        /// per step.
        /// </summary>
        [SerializeField] private float rewardForExisting    = -0.005f;
        /// <summary>
        /// This scales and caps distance-change shaping: moving 0.5 units the rewarded way gives
        /// 0.2, and any single step is clamped to ±0.4.
        /// </summary>
        [SerializeField] private float rewardPerMoved       = 0.4f;
        
        #endregion

        #region Agent Cached Components
        [Header("Agent Cached Components")]
        private GALVOTIAAgentController            agentController;
        private HideAndSeekHandler            hideAndSeekHandler;
        private HideAndSeekRoom       hideAndSeekRoom;
        private HiderHandler                  hiderHandler;
        private SeekerHandler                 seekerHandler;

        /// <summary>
        /// This runs at the start of every RewardFixedUpdate, so the cache follows whichever agent
        /// is passed in. The hider and seeker handlers are optional and stay null when absent.
        /// </summary>
        private void UpdateAgentCachedComponent(GALVOTIAAgentController a)
        {
            agentController         = a;
            hideAndSeekHandler      = a.GetHandlerOfType<HideAndSeekHandler>();
            hideAndSeekRoom = a.roomController as HideAndSeekRoom;
            a.TryGetHandlerOfType(out hiderHandler);
            a.TryGetHandlerOfType(out seekerHandler);
        }

        /// <summary>
        /// Only the controller, HideAndSeekHandler and room are required; if one is missing, it is
        /// logged and the whole step's reward is skipped.
        /// </summary>
        private bool HasMissingReference()
        {
            if (agentController is null)
            {
                Debug.LogError("Agent is missing an GALVOTIAAgentController");
                return true;
            }
            if (hideAndSeekHandler is null)
            {
                Debug.LogError($"{agentController.AgentName} is missing a HideAndSeek Handler");
                return true;
            }
            if (hideAndSeekRoom is null)
            {
                Debug.LogError($"{agentController.AgentName} is missing a HideAndSeek Room");
                return true;
            }
            return false;
        }
        #endregion Agent Cached Components

        #region RewardLogic
        private void RewardJump(GALVOTIAAgentController a)
        {
            // rewardJump is paid on each call while the jumped signal is active.
            if (!a.AgentSignalHandler.IsSignalActive("jumped"))
            {
                return;
            }

            float reward = rewardJump;
            AddReward(agentController, reward, "Jumped");
        }

        private void RewardMovementChange()
        {
            if (!hideAndSeekHandler.movementChangeFlag)
            {
                return;
            }

            // The flag is cleared here so that one change is charged once; UpdateData in the
            // handler can raise it again on a later step.
            hideAndSeekHandler.movementChangeFlag = false;
            float reward = rewardMovementChange;
            AddReward(agentController, reward, "Movement Change");
        }

        private void RewardHidersAlive()
        {
            float reward = -rewardForExisting * Time.fixedDeltaTime * seekerHandler.NumHidersAlive; //fixed update so Time.deltatime is 1/50        
            if (reward > 0)
            {
                Debug.LogError("Error: Reward for Hiders Alive is positive. Note that we internally flip the sign.");
            }
            AddReward(agentController, reward, "Hiders Alive");
        }

        /// <summary>
        /// The seeker gains the flipped spotted reward once for each hider whose spotted signal is
        /// active, so two spotted hiders give +4 with the defaults. Any other role pays
        /// rewardSpotted only when it is spotted itself.
        /// </summary>
        private void CheckSpotted(GALVOTIAAgentController a)
        {
            if (role == Role.SEEKER)
            {
                foreach (var hiderData in seekerHandler.HiderDatas)
                {
                    if (hiderData.Hider.AgentSignalHandler.IsSignalActive("spotted"))
                    {
                        AddReward(agentController, -rewardSpotted, "Spotted");
                    }
                }
            }
            else
            {
                if (a.AgentSignalHandler.IsSignalActive("spotted"))
                {
                    AddReward(agentController, rewardSpotted, "Spotted");
                }
            }
        }

        #region Overrides
        protected override void RewardAttemptEnd(GALVOTIAAgentController a)
        {
            CheckSpotted(a);
        }

        protected override void RewardAgentEnd(GALVOTIAAgentController a)
        {
            CheckSpotted(a);
        }

        protected override void RewardFixedUpdate(GALVOTIAAgentController a)
        {
            UpdateAgentCachedComponent(a);

            if (HasMissingReference())
            {
                return;
            }

            //no need to update reward if agent is dead
            if (a.isDead)
            {
                return;
            }

            RewardJump(a);
            RewardMovementChange();

            if (role == Role.SEEKER) //seekers are rewarded for chasing last hider, which helps incentivize hide and seek
            {
                // Without a seeker handler, a seeker gets only the jump and movement-change
                // rewards.
                if (seekerHandler)
                {
                    var numHidersAlive = 0;
                    SeekerHandler.HiderData targetHiderData = null;
                    // One pass counts the live hiders and keeps the last live one seen as the
                    // target. It also pays the spotted reward for each spotted hider, whether dead
                    // or alive.
                    foreach (var hiderData in seekerHandler.HiderDatas)
                    {
                        if (!hiderData.Hider.isDead)
                        {
                            ++numHidersAlive;
                            targetHiderData = hiderData;
                        }
                        if (hiderData.Hider.AgentSignalHandler.IsSignalActive("spotted"))
                        {
                            AddReward(agentController, -rewardSpotted, "Spotted");
                        }
                    }

                    // Chasing is shaped only when exactly one hider remains; with two or more
                    // alive, or none, nothing is added.
                    if (numHidersAlive == 1)
                    {
                        if (hideAndSeekRoom.TimeElapsed >= .3f)
                        {
                            // Closing from 10 to 9.5 units gives -(9.5-10)*0.4 = 0.2, and the
                            // clamp keeps any one step within ±0.4. The first 0.3 s of room time
                            // are skipped.
                            float targetReward = -(targetHiderData.HiderDistance - targetHiderData.HiderDistancePrevious) * rewardPerMoved;
                            targetReward = Mathf.Clamp(targetReward, -rewardPerMoved, rewardPerMoved);
                          AddReward(agentController, targetReward, "Incremental Toward Last Hider");
                        }
                    }
                }
            }
            else
            {
                // A non-seeker pays rewardSpotted on each step in which it is spotted.
                if (a.AgentSignalHandler.IsSignalActive("spotted"))
                {
                    AddReward(agentController, rewardSpotted, "Spotted");
                }
            }

            if (role == Role.ALBERT) // albert gets some rewards for hiders (kind of a mix), but overall should be incentivized to stay away from kai
            {
                if (hideAndSeekRoom.TimeElapsed >= .3f)
                {
                    // The sign is the reverse of the seeker's: distance from Kai growing from 4 to
                    // 4.5 gives +0.2.
                    var   albertReward = (hiderHandler.Kai.KaiDistance - hiderHandler.Kai.KaiDistancePrevious) * rewardPerMoved;
                    albertReward = Mathf.Clamp(albertReward, -rewardPerMoved, rewardPerMoved);
                    AddReward(agentController, albertReward, "Incremental Away From Kai");
                }
                
                // This is the unscaled existing amount, -0.0001 per step at 0.02 s with the
                // defaults.
                var rewardExisting = rewardForExisting * Time.fixedDeltaTime;
                AddReward(agentController, rewardExisting, "Existing");

                // The penalty fires when at least half of the bools entries are true: 3 of 6
                // qualifies (3 >= 3), but 2 of 5 does not (2 < 2.5). It adds a fifth of the
                // existing term.
                if (hiderHandler.bools is not null && hiderHandler.bools.Count(b => b) >= hiderHandler.bools.Length / 2f)
                {
                    AddReward(agentController, .2f * rewardForExisting * Time.fixedDeltaTime, "Visual Detection Penalty");
                    return;
                }
            }
            else if (role == Role.CALVIN) // Calvin aggressively avoids Kai, more than the 4 default hiders
            {
                if (hideAndSeekRoom.TimeElapsed >= .3f)
                {
                    float calvinReward = (hiderHandler.Kai.KaiDistance - hiderHandler.Kai.KaiDistancePrevious) * rewardPerMoved;
                    calvinReward = Mathf.Clamp(calvinReward, -rewardPerMoved, rewardPerMoved);
                    AddReward(agentController, calvinReward, "Incremental Away From Kai");
                }
                
                // The existing term is scaled by Kai distance over 20, clamped to 0..1. At 5 units
                // it is a quarter of the full amount, and at 20 or more it is the full amount.
                float distanceScalar = Mathf.Clamp(hiderHandler.Kai.KaiDistance / 20, 0f, 1f);
                var   rewardExisting = distanceScalar * rewardForExisting * Time.fixedDeltaTime;
                AddReward(agentController, rewardExisting, "Existing, Modulated by Distance");

                if (hiderHandler.bools is not null && hiderHandler.bools.Count(b => b) >= hiderHandler.bools.Length / 2f)
                {
                    AddReward(agentController, .2f * rewardForExisting * Time.fixedDeltaTime, "Visual Detection Penalty");
                    return;
                }
            }
            else if (role == Role.BAILEY) // Bailey aggressively gets close to Kai, more than the 4 default hiders
            {
                if (hideAndSeekRoom.TimeElapsed >= .3f)
                {
                    // This is negated like the seeker's term, so moving toward Kai is rewarded.
                    var   baileyReward = -(hiderHandler.Kai.KaiDistance - hiderHandler.Kai.KaiDistancePrevious) * rewardPerMoved;
                    baileyReward = Mathf.Clamp(baileyReward, -rewardPerMoved, rewardPerMoved);
                    AddReward(agentController, baileyReward, "Incremental Toward Kai");
                }

                // The scaling is inverse: at 5 units the factor is 1 - 5/20 = 0.75, and at 20 or
                // more the term drops to zero.
                float distanceScalar = Mathf.Clamp(1 - hiderHandler.Kai.KaiDistance / 20, 0f, 1f);
                var   rewardExisting = distanceScalar * rewardForExisting * Time.fixedDeltaTime;
                AddReward(agentController, rewardExisting, "Existing, Modulated by Distance");
                
                // This is the same half-of-bools test as in the other hider roles; here it is the
                // last step, so there is no early return.
                if (hiderHandler.bools is not null && hiderHandler.bools.Count(b => b) >= hiderHandler.bools.Length / 2f)
                {
                    AddReward(agentController, .2f * rewardForExisting * Time.fixedDeltaTime, "Visual Detection Penalty");
                }
            }
        }
        #endregion Overrides

        #endregion RewardLogic
    }
}
