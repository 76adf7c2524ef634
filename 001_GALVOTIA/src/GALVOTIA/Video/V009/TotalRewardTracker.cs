/*
 * Keeps a tally of named reward parts for one agent and reports it as a sum, a text breakdown, or
 * ML-Agents statistics. SetUp must be called first, since it creates the dictionary and takes the
 * Academy's StatsRecorder that the other methods use.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.MLAgents; // if you are using ml agents
using UnityEngine;

namespace GALVOTIA.Video.V009
{
    public class TotalRewardTracker
    {
        private StatsRecorder statsRecorder;
        private Dictionary<string, float> TotalRewards;

        public void SetUp()
        {
            statsRecorder = Academy.Instance.StatsRecorder;

            //Start Dictionary of TotalRewards
            TotalRewards = new Dictionary<string, float>();
        }

        /// <summary>
        /// Clears names as well as values, so parts not earned again drop out of the breakdown.
        /// </summary>
        public void ResetTracker()
        {
            TotalRewards.Clear();
        }

        /// <summary>
        /// Values accumulate under their name, so two calls for "goal" with 1 and 0.5 store 1.5.
        /// </summary>
        public void AddReward(string rewardName, float rewardValue)
        {
            if (TotalRewards.ContainsKey(rewardName))
                TotalRewards[rewardName] += rewardValue;
            else
                TotalRewards[rewardName] = rewardValue;
        }

        /// <summary>
        /// Sums every part; an empty tracker gives 0.
        /// </summary>
        public float GetCumulativeReward()
        {
            float cumulativeReward = 0f;

            foreach (KeyValuePair<string, float> reward in TotalRewards)
            {
                cumulativeReward += reward.Value;
            }
            
            return cumulativeReward;
        }

        /// <summary>
        /// Sorts by absolute size, so a penalty of -3 is listed before a bonus of 2.
        /// </summary>
        public string GetRewardTotalsString(bool skip = true)
        {
            string s = "";

            //Order in descending value
            foreach (KeyValuePair<string, float> reward in TotalRewards.OrderByDescending(r => Mathf.Abs(r.Value)))
            {
                s += $"{reward.Key}: {reward.Value}\n";
            }

            return s;
        }
        
        /// <summary>
        /// Each part becomes its own statistic, keyed by agent name and reward name, such as
        /// "Albert/goal".
        /// </summary>
        public void SendTotalRewardsToTensorboard(GALVOTIAAgentController agentController)
        {
            foreach (KeyValuePair<string, float> reward in TotalRewards)
            {
                statsRecorder.Add($"{agentController.AgentName}/{reward.Key}", reward.Value);
            }
        }
    }
}
