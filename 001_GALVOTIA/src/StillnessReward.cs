/*
 * Applies -5 each physics step while the chest's speed, as last sampled at observation time, is
 * under 1 unit per second.
 */
using UnityEngine;
using MoreMountains.Tools;

public class StillnessReward : RewardModule
{
    [SerializeField] private float rewardStillness = -5f;
    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
        var vel = a.GetHandlerOfType<ChestHandler>().ChestVelocity;
        if (vel.magnitude < 1)
        {
            AddReward(a, rewardStillness);
        }
    }
}
