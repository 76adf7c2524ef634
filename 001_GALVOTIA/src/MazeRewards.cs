using UnityEngine;

/// <summary>
/// Adds reward for the target hit, for closeness at episode end, and for each new unit grid tile
/// the agent reaches.
/// </summary>
public class MazeRewards : RewardModule
{
    [Header("Rewards")]
    [SerializeField] private float rewardTargetHit = 10f;
    [SerializeField] private float rewardExploration = 0.1f;
    [SerializeField] private float rewardCloseToTarget = 20f;
    private readonly System.Collections.Generic.HashSet<GALVOTIAAgentController> subscribedAgents = new();

    private void OnTargetHit(GALVOTIAAgentController a, AgentEventData data)
    {
        Debug.Log("Target reward: " + rewardTargetHit.ToString());
        a.AddReward(rewardTargetHit);
    }

    /// <summary>
    /// Listens to the agent's room for target hits from its first attempt in a room on, once per
    /// agent.
    /// </summary>
    protected override void RewardAttemptStart(GALVOTIAAgentController a)
    {
        if (a.roomController && subscribedAgents.Add(a))
            a.roomController.AgentEventSubscribe<TargetEventData>(data => OnTargetHit(a, data));
    }

    protected override void RewardAttemptEnd(GALVOTIAAgentController a) => EpisodeEndReward(a);

    public void EpisodeEndReward(GALVOTIAAgentController a)
    {
        // The reward is inversely proportional to the distance from the first target, e.g. 20 / 4
        // units = 5. It grows without bound as the distance approaches zero, and a distance of
        // exactly zero divides by zero.
        var r = rewardCloseToTarget / Vector3.Distance(a.transform.localPosition, a.roomController.Targets[0].transform.localPosition);
        AddReward(a, r, "Default");
    }

    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
        // Reward exploration
        Vector3 localPosition = a.roomController.transform.InverseTransformPoint(a.transform.position);
        // Calculate grid coordinates from local position
        int x = Mathf.FloorToInt(localPosition.x);
        int z = Mathf.FloorToInt(localPosition.z);
        // Tiles are one unit square in room-local space, so floor(2.7, -0.3) gives tile (2, -1).
        Vector2Int tile = new Vector2Int(x, z);

        // Check if the agent has visited this tile
        if (!a.GetHandlerOfType<MazeHandler>().tilesExplored.ContainsKey(tile))
        {
            // Each tile pays out only once per tile set, so the exploration reward cannot be
            // farmed by revisiting.
            a.GetHandlerOfType<MazeHandler>().tilesExplored[tile] = true; // Mark the tile as visited
            AddReward(a, rewardExploration, "Default"); // Adjust reward
        }
    }
}
