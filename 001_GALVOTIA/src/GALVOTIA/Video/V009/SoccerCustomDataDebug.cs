using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace GALVOTIA.Video.V009
{
    /// <summary>
    /// Shows the room's match statistics followed by the selected agent's custom data.
    /// </summary>
    public class SoccerCustomDataDebug : MonoBehaviour
    {
        [HideInInspector] public SoccerRoom soccerRoom;
        
        private TextMeshProUGUI text;

        private void Awake()
        {
            text = GetComponent<TextMeshProUGUI>();
        }

        private void UpdateAgentDebugText(List<GALVOTIAAgentController> agents, string teamName, int index)
        {
            if (agents.Count < index + 1)
                return;

            text.text += $"{AIDevDebug.AddSectionTitle($"{teamName} {index}" + "'s Custom Data")}";
            
            SoccerHandler soccerHandler = agents[index].GetComponentInChildren<SoccerHandler>();
            if (soccerHandler == null || soccerHandler.soccerAgentCustomDataTracker == null) return;
            text.text += $"{soccerHandler.soccerAgentCustomDataTracker.GetCustomDataAsString()}\n";
        }

        public void UpdateDebugText(int agentIndex = 0, bool showDebug = true)
        {
            text.text = $"";

            if (showDebug == false)
                return;

            // Match statistics of the room come first.
            if (soccerRoom.soccerEnvironmentCustomDataTracker != null)
            {
                text.text += $"{soccerRoom.soccerEnvironmentCustomDataTracker.GetCustomDataAsString()}";
            }

            // Same ordering as the observation and reward panels, so one index selects the same
            // agent in all three.
            var totalAgentCounter = soccerRoom.alberts.Count + soccerRoom.kais.Count;
            var desiredIndex = agentIndex % totalAgentCounter;

            if (desiredIndex < soccerRoom.alberts.Count) {
                UpdateAgentDebugText(soccerRoom.alberts, "Albert", desiredIndex);
            }
            else {
                UpdateAgentDebugText(soccerRoom.kais, "Kai", desiredIndex - soccerRoom.alberts.Count);
            }
        }
    }
}
