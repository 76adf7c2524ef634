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
