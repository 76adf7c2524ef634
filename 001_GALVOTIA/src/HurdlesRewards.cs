/*
 * Rewards a humanoid agent each physics step for moving along world +X, scaled by how far its head
 * faces that way. Dead agents, non-humanoid rigs, the first 0.04 seconds and poses that fail the
 * upright check earn nothing.
 */
using GALVOTIA.Agent;
using GALVOTIA.Agent.Humanoid;
using UnityEngine;

public class HurdlesRewards : RewardModule
{
    [Header("Rewards")]
    [SerializeField] private float rewardPerTile = 1.0f;
    [SerializeField] private float rewardAbruptMovement = -0.05f;
    [SerializeField] private float rewardLimbFatigue;
    [SerializeField] private float rewardMovement = 2.0f;
    [SerializeField] private float rewardLimbHit;
    [SerializeField] private float rewardChestUp = 0.1f;

    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
        if (a.isDead) return;

        var rig = a.Rig as AgentRigHumanoid;
        if (rig == null) return;

        float computedReward = rewardPerTile * Vector3.Dot(rig.AvgPositionChange, Vector3.right);

        Vector3 headForward = rig.GetLimbOfType(LimbType.Head).transform.forward;
        headForward.y = 0f;
        // Maps the dot product from [-1, 1] to [0, 1]: a head facing +X gives 1, sideways gives
        // 0.5 and backwards gives 0. A tilted head leaves a shorter flattened vector, which pulls
        // the factor toward 0.5.
        float dotForward = (Vector3.Dot(Vector3.right, headForward) + 1.0f) * 0.5f;
        float finalReward = computedReward * dotForward;

        if (a.roomController.TimeElapsed > 0.04f && rig.IsUpright(0.866f))
            AddReward(a, finalReward, "Forward Movement");
    }

    protected override void RewardAttemptEnd(GALVOTIAAgentController a) { }
}
