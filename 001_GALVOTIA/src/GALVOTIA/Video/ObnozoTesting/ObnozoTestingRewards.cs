using System.Diagnostics;
using GALVOTIA.Scene;
using Stopwatch = System.Diagnostics.Stopwatch;
using GALVOTIA.Video.ObnozoTesting;
using Sirenix.OdinInspector;
using UnityEngine;

namespace GALVOTIA.Video.ObnozoTesting
{
    public class ObnozoTestingRewards: RewardModule
    {
        [Header("Reward Values")]
        public float rewardButtonHit = 1f;
        public float rewardMove = 1f;
        
        /// <summary>
        /// The button reward is paid once and then cleared, so a press is counted only one time.
        /// </summary>
        private void RewardButtonPress(GALVOTIAAgentController a, ObnozoTestingHandler agentHandler)
        {
            if (agentHandler.rewardForButton)
            {
                AddReward(a, rewardButtonHit, "Button Press");
                agentHandler.rewardForButton = false;
            }
        }

        /// <summary>
        /// A press ends the attempt at once, and the handler's reset clears it before the next
        /// step, so the press is paid here, within the attempt that made it.
        /// </summary>
        protected override void RewardAttemptEnd(GALVOTIAAgentController a) =>
            RewardButtonPress(a, a.GetHandlerOfType<ObnozoTestingHandler>());

        protected override void RewardFixedUpdate(GALVOTIAAgentController a){
            var agentHandler = a.GetHandlerOfType<ObnozoTestingHandler>();
            
            RewardButtonPress(a, agentHandler);

            var humanoidRig = a.Rig as GALVOTIA.Agent.Humanoid.AgentRigHumanoid;
            if (humanoidRig == null)
                return;

            // The reward scales with distance gained this step, so moving away gives a negative
            // reward.
            var reward = rewardMove * agentHandler.distanceMovedToTarget;
            
            AddReward(a, reward, "Forward Movement");
        }
    }
}
