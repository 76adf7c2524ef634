/*
 * Each physics step turns the hit force gathered by BoxingHandler into reward, so a force of 500
 * gives 0.05. The reward is also added to the handler's round total, and the force is then
 * cleared.
 */
using UnityEngine;

public class HitForceReward : RewardModule
{
    [SerializeField] private float rewardHitForce = .01f;
    private float totalRewardHitForce;

    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
        BoxingHandler boxingHandler = a.GetHandlerOfType<BoxingHandler>();
        float reward = boxingHandler.currentHitForce * rewardHitForce / 100;
        AddReward(a, reward);
        boxingHandler.cumulativeReward += reward;
        boxingHandler.currentHitForce = 0;
    }
}
