/*
 * Its physics-step hook is empty, so it adds no reward.
 */
using UnityEngine;

public class FeetOffGroundReward : RewardModule
{
    [Header("Rewards")]
    [SerializeField] private float rewardFeetOffGround = -.01f;

    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
    }
}
