/*
 * Shows one agent's observations in a TextMeshPro label. UpdateDebugText clears the text and stops
 * there when debug is hidden. Otherwise it takes an agent from the room held by the shared
 * v015AIDevDebug instance and writes a section title. If the toggle is on, it adds the
 * observations from that agent's SquidGameHandler.
 */
using UnityEngine;
using TMPro;

namespace GALVOTIA.Video.V015{
public class v015ObservationDebug : MonoBehaviour
{
    private TextMeshProUGUI text;

    [Header("Agent Observation")]
    [SerializeField] private bool AgentObservations;

    void Awake()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    private void UpdateAgentDebugText(GALVOTIAAgentController agent, int index)
    {
        text.text = v015AIDevDebug.AddSectionTitle($"{agent.AgentName} {index}'s Observations") + "\n";
        SquidGameHandler squid = agent.GetComponentInChildren<SquidGameHandler>();

        // An agent without a SquidGameHandler keeps only the title, without the trailing blank
        // line.
        if (squid == null)
        {
            return;
        }

        if(AgentObservations)
        {
            text.text += squid.GetObservationsAsString();
        }
        
        text.text += "\n";
    }

    public void UpdateDebugText(int agentIndex = 0, bool showDebug = true)
    {
        text.text = "";

        if (!showDebug)
        {
            return;
        }

        int currIndex = agentIndex % v015AIDevDebug.NumAgents();
        currIndex = 0;
            
        GALVOTIAAgentController agent = v015AIDevDebug.Instance.specificRoomController.Agents[currIndex];

        UpdateAgentDebugText(agent, currIndex);
        
    }

}
}
