using UnityEngine;

namespace GALVOTIA.Video.V009 
{
    /// <summary>
    /// Reward differet soccer events
    /// </summary>
    public class SoccerRewards : RewardModule
    {
        //Versions of different soccer rooms
        public enum Room
        {
            ROOM_1, //regular, no rafaels
            ROOM_2, 
            ROOM_3,
            ROOM_4 //floating platform
        }

        public Room room;
        
        [Header("Agent Cached Components")]
        GALVOTIAAgentController agentController;
        SoccerHandler soccerHandler;
        SoccerRoom soccerRoom;
        
        #region Scoring With Style Rewards
        
        [Header("Scoring With Style")]
        [SerializeField] float rewardForRemainingTime = 1;
        [SerializeField] float rewardHittingGoalBallSpeed = 1;
        [SerializeField] float rewardHittingGoalBallHeight = 5f;
        [SerializeField] float rewardHittingGoalPost = 2;
        
        #endregion

        #region End Episode Rewards

        [Header("End Episode Rewards")]
        [SerializeField] float rewardScored = 1;
        [SerializeField] float rewardOpponentTeamScored = -1;
        
        #endregion

        /// <summary>
        /// Update the agents cached components
        /// </summary>
        /// <param name="a"></param>
        void UpdateAgentCachedComponent(GALVOTIAAgentController a)
        {
            agentController = a;
            soccerHandler = a.GetHandlerOfType<SoccerHandler>();
            soccerRoom = a.roomController as SoccerRoom;
        }

        /// <summary>
        /// Logs any error that is found with scripts on the agent
        /// </summary>
        /// <returns></returns>
        bool HasMissingReference()
        {
            if (agentController == null)
            {
                Debug.LogError("Agent is missing a GALVOTIAAgentController");
                return true;
            }
            else if (soccerHandler == null)
            {
                Debug.LogError(agentController.AgentName + " is missing a Soccer Handler");
                return true;
            }
            else if (soccerRoom == null)
            {
                Debug.LogError(agentController.AgentName + " is missing a Soccer Room");
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Keep track of total cumulative reward
        /// </summary>
        void KeepTrackOfTotalCumulativeReward()
        {
            // Adds to static totals that are shared by every SoccerRewards instance.
            if (agentController.AgentName == "Albert")
            {
                SoccerRoom.totalAlbertIndividualReward += agentController.GetCumulativeReward();
            }

            if (agentController.AgentName == "Kai")
            {
                SoccerRoom.totalKaiIndividualReward += agentController.GetCumulativeReward();
            }
        }
        
        /// <summary>
        /// Overrides Add Reward to track in total reward handler and reward tracking
        /// </summary>
        /// <param name="a"></param>
        /// <param name="reward"></param>
        /// <param name="name"></param>
        /// <param name="rewardVariableName"></param>
        void AddReward(GALVOTIAAgentController a, float reward, string name, string rewardVariableName)
        {
            AddReward(a, reward, name);
            
            soccerHandler.totalRewardTracker.AddReward(rewardVariableName, reward);
        }
        
        /// <summary>
        /// Tracks all rewards
        /// </summary>
        /// <param name="a"></param>
        void TrackAllRewards(GALVOTIAAgentController a)
        {
            // Weight-zero entries are registered so that every enabled reward appears in the
            // totals even when it is never earned. Rewards whose weight is 0 are skipped.
            if(rewardForRemainingTime != 0)
            {
                AddReward(a, 0, "", "rewardForRemainingTime");
            }
            
            if(rewardHittingGoalBallSpeed != 0)
            {
                AddReward(a, 0, "", "rewardHittingGoalBallSpeed");
            }

            if(rewardHittingGoalBallHeight != 0)
            {
                AddReward(a, 0, "", "rewardHittingGoalBallHeight");
            }

            if(rewardHittingGoalPost != 0)
            {
                AddReward(a, 0, "", "rewardHittingGoalPost");
            }

            
            if(rewardScored != 0)
            {
                AddReward(a, 0, "", "rewardScored");
            }

            if(rewardOpponentTeamScored != 0)
            {
                AddReward(a, 0, "", "rewardOpponentTeamScored");
            }
        }

        #region Scoring With Style Rewards
        
        /// <summary>
        /// Rewards agent by speed of the ball that its currently in control of
        /// </summary>
        void RewardHittingGoalBallSpeed()
        {
            // BallSpeed is m/s divided by 10, so 8 m/s with a weight of 1 gives 0.8.
            float scaledVal = rewardHittingGoalBallSpeed * soccerHandler.soccerBallData.BallSpeed;
            
            AddReward(agentController, scaledVal, "Hitting Goal Ball Speed", "rewardHittingGoalBallSpeed");
        }
        void RewardHittingGoalBallHeight()
        {
            float flatRewardForTouchingBallWithAnyHeight = 1;
            // Height is the ball's local y relative to the agent. For example, 0.4 × 5 + 1 gives
            // 3, and a ball below the agent can make this negative.
            float scaledVal = (rewardHittingGoalBallHeight * agentController.Rig.transform.InverseTransformPoint(soccerRoom.SoccerBall.transform.position).y) + flatRewardForTouchingBallWithAnyHeight;
            
            AddReward(agentController, scaledVal, "Hitting Goal Ball Height", "rewardHittingGoalBallHeight");
        }
        
        /// <summary>
        /// Rewards Agent for hitting the goal post
        /// </summary>
        void RewardHittingGoalPost()
        {
            //only reward the last agent that kicked ball
            if (agentController != soccerRoom.SoccerBall.LastAgentToInteract)
            {
                return;
            }
            //Dont reward agent if it already hit the goal post
            else if (agentController.AgentName == "Albert" && !soccerRoom.albertAlreadyHitGoalPost)
            {
                return;
            } 
            else if (agentController.AgentName == "Albert")
            {
                soccerRoom.albertAlreadyHitGoalPost = false;
            } 
            else if (agentController.AgentName == "Kai" && !soccerRoom.kaiAlreadyHitGoalPost)
            {
                return;
            }
            else if (agentController.AgentName == "Kai")
            {
                soccerRoom.kaiAlreadyHitGoalPost = false;
            }
            
            //Dont reward agent when ball is closare to the agents own goal
            if (room == Room.ROOM_4)
            {
                // In ROOM_4 no post reward is given while the ball is nearer the agent's own goal.
                Vector3 ballPos = soccerRoom.SoccerBall.transform.position;
                Vector3 ownGoalPos = soccerHandler.defendGoalData.goalTransform.position;
                Vector3 targetGoalPos = soccerHandler.targetGoalData.goalTransform.position;

                if (Vector3.Distance(ballPos, ownGoalPos) < Vector3.Distance(ballPos, targetGoalPos))
                {
                    return;
                }
            }

            // At most one post reward is given per episode. OnReset clears this flag.
            if (soccerHandler.alreadyRewardedHitGoalPost)
            {
                return;
            }
            
            soccerHandler.alreadyRewardedHitGoalPost = true;
            

            AddReward(agentController, rewardHittingGoalPost, "Hitting Goal Post", "rewardHittingGoalPost");
            
            //Debug
            Debug.Log(agentController.AgentName + " Rewarded Hit goal post");
        }
        #endregion

        #region End Episode Rewards
        
        /// <summary>
        /// Handles all reward events at the end of a reset
        /// </summary>
        /// <param name="a"></param>
        void HandleRewardAttemptEnd(GALVOTIAAgentController a)
        {
            // A round that ran out of time gives no scoring or conceding reward.
            if (soccerRoom.timerTimeRemaining <= 0)
            {
                return;
            }

            // isDead marks that the opposing side scored, so not dead means this agent's side
            // scored.
            if (!a.isDead) //Agent scored a goal
            {
                if (soccerRoom.SoccerBall.LastAgentToInteract == a)
                {
                    RewardHittingGoalBallSpeed();
                    RewardHittingGoalBallHeight();
                    RewardHittingGoalPost();
                }
                
                AddReward(a, rewardScored, "Scored", "rewardScored");
                
                // The remaining time is raw timer units, not normalised. For example, 30 left with
                // a weight of 1 gives a reward of 30.
                AddReward(a, rewardForRemainingTime * soccerRoom.timerTimeRemaining, "Remaining Time Reward", "rewardForRemainingTime");
            }
            else//Opponent Team scored a goal
            {
                AddReward(a, rewardOpponentTeamScored, "Opponent Team Scored", "rewardOpponentTeamScored");
            }
        }

        /// <summary>
        /// End of an epidsode or an attempt to do a task.
        /// To stop episode early, use 'EndAttempt()'
        /// </summary>
        /// <param name="a"></param>
        protected override void RewardAttemptEnd(GALVOTIAAgentController a)
        {
            //Update agents cache components
            UpdateAgentCachedComponent(a);
            
            //Cache components for exceptions
            if(HasMissingReference()) return;
            
            // The room's version decides the ROOM_4 goal-post rule.
            room = (Room)soccerRoom.room;
            
            // Reward keys are registered before any rewards are added, so every enabled reward is
            // listed.
            TrackAllRewards(a);
            
            HandleRewardAttemptEnd(a);
            
            KeepTrackOfTotalCumulativeReward();
            
            // This is cleared every episode end and set to 1 only when the side concedes from its
            // own agent's touch.
            soccerHandler.soccerAgentCustomDataTracker.kickedIntoOwnGoal = 0;
            
            if (soccerRoom.SoccerBall.LastAgentToInteract == null) return;
            
            if (a.isDead) //Opponent team scored a goal
            {
                // The check compares by name, so an agent sharing this name also counts as kicking
                // into its own goal.
                if (soccerRoom.SoccerBall.LastAgentToInteract.AgentName == a.AgentName)
                {
                    soccerHandler.soccerAgentCustomDataTracker.kickedIntoOwnGoal = 1;
                }
            }
        }
        #endregion

        /// <summary>
        /// Every fixed update tick
        /// </summary>
        /// <param name="a"></param>
        protected override void RewardFixedUpdate(GALVOTIAAgentController a)
        {
            //Update agents cache components
            UpdateAgentCachedComponent(a);
            
            //Cache components for exceptions
            if(HasMissingReference()) return;
            
            //Track reward before we do .AddReward, we want to put allll rewards into the dictionary, even if its 0
            TrackAllRewards(a);
        }
    }
}
