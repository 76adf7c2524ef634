using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene-wide holder of the reward profiles: each agent gets the profile listed under its agent
/// name. It must exist before agents are enabled, since ML-Agents initializes an agent as it is
/// enabled and the agent then asks for its profile.
/// </summary>
public class RewardManager : MonoBehaviour
{
    /// <summary>
    /// One entry of the profile list: the profile used by agents with this agent name.
    /// </summary>
    [Serializable]
    public class AgentRewardProfile
    {
        public string agentName;
        public RewardProfile rewardProfile;
    }

    private static RewardManager _instance;

    /// <summary>
    /// Set in Awake. Read earlier, or after the instance was destroyed, the scene is searched. Null
    /// only when the scene has no RewardManager.
    /// </summary>
    public static RewardManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<RewardManager>();
            return _instance;
        }
    }

    [Tooltip("Turns off all handler calls, reward hooks and episode ends of the agents, for debugging.")]
    public bool BypassRewardsForDebug;

    [Tooltip("The reward profile of each agent name.")]
    public List<AgentRewardProfile> rewardProfiles = new();

    /// <summary>
    /// True once Initialize has run. The room and each agent initialize the manager if it is not
    /// yet.
    /// </summary>
    public bool Initialized { get; private set; }

    private void Awake()
    {
        _instance = this;
    }

    private void OnDestroy()
    {
        if (_instance == this)
            _instance = null;
    }

    /// <summary>
    /// Checks the profile list, warning about entries without a profile and agent names listed
    /// twice (the first entry of a name is the one used).
    /// </summary>
    public void Initialize()
    {
        var seenNames = new HashSet<string>();
        foreach (var entry in rewardProfiles)
        {
            if (entry == null)
                continue;

            if (!entry.rewardProfile)
                Debug.LogWarning($"RewardManager: no reward profile set for agent name '{entry.agentName}'.", this);

            if (!seenNames.Add(entry.agentName))
                Debug.LogWarning($"RewardManager: agent name '{entry.agentName}' is listed more than once; the first entry is used.", this);
        }

        Initialized = true;
    }

    /// <summary>
    /// The profile of the first entry whose agent name equals the given one exactly, or null when
    /// none does. The list is read on every call, so changes to it take effect at once.
    /// </summary>
    public RewardProfile GetRewardProfile(string agentName)
    {
        foreach (var entry in rewardProfiles)
        {
            if (entry != null && entry.agentName == agentName)
                return entry.rewardProfile;
        }

        return null;
    }
}
