/*
 * Holds a feet-distance rate and totals, but its physics-step hook is empty, so it adds no reward.
 */
using UnityEngine;
using GALVOTIA.Agent.Humanoid;

public class FeetDistanceReward : RewardModule
{
    [Header("Rewards")]
    [SerializeField] private float rewardFeetDistance = .03f;

    private float totalRewardFeetDistance = 0;
    private AgentRigHumanoid rig;

    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
    }
}
