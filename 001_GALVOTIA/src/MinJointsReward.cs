/*
 * For every segment action, a strength prediction with magnitude at most 0.01 earns 0.15, and one
 * of at least 0.9 costs 0.15. Values in between add nothing, so 0.005 earns the reward and -0.95
 * pays the penalty.
 */
using UnityEngine;

public class MinJointsReward : RewardModule
{
    [Header("Rewards")]
    [SerializeField] private float rewardMinJoints = 0.15f;

    [Header("Parameters")]
    [SerializeField] private float minStrength = 0.01f;
    [SerializeField] private float maxStrength = 0.9f;

    protected override void RewardSegmentAction(GALVOTIAAgentController a, ActionData actionData)
    {
        if (Mathf.Abs(actionData.strengthPred) <= minStrength)
        {
            AddReward(a, rewardMinJoints);
        }

        if (Mathf.Abs(actionData.strengthPred) >= maxStrength)
        {
            AddReward(a, -rewardMinJoints);
        }
    }
}
