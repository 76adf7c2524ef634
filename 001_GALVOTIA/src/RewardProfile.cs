using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The reward modules of one kind of agent (RewardManager maps agent names to profiles). Each hook
/// runs the matching hook of every module, in list order.
/// </summary>
public class RewardProfile : ScriptableObject
{
    [Tooltip("Modules in the order their rewards are evaluated.")]
    public List<RewardModule> rewardModules = new();

    public void RewardAttemptStart(GALVOTIAAgentController a) => CallModules(RewardCallType.ATTEMPT_START, a);

    public void RewardFixedUpdate(GALVOTIAAgentController a) => CallModules(RewardCallType.FIXED_UPDATE, a);

    public void RewardObservation(GALVOTIAAgentController a) => CallModules(RewardCallType.OBSERVATION, a);

    public void RewardAttemptEnd(GALVOTIAAgentController a) => CallModules(RewardCallType.ATTEMPT_END, a);

    public void RewardAgentEnd(GALVOTIAAgentController a) => CallModules(RewardCallType.AGENT_END, a);

    /// <summary>
    /// Empty slots of the list are skipped.
    /// </summary>
    private void CallModules(RewardCallType callType, GALVOTIAAgentController a)
    {
        foreach (var module in rewardModules)
        {
            if (module)
                module.CallReward(callType, a);
        }
    }
}
