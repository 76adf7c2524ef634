/*
 * Adds -0.01 each physics step while the chest is low enough to count as not stable.
 */
using UnityEngine;

public class GroundedReward : RewardModule
{
    [SerializeField] private float rewardGrounded = -.01f;

    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
        if (!a.GetHandlerOfType<ChestHandler>().IsStable)
        {
            AddReward(a, rewardGrounded);
        }
    }
}
