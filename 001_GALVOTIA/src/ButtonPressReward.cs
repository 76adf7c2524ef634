using UnityEngine;

/// <summary>
/// Pays rewardButtonPress to the agent named in the target event.
/// </summary>
public class ButtonPressReward : RewardModule
{
    [Header("Rewards")]
    /// <summary>
    /// Reward an agent gets for hitting a Target.
    /// </summary>
    [SerializeField] private float rewardButtonPress = 10;

    private readonly System.Collections.Generic.HashSet<GALVOTIAAgentController> subscribedAgents = new();

    /// <summary>
    /// Listens to the agent's room for target hits from its first physics step in a room on, once
    /// per agent (the first episode begins before the agent knows its room).
    /// </summary>
    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
        if (a.roomController && subscribedAgents.Add(a))
            a.roomController.AgentEventSubscribe<TargetEventData>(data => OnTargetHit(a, data));
    }

    private void OnTargetHit(GALVOTIAAgentController a, AgentEventData data)
    {
        var targetData = data as TargetEventData;
        // Catches null and wrong types alike, since the is check fails for both.
        if (!(data is TargetEventData))
        {
            Debug.Log("Target Event Data is null!");
            return;
        }

        if (targetData.AgentName == a.AgentName)
        {
            // Calls the agent directly instead of the module's AddReward.
            a.AddReward(rewardButtonPress);
        }
    }
}
