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
        protected override void RewardFixedUpdate(GALVOTIAAgentController a){
            var agentHandler = a.GetHandlerOfType<ObnozoTestingHandler>();
            
            if (agentHandler.rewardForButton)
            {
                AddReward(a, rewardButtonHit, "Button Press");
                agentHandler.rewardForButton = false;
            }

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
