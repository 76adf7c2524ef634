using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The sub-rewards of one reward module by name, and their total. The default value is an empty
/// report with a total of 0, so it can be added to like any other.
/// </summary>
public struct RewardReport
{
    private static readonly IReadOnlyDictionary<string, float> EmptyDict = new Dictionary<string, float>();

    private Dictionary<string, float> rewardDict;

    /// <summary>
    /// A report of a single named reward.
    /// </summary>
    public RewardReport(string rewardName, float reward)
    {
        rewardDict = new Dictionary<string, float> { [rewardName] = reward };
        TotalReward = reward;
    }

    /// <summary>
    /// Sum of all sub-rewards.
    /// </summary>
    public float TotalReward { get; private set; }

    /// <summary>
    /// Sub-reward sums by name. Indexing a name that was never reported throws
    /// KeyNotFoundException.
    /// </summary>
    public IReadOnlyDictionary<string, float> RewardDict => rewardDict ?? EmptyDict;

    /// <summary>
    /// Merges two reports into a new one: sub-rewards of the same name are summed, and so are the
    /// totals. Neither operand is changed.
    /// </summary>
    public static RewardReport operator +(RewardReport a, RewardReport b)
    {
        var merged = new Dictionary<string, float>();
        foreach (var pair in a.RewardDict.Concat(b.RewardDict))
        {
            merged.TryGetValue(pair.Key, out var sum);
            merged[pair.Key] = sum + pair.Value;
        }

        return new RewardReport
        {
            rewardDict = merged,
            TotalReward = a.TotalReward + b.TotalReward
        };
    }

    /// <summary>
    /// Logs the total, then each sub-reward on its own line.
    /// </summary>
    public void Log()
    {
        var lines = RewardDict.Select(pair => $"{pair.Key}: {pair.Value}");
        Debug.Log($"Reward Total: {TotalReward}\n" + string.Join("\n", lines));
    }
}
