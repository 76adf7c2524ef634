/*
 * Holds hand and limb hit penalties and totals, but its physics-step hook is empty, so it adds no
 * reward.
 */
using GALVOTIA.Agent.Humanoid;
using UnityEngine;

[System.Serializable]
public class SegmentHitReward : RewardModule
{
    [Header("Rewards")]
    [SerializeField] private float rewardHandHit = -0.02f;
    [SerializeField] private float rewardLimbHit = -0.02f;

    private float totalRewardHandHit = 0;
    private float totalRewardLimbHit = 0;
    private AgentRigHumanoid rig;

    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
    }
}
