/*
 * Each observation penalizes the change in chest velocity since the previous observation; a change
 * of 2 costs 0.002.
 */
using UnityEngine;

public class AbruptMovementReward : RewardModule
{
    [Header("Rewards")]
    [SerializeField] private float rewardAbruptMovement = -.001f;

    protected override void RewardObservation(GALVOTIAAgentController a)
    {
        var chestHandler = a.GetHandlerOfType<ChestHandler>();
        AddReward(a, chestHandler.ChestVelocityDifference * rewardAbruptMovement);
    }
}
