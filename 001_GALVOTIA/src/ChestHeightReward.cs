/*
 * Rewards chest height above the rig root every physics step, clamped at zero; a chest at 0.8
 * earns 0.04 per step.
 */
using UnityEngine;

public class ChestHeightReward : RewardModule
{
    [Header("Rewards")]
    [SerializeField] private float rewardChestHeight = .05f;

    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
        float chestHeight = a.GetHandlerOfType<ChestHandler>().ChestHeight;

        if (chestHeight < 0)
        {
            chestHeight = 0;
        }

        AddReward(a, rewardChestHeight * chestHeight);
    }
}
