/*
 * Sums reward contributions for each named source in a dictionary, reports each sum to ML-Agents'
 * StatsRecorder under Rewards/<agent name>/<source>, and formats the sums as text lines. SetUp
 * must run before any other call, because it creates the dictionary and fetches the recorder.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.MLAgents;
using UnityEngine;
using MoreMountains.Tools;

namespace GALVOTIA.Video.V012 {
    public class TotalRewardTracker {
        private StatsRecorder statsRecorder;

        private Dictionary<string, float> TotalRewards;


        public void SetUp() {
            statsRecorder = Academy.Instance.StatsRecorder;
            TotalRewards = new Dictionary<string, float>();
        }

        /// <summary>
        /// Removes the names as well as their totals, so names registered by TrackRewardName must
        /// be registered again.
        /// </summary>
        public void ResetTracker() {
            TotalRewards.Clear();
        }

        /// <summary>
        /// The first value for a name creates its entry, and later values add to it, e.g. 0.5 then
        /// -0.2 leaves 0.3.
        /// </summary>
        public void AddReward(string rewardName, float rewardValue) {
            if (TotalRewards.ContainsKey(rewardName)) {
                TotalRewards[rewardName] += rewardValue;
            }
            else {
                TotalRewards[rewardName] = rewardValue;
            }
        }

        /// <summary>
        /// Registers the name with a zero total so it appears in strings and stats before any
        /// reward arrives; a scale of 0 leaves the name out entirely.
        /// </summary>
        public void TrackRewardName(GALVOTIAAgentController a, float rewardScale, string rewardVariableName) {
            if (rewardScale == 0f) {
                return;
            }
            AddReward(rewardVariableName, 0f);
        }

        public float GetCumulativeReward() {
            float reward = 0f;
            foreach (var kvp in TotalRewards) {
                reward += kvp.Value;
            }
            return reward;
        }

        public string GetRewardTotalsString(bool biggestFirst = true, bool skip = true) {
            string str = "";
            if (biggestFirst) {
                // Sorts by absolute size, so a -3 penalty is listed before a +2 reward.
                foreach (var kvp in TotalRewards.OrderByDescending(r => Mathf.Abs(r.Value))) {
                    str += string.Format("{0}: {1}\n", kvp.Key, kvp.Value);
                }
            } else {
                foreach (var kvp in TotalRewards) {
                    str += string.Format("{0}: {1}\n", kvp.Key, kvp.Value);
                }
            }
            return str;
        }

        public void SendTotalRewardsToTensorboard(GALVOTIAAgentController agentController) {
            foreach (var kvp in TotalRewards) {
                statsRecorder.Add("Rewards/" + agentController.AgentName + "/" + kvp.Key, kvp.Value);
            }
        }
    }
}
