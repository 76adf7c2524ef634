using UnityEngine;

/// <summary>
/// One reward rule of a RewardProfile. Subclasses override the hooks they need; each hook is empty
/// by default. The profile calls the hooks through CallReward for every agent it serves, so one
/// module instance can serve several agents.
/// </summary>
public abstract class RewardModule : ScriptableObject
{
    /// <summary>
    /// The name a reward is reported under when AddReward is given none.
    /// </summary>
    public const string DefaultRewardName = "Default";

    /// <summary>
    /// Runs the hook that matches the call type. TOTAL has no hook and does nothing.
    /// </summary>
    /// <param name="callType">Which point of the run the reward is evaluated at.</param>
    /// <param name="a">The agent to reward.</param>
    /// <param name="data">The segment action, for SEGMENT_ACTION only.</param>
    public void CallReward(RewardCallType callType, GALVOTIAAgentController a, ActionData data = default)
    {
        switch (callType)
        {
            case RewardCallType.ATTEMPT_START:
                RewardAttemptStart(a);
                break;
            case RewardCallType.FIXED_UPDATE:
                RewardFixedUpdate(a);
                break;
            case RewardCallType.OBSERVATION:
                RewardObservation(a);
                break;
            case RewardCallType.ATTEMPT_END:
                RewardAttemptEnd(a);
                break;
            case RewardCallType.AGENT_END:
                RewardAgentEnd(a);
                break;
            case RewardCallType.SEGMENT_ACTION:
                RewardSegmentAction(a, data);
                break;
        }
    }

    #region Hooks

    /// <summary>
    /// At the start of each episode.
    /// </summary>
    protected virtual void RewardAttemptStart(GALVOTIAAgentController a) { }

    /// <summary>
    /// Every physics step once the first episode has begun.
    /// </summary>
    protected virtual void RewardFixedUpdate(GALVOTIAAgentController a) { }

    /// <summary>
    /// Each time the agent collects observations.
    /// </summary>
    protected virtual void RewardObservation(GALVOTIAAgentController a) { }

    /// <summary>
    /// When the episode ends, before the agent is reset.
    /// </summary>
    protected virtual void RewardAttemptEnd(GALVOTIAAgentController a) { }

    /// <summary>
    /// When the agent is killed.
    /// </summary>
    protected virtual void RewardAgentEnd(GALVOTIAAgentController a) { }

    /// <summary>
    /// For one body segment's action.
    /// </summary>
    protected virtual void RewardSegmentAction(GALVOTIAAgentController a, ActionData data) { }

    #endregion

    /// <summary>
    /// Gives the agent the reward and records it in the agent's report for this module under the
    /// name, where totals and the stats sent at episode end pick it up. Nothing is given while the
    /// agent's rewards are stifled.
    /// </summary>
    protected void AddReward(GALVOTIAAgentController a, float reward, string name = DefaultRewardName)
    {
        if (a.StifleReward)
            return;

        a.AddTrackedReward(reward);
        a.AddRewardReport(new RewardReport(name, reward), this);
    }
}
