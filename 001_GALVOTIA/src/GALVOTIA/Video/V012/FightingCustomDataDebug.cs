/*
 * Writes the selected agent's custom-data tracker readings into a TextMeshPro label, choosing
 * which readings to show with inspector toggles, and then appends the room's environment tracker
 * text. FightingAIDevDebug calls UpdateDebugText every frame. That method clears the label and
 * wraps the flat agent index into the Albert list first, then the Kai list. The Albert or Kai
 * helper checks the index against its list and passes the agent to UpdateAgentDebugText, which
 * rebuilds the whole label.
 */
using TMPro;

using UnityEngine;

namespace GALVOTIA.Video.V012
{
    public class FightingCustomDataDebug : MonoBehaviour
    {
        /// <summary>
        /// This label is taken from the same GameObject in Awake, and every update writes to it.
        /// </summary>
        private TextMeshProUGUI text;

        [Header("Update Counter")]
        [SerializeField]
        private bool UpdateCounter;

        [Header("Performance")]
        [SerializeField]
        private bool CurrentPerformance;
        [SerializeField]
        private bool AveragePerformance;

        [Header("Touching Ground")]
        [SerializeField]
        private bool CurrentTouchingGround;
        [SerializeField]
        private bool AverageTouchingGround;

        [Header("Upright")]
        [SerializeField]
        private bool CurrentUpright;
        [SerializeField]
        private bool AverageUpright;

        [Header("Facing Target")]
        [SerializeField]
        private bool CurrentFacingTarget;
        [SerializeField]
        private bool AverageFacingTarget;

        private void Awake()
        {
            text = GetComponent<TextMeshProUGUI>();
        }

        #region UpdateDebugText
        private void UpdateAlbertDebugText(int index = 0)
        {
            var alberts = FightingAIDevDebug.Instance.specificRoomController.alberts;

            // An index at or past Count means the agent is not in the list (Count 2 allows only 0
            // and 1), and the label is left empty for this frame.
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
            // Assigning here instead of appending rebuilds the label from scratch. The header is
            // followed by a blank line, because AddSectionTitle already ends with a newline.
            text.text = $"{FightingAIDevDebug.AddSectionTitle($"{name} {index}'s Custom Data")}\n";

            var agentHandler = agents[index].GetComponentInChildren<FightingHandler>();
            // Without a FightingHandler only the header stays; the environment text below is
            // skipped too, because this return comes first.
            if (agentHandler == null)
                return;

            // The readings are appended in a fixed order (update counter, performance, touching
            // ground, upright, facing target), with current before average in each pair.
            if (UpdateCounter)
                text.text += agentHandler.agentCustomDataTracker.GetUpdateCounterAsString();

            if (CurrentPerformance)
                text.text += agentHandler.agentCustomDataTracker.GetCustomDataAsString_Current_Performance();
            if (AveragePerformance)
                text.text += agentHandler.agentCustomDataTracker.GetCustomDataAsString_Average_Performance();

            if (CurrentTouchingGround)
                text.text += agentHandler.agentCustomDataTracker.GetCustomDataAsString_Current_TouchingGround();
            if (AverageTouchingGround)
                text.text += agentHandler.agentCustomDataTracker.GetCustomDataAsString_Average_TouchingGround();

            if (CurrentUpright)
                text.text += agentHandler.agentCustomDataTracker.GetCustomDataAsString_Current_Upright();
            if (AverageUpright)
                text.text += agentHandler.agentCustomDataTracker.GetCustomDataAsString_Average_Upright();

            if (CurrentFacingTarget)
                text.text += agentHandler.agentCustomDataTracker.GetCustomDataAsString_Current_FacingTarget();
            if (AverageFacingTarget)
                text.text += agentHandler.agentCustomDataTracker.GetCustomDataAsString_Average_FacingTarget();

            // The environment tracker text is always added once a handler is found, whatever the
            // toggles say.
            text.text += FightingAIDevDebug.Instance.specificRoomController.environmentCustomDataTracker.GetCustomDataAsString();
        }

        public void UpdateDebugText(int agentIndex = 0, bool showDebug = true)
        {
            // Clearing before the toggle check means a disabled panel shows a blank label.
            text.text = "";

            if (!showDebug)
                return;

            // With 2 Alberts and 3 Kais, agentIndex 7 gives 7 % 5 = 2. That is not below 2, so it
            // selects Kai 2 - 2 = 0. A zero total would divide by zero, so the caller returns
            // early when both lists are empty.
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
