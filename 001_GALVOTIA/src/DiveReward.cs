/*
 * Pays out only while DiveHandler reports a dive: each physics step adds height above 3.5 local
 * units if the chest is stable, and each observation adds any progress made toward the target.
 */
using UnityEngine;

public class DiveReward : RewardModule
{
    [Header("Rewards")]
    [SerializeField] private float rewardDiveMovement = 10;
    [SerializeField] private float rewardDiveHeight = 1;

    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
        if (!a.GetHandlerOfType<DiveHandler>().IsDiving) { return; }

        ChestHandler ch = a.GetHandlerOfType<ChestHandler>();
        // At a local y of 5 the height is 1.5, which gives 1.5 per step at the default rate.
        float height = a.transform.localPosition.y - 3.5f;
        if (height < 0)
        {
            height = 0;
        }
        if (ch.IsStable)
        {
            AddReward(a, height * rewardDiveHeight);
        }
    }

    protected override void RewardObservation(GALVOTIAAgentController a)
    {
        TargetHandler th = a.GetHandlerOfType<TargetHandler>();
        DiveHandler dh = a.GetHandlerOfType<DiveHandler>();

        float diff = th.TargetDistanceDifference;

        if (dh.IsDiving)
        {
            // Moving away earns nothing rather than a penalty, while moving 0.2 closer earns 2.
            if (diff < 0)
            {
                diff = 0;
            }
            AddReward(a, diff * rewardDiveMovement);
        }
    }
}
