using UnityEngine;

/// <summary>
/// Turns accumulated hit force into reward, then clears it so each hit pays once.
/// </summary>
public class HitForceReward : RewardModule
{
    [SerializeField] private float rewardHitForce = .01f;
    private float totalRewardHitForce;

    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
        BoxingHandler BH = a.GetHandlerOfType<BoxingHandler>();
        // Force 500 with 0.01 gives 0.05.
        float reward = BH.currentHitForce * rewardHitForce / 100;
        AddReward(a, reward);
        BH.cumulativeReward += reward;
        BH.currentHitForce = 0;
    }
}
