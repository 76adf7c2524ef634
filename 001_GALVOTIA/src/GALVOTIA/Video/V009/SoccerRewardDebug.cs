/*
 * Fills a TextMeshPro label with reward information in three appended sections. The first is the
 * selected agent's cumulative reward and per-reward breakdown, the second is every agent's
 * cumulative reward, and the third is per-episode means from SoccerRoom's static totals.
 * UpdateDebugText clears the text, picks the agent by wrapping agentIndex over Alberts and then
 * Kais, and appends the sections in that order.
 */
using System.Linq;
using TMPro;
using UnityEngine;

namespace GALVOTIA.Video.V009
{
    public class SoccerRewardDebug : MonoBehaviour
    {
        /// <summary>
        /// Assigned by AIDevDebug before the first UpdateDebugText.
        /// </summary>
        [HideInInspector] public SoccerRoom soccerRoom;
        
        private TextMeshProUGUI text;

        private void Awake()
        {
            text = GetComponent<TextMeshProUGUI>();
        }

        /// <summary>
        /// Divides a total by SoccerRoom.episodeCounter and appends the result under the context
        /// label; a total of 12 over 4 episodes prints 3. A mean of exactly zero is left out, as is
        /// NaN, such as 0 divided by 0 before any episode.
        /// </summary>
        private void UpdateMeanReward(float totalReward, string context) {
            
            var meanReward = totalReward / SoccerRoom.episodeCounter;
            
            //Check Value is Acceptable
            if (meanReward == 0 || float.IsNaN(meanReward)) return;
                
            text.text += string.Format("{0}: {1}\n", context, meanReward);
        }

        private void UpdateMeanRewards() {
            
            // Mean Rewards Section
            text.text += $"{AIDevDebug.AddSectionTitle("Mean Rewards")}";
            text.text += string.Format("Episode: {0}\n", SoccerRoom.episodeCounter);

            // Individual totals are first divided by team size, giving a per-agent, per-episode
            // mean, while group totals are divided by episodes only; with 2 Alberts, an individual
            // total of 40 over 4 episodes gives 40 / 2 / 4 = 5.
            UpdateMeanReward(SoccerRoom.totalAlbertIndividualReward/soccerRoom.alberts.Count, "Albert's Mean Reward");
            UpdateMeanReward(SoccerRoom.totalAlbertGroupReward, "Albert's Mean Group Reward");

            UpdateMeanReward(SoccerRoom.totalKaiIndividualReward/soccerRoom.kais.Count, "Kai's Mean Reward");
            UpdateMeanReward(SoccerRoom.totalKaiGroupReward, "Kai's Mean Group Reward");

            text.text += $"\n";
        }

        /// <summary>
        /// Appends rather than assigns, because more sections follow, and an index past the list
        /// adds nothing. The breakdown comes from the agent's SoccerHandler and is omitted if the
        /// agent has none.
        /// </summary>
        private void UpdateAlbertDebugText(int index = 0) {
            var alberts = soccerRoom.alberts;
            if (alberts.Count < index + 1) return;

            text.text += $"{AIDevDebug.AddSectionTitle($"Albert {index}" + "'s Reward")}";
            text.text += $"Cumulative Reward: {alberts[index].GetCumulativeReward()}\n";
            SoccerHandler soccerHandler = alberts[index].GetComponentInChildren<SoccerHandler>();
            if (soccerHandler == null) return;
            text.text += $"{soccerHandler.GetRewardsAsString()}\n";
        }
        
        private void UpdateKaiDebugText(int index = 0) {
            var kais = soccerRoom.kais;
            if (kais.Count < index + 1) return;

            text.text += $"{AIDevDebug.AddSectionTitle($"Kai {index}" + "'s Reward")}";
            text.text += $"Cumulative Reward: {kais[index].GetCumulativeReward()}\n";
            SoccerHandler soccerHandler = kais[index].GetComponentInChildren<SoccerHandler>();
            if (soccerHandler == null) return;
            text.text += $"{soccerHandler.GetRewardsAsString()}\n";
        }

        /// <summary>
        /// Lists every agent's cumulative reward regardless of the selected index, Alberts first
        /// and then Kais, numbered by list position.
        /// </summary>
        private void UpdateCumulativeRewardsDebugText()
        {
            text.text += $"{AIDevDebug.AddSectionTitle("Cumulative Rewards")}";

            // Cumulative Rewards Section
            var alberts = soccerRoom.alberts;
            if (alberts.Count > 0) {
                for (int i = 0; i < alberts.Count; i++) {
                    text.text += string.Format("Albert {0}'s Cumulative Reward: {1}\n", i, alberts[i].GetCumulativeReward());
                }
            }

            var kais = soccerRoom.kais;
            if (kais.Count > 0) {
                for (int j = 0; j < kais.Count; j++) {
                    text.text += string.Format("Kai {0}'s Cumulative Reward: {1}\n", j, kais[j].GetCumulativeReward());
                }
            }

            text.text += $"\n";
        }

        /// <summary>
        /// Resets the text, then builds it in a fixed order: selected agent, all agents, means.
        /// agentIndex 3 with 2 Alberts and 2 Kais selects 3 % 4 = 3, which is Kai 1.
        /// </summary>
        public void UpdateDebugText(int agentIndex = 0, bool showDebug = true) {

            text.text = $"";

            if (showDebug == false) return;

            // Agent Rewards Section
            var len = soccerRoom.alberts.Count + soccerRoom.kais.Count;
            var desiredIndex = agentIndex % len;

            if (desiredIndex < soccerRoom.alberts.Count) {
                UpdateAlbertDebugText(desiredIndex);
            }
            else if (desiredIndex < soccerRoom.alberts.Count + soccerRoom.kais.Count) {
                UpdateKaiDebugText(desiredIndex - soccerRoom.alberts.Count);
            }
            
            // Cumulative Rewards Section
            UpdateCumulativeRewardsDebugText();

            // Mean Rewards Section
            UpdateMeanRewards();
        }
    }
}
