/*
 * Penalizes chest pitch away from the goal each physics step in 10° units; at 5° with a goal of
 * -15°, the 20° gap costs 0.02.
 */
using UnityEngine;

public class ChestLevelReward : RewardModule
{
    [Header("Rewards")]
    [SerializeField] private float rewardChestLevel = -.01f;

    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
        ChestHandler chestHandler = a.GetHandlerOfType<ChestHandler>();
        float reward = rewardChestLevel * (Mathf.Abs(chestHandler.ChestRotation[0] - chestHandler.GoalChestXRot) / 10);
        AddReward(a, reward);
    }
}
