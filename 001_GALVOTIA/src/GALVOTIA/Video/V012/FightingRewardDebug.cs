/*
 * Shows the selected agent's reward figures in a TextMeshPro label: its cumulative reward, and
 * optionally its current-episode and last-episode reward breakdowns and the mean rewards per team.
 * UpdateDebugText clears the label each frame, wraps the flat index over the Albert and then the
 * Kai list, and passes the agent on. The mean figures come from static totals and the episode
 * counter on FightingRoomController, divided here, so they are the same whichever agent is
 * selected.
 */
using TMPro;

using UnityEngine;

namespace GALVOTIA.Video.V012
{
    public class FightingRewardDebug : MonoBehaviour
    {
        /// <summary>
        /// This label is taken from the same GameObject in Awake.
        /// </summary>
        private TextMeshProUGUI text;

        [Header("Rewards")]
        [SerializeField]
        private bool CurrentEpisodeRewards;
        /// <summary>
        /// This toggle shows the handler's rewards from the previous episode.
        /// </summary>
        [SerializeField]
        private bool LastEpisodeRewards;
        [SerializeField]
        private bool MeanRewards;

        [Header("Reward Display Options")]
        [SerializeField]
        private bool SortedBiggestFirst;

        private void Awake()
        {
            text = GetComponent<TextMeshProUGUI>();
        }

        #region UpdateDebugText
        private void UpdateAlbertDebugText(int index = 0)
        {
            var alberts = FightingAIDevDebug.Instance.specificRoomController.alberts;

            if (alberts.Count < index+1)
                return;

            UpdateAgentDebugText("Albert", index, alberts);
        }
        private void UpdateKaiDebugText(int index = 0)
        {
            var kais = FightingAIDevDebug.Instance.specificRoomController.kais;

            if (kais.Count < index+1)
                return;

            UpdateAgentDebugText("Kai", index, kais);
        }
        private void UpdateAgentDebugText(string name, int index, System.Collections.Generic.List<GALVOTIAAgentController> agents)
        {
            // Appending here is safe because UpdateDebugText has just cleared the label. The
            // cumulative reward line shows even when the agent has no handler.
            text.text += FightingAIDevDebug.AddSectionTitle($"{name} {index}'s Reward");
            text.text += $"Cumulative Reward: {agents[index].GetCumulativeReward()}\n";

            var agentHandler = agents[index].GetComponentInChildren<FightingHandler>();
            if (agentHandler == null)
                return;

            if (CurrentEpisodeRewards)
                text.text += agentHandler.GetRewardsAsString(SortedBiggestFirst);

            if (LastEpisodeRewards)
                text.text += agentHandler.GetLastEpisodeRewardsAsString();

            if (MeanRewards)
                text.text += GetMeanRewardsAsString();
        }
        /// <summary>
        /// Divides a static team total by the episode counter. For example, a total of 12.5 after 5
        /// episodes prints "context: 2.5". A mean of exactly 0 is omitted, and so is NaN from 0 / 0
        /// at the start, giving an empty string.
        /// </summary>
        private string GetMeanRewardAsString(float totalReward, string context)
        {
            string debugText = "";

            float mean = totalReward / FightingRoomController.episodeCounter;

            if (mean == 0 || float.IsNaN(mean))
                return debugText;

            debugText += $"{context}: {mean}\n";

            return debugText;
        }
        /// <summary>
        /// The section title and episode count always appear once the toggle is on, even if both
        /// team means are omitted.
        /// </summary>
        private string GetMeanRewardsAsString()
        {
            string debugText = "";

            debugText += FightingAIDevDebug.AddSectionTitle("Mean Rewards");
            debugText += $"Episode: {FightingRoomController.episodeCounter}\n";

            debugText += GetMeanRewardAsString(FightingRoomController.AlbertTotalIndividualReward, "Albert's Mean Reward");
            debugText += GetMeanRewardAsString(FightingRoomController.KaiTotalIndividualReward, "Kai's Mean Reward");

            debugText += "\n";

            return debugText;
        }

        public void UpdateDebugText(int agentIndex = 0, bool showDebug = true)
        {
            // The label is cleared first, because UpdateAgentDebugText only appends.
            text.text = "";

            if (!showDebug)
                return;

            // With 2 Alberts and 2 Kais, agentIndex 5 gives 5 % 4 = 1, which selects Albert 1. The
            // caller returns early when both lists are empty, so the modulo never divides by zero.
            var finalIndex = agentIndex % (FightingAIDevDebug.NumAlberts() + FightingAIDevDebug.NumKais());

            if (finalIndex < FightingAIDevDebug.NumAlberts())
            {
                UpdateAlbertDebugText(finalIndex);
                return;
            }

            if (finalIndex < FightingAIDevDebug.NumAlberts() + FightingAIDevDebug.NumKais())
                UpdateKaiDebugText(finalIndex - FightingAIDevDebug.NumAlberts());
        }
        #endregion
    }
}
