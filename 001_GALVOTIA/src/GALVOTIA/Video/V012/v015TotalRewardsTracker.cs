/*
 * Keeps a running sum of reward per reward name and reports it as a total, a text listing or
 * ML-Agents stats. SetUp must run first, because it creates the dictionary and takes the academy's
 * StatsRecorder. ResetTracker empties all sums.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.MLAgents;
using UnityEngine;

namespace GALVOTIA.Video.V012
{
    public class v015TotalRewardsTracker
    {
        private   StatsRecorder               statsRecorder;
        private   Dictionary<string, float>   TotalRewards;


        public void SetUp()
        {
            statsRecorder = Academy.Instance.StatsRecorder;
            TotalRewards  = new Dictionary<string, float>();
        }

        
        public void ResetTracker()
        {
            TotalRewards.Clear();
        }

        
        public void AddReward(string rewardName, float rewardValue)
        {
            // A new name starts at the given value and an existing one accumulates, so 0.2 then
            // -0.5 leaves -0.3.
            if (TotalRewards.ContainsKey(rewardName))
            {
                TotalRewards[rewardName] += rewardValue;
            }
            else
            {
                TotalRewards[rewardName] = rewardValue;
            }
        }

        
        public void TrackRewardName(GALVOTIAAgentController a, float rewardScale, string rewardVariableName)
        {
            // A zero scale leaves the name out; otherwise the name is added with 0 so it is listed
            // before any reward arrives.
            if (rewardScale == 0)
            {
                return;
            }

            AddReward(rewardVariableName, 0);
        }
        
        
        public float GetCumulativeReward()
        {
            float cumulativeReward = 0;
            foreach (var item in TotalRewards)
            {
                cumulativeReward += item.Value;
            }

            return cumulativeReward;
        }

        
        public string GetRewardTotalsString(bool biggestFirst = true, bool skip = true)
        {
            var str = "";

            if (biggestFirst)
            {
                // Totals are ordered by size regardless of sign, so -3 comes before 1.
                foreach (var pair in TotalRewards.OrderByDescending(r => Mathf.Abs(r.Value)))
                {
                    str += $"{pair.Key}: {pair.Value}\n";
                }
            }
            else
            {
                foreach (var pair in TotalRewards)
                {
                    str += $"{pair.Key}: {pair.Value}\n";
                }
            }

            return str;
        }

        
        public void SendTotalRewardsToTensorboard(GALVOTIAAgentController agentController)
        {
            foreach (var rewardPair in TotalRewards)
            {
                // Each name becomes one stat under Rewards/<agent name>/<reward name>.
                statsRecorder.Add($"Rewards/{agentController.AgentName}/{rewardPair.Key}", rewardPair.Value);
            }
        }
    }
}
