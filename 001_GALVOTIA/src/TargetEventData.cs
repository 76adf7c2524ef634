/// <summary>
/// Event data naming the agent that hit a target, which ButtonPressReward compares to each agent;
/// the multiplier and index are stored but cannot be read.
/// </summary>
public class TargetEventData : AgentEventData
{
    public string AgentName { get; private set; } = "";
    private float RewardMultiplier { set { rewardMultiplier = value; } }
    private float rewardMultiplier = 1;
    private int Idx { set { idx = value; } }
    private int idx;

    public TargetEventData(float rewardMultiplier, int idx, string agentName)
    {
        this.RewardMultiplier = rewardMultiplier;
        this.Idx = idx;
        this.AgentName = agentName;
    }
}
