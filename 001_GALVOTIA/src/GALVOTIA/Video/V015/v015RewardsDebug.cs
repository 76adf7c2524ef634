/*
 * Shows one agent's rewards in a TextMeshPro label. UpdateDebugText clears the text and stops
 * there when debug is hidden. Otherwise it takes an agent from the room held by the shared
 * v015AIDevDebug instance. It appends a section title and the agent's cumulative reward. Through
 * the agent's SquidGameHandler and the inspector toggles, it then adds this episode's rewards,
 * sorted largest first if chosen, and the last episode's rewards.
 */
using UnityEngine;
using TMPro;

namespace GALVOTIA.Video.V015{
public class v015RewardsDebug : MonoBehaviour
{
    private TextMeshProUGUI text;

    [Header("Rewards")]
    [SerializeField] private bool CurrentEpisodeRewards;
    [SerializeField] private bool LastEpisodeRewards;
    [SerializeField] private bool MeanRewards;

    [Header("Reward Display Options")]
    [SerializeField] private bool SortedBiggestFirst;

    void Awake()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    private void UpdateAgentDebugText(GALVOTIAAgentController agent, int index)
    {
        text.text += Video.V012.FightingAIDevDebug.AddSectionTitle($"{name} {index}'s Reward");
        text.text += $"Cumulative Reward: {agent.GetCumulativeReward()}\n";

        SquidGameHandler squid = agent.GetComponentInChildren<SquidGameHandler>();

        // Without a SquidGameHandler, only the title and the cumulative reward are shown.
        if (squid == null)
        {
            return;
        }

        if(CurrentEpisodeRewards)
        {
            text.text += squid.GetRewardsAsString(SortedBiggestFirst);
        }

        if(LastEpisodeRewards)
        {
            text.text += squid.GetLastEpisodeRewardsAsString();
        }
        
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
