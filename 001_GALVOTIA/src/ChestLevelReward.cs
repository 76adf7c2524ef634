using UnityEngine;

/// <summary>
/// Penalty that grows with chest pitch error.
/// </summary>
public class ChestLevelReward : RewardModule
{
    [Header("Rewards")]
    [SerializeField] private float rewardChestLevel = -.01f;

    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
        ChestHandler ChestHandler = a.GetHandlerOfType<ChestHandler>();
        // The error is divided by 10, so 20 degrees off with -0.01 gives -0.02 per step.
        float reward = rewardChestLevel * (Mathf.Abs(ChestHandler.ChestRotation[0] - ChestHandler.GoalChestXRot) / 10);
        AddReward(a, reward);
    }
}
