/*
 * On each call, gives an agent with a humanoid rig 0.002 reward for being upright and 0.002 for
 * being grounded, so 0.004 when both hold. Agents with other rigs get nothing.
 */
using GALVOTIA.Agent.Humanoid;
using UnityEngine;

public class TestHumanoidRewards : RewardModule
{
    private AgentRigHumanoid rig;

    protected override void RewardFixedUpdate(GALVOTIAAgentController a)
    {
        AgentRigHumanoid agentRig = a.Rig as AgentRigHumanoid;
        if (agentRig != null)
        {
            // 0.866 is cos 30°: the main limbs are upright within about 30 degrees on average.
            if (agentRig.IsUpright(0.866f))
            {
                AddReward(a, 0.002f, "Upright");
            }
            if (agentRig.IsGrounded)
            {
                AddReward(a, 0.002f, "Grounded");
            }
        }
    }
}
