/*
 * Each physics step pays 0.01 when this agent is standing and its opponent is not, or, failing
 * that, when it is stable and the opponent is not.
 */
using UnityEngine;

public class BoxingReward : RewardModule
{
    [SerializeField] private float rewardTickWin = .01f;

    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
        ChestHandler opponentChest = a.GetHandlerOfType<BoxingHandler>().Opponent.GetHandlerOfType<ChestHandler>();
        ChestHandler chest = a.GetHandlerOfType<ChestHandler>();

        if (chest.IsStanding && !opponentChest.IsStanding)
        {
            AddReward(a, rewardTickWin);
        }
        else if (chest.IsStable && !opponentChest.IsStable)
        {
            AddReward(a, rewardTickWin);
        }
    }
}
