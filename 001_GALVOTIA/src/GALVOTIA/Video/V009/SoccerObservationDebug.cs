/*
 * Renders one agent's observations into a TextMeshPro label. UpdateDebugText wraps the requested
 * index over the room's Alberts followed by its Kais. It then fills the text with that agent's
 * SoccerHandler observations, followed by its Albert- or Kai-specific handler observations.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace GALVOTIA.Video.V009
{
    public class SoccerObservationDebug : MonoBehaviour
    {
        /// <summary>
        /// Assigned by AIDevDebug in its Awake, and must be set before UpdateDebugText runs.
        /// </summary>
        [HideInInspector] public SoccerRoom soccerRoom;
        
        private TextMeshProUGUI text;

        private void Awake()
        {
            text = GetComponent<TextMeshProUGUI>();
        }

        /// <summary>
        /// Assigns the title rather than appending it, replacing the cleared text, and an index
        /// past the list leaves the panel empty. An agent without a SoccerHandler also gets no
        /// role-specific section.
        /// </summary>
        private void UpdateAlbertDebugText(int index = 0)
        {
            List<GALVOTIAAgentController> alberts = soccerRoom.alberts;
            if (alberts.Count < index + 1)
                return;
            
            text.text = $"{AIDevDebug.AddSectionTitle($"Albert {index}" + "'s Observations")}" + "\n";
            
            SoccerHandler soccerHandler = alberts[index].GetComponentInChildren<SoccerHandler>();
            if (soccerHandler == null) return;
            text.text += $"{soccerHandler.GetObservationsAsString()}";
            text.text += $"\n";

            AlbertHandler albertHandler = alberts[index].GetComponentInChildren<AlbertHandler>();
            if (albertHandler == null) return;
            text.text += $"{albertHandler.GetObservationsAsString()}";
        }

        private void UpdateKaiDebugText(int index = 0)
        {
            List<GALVOTIAAgentController> kais = soccerRoom.kais;
            if (kais.Count < index + 1)
                return;
            
            text.text = $"{AIDevDebug.AddSectionTitle($"Kai {index}" + "'s Observations")}" + "\n";            

            SoccerHandler soccerHandler = kais[index].GetComponentInChildren<SoccerHandler>();
            if (soccerHandler == null) return;
            text.text += $"{soccerHandler.GetObservationsAsString()}";
            text.text += $"\n";
            
            KaiHandler kaiHandler = kais[index].GetComponentInChildren<KaiHandler>();
            if (kaiHandler == null) return;
            text.text += $"{kaiHandler.GetObservationsAsString()}";
        }
        
        /// <summary>
        /// Indices run over Alberts, then Kais: with 2 Alberts and 3 Kais, agentIndex 7 gives 7 % 5
        /// = 2, which is past the Alberts, so Kai 0 is shown.
        /// </summary>
        public void UpdateDebugText(int agentIndex = 0, bool showDebug = true)
        {
            // Cleared first, so a hidden panel shows nothing rather than stale text.
            text.text = $"";

            if (showDebug == false)
                return;
            
            var totalAgentCounter = soccerRoom.alberts.Count + soccerRoom.kais.Count;
            var desiredIndex = agentIndex % totalAgentCounter;

            if (desiredIndex < soccerRoom.alberts.Count) {
                UpdateAlbertDebugText(desiredIndex);
                return;
            }
            
            else if (desiredIndex < soccerRoom.alberts.Count + soccerRoom.kais.Count) {
                // Because the modulo keeps desiredIndex below the total, this branch covers every
                // index that is not an Albert.
                UpdateKaiDebugText(desiredIndex - soccerRoom.alberts.Count);
            }
            
        }
    }
}
