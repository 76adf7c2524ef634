using UnityEngine;

/// <summary>
/// Pays rewardTickWin each physics step the agent is up while the opponent is down.
/// </summary>
public class BoxingReward : RewardModule
{
    [SerializeField] private float rewardTickWin = .01f;

    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
        ChestHandler op_ch = a.GetHandlerOfType<BoxingHandler>().Opponent.GetHandlerOfType<ChestHandler>();
        ChestHandler ch = a.GetHandlerOfType<ChestHandler>();

        // Standing beats a fallen opponent; otherwise being stable beats one on the ground. At
        // most one tick per step.
        if (ch.IsStanding && !op_ch.IsStanding)
        {
            AddReward(a, rewardTickWin);
        }
        else if (ch.IsStable && !op_ch.IsStable)
        {
            AddReward(a, rewardTickWin);
        }
    }
}
