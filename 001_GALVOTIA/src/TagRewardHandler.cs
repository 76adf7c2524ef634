/*
 * Marks its agent as the catcher when the agent also has a TagCatcherHandler, and as the runner
 * otherwise, setting rewardMultiplier to -1 or 1 to match. Each attempt start clears curRewards
 * and numGrabsToReward.
 */
using UnityEngine;
using GALVOTIA;

public class TagRewardHandler : AgentHandler
{
    public bool isRunner;

    public float curRewards;
    [HideInInspector]
    public float rewardMultiplier;
    public int numGrabsToReward; //you know what? I'm making this editable so we can test out numbers
    
    public override int GetPriority() { return 0; }

    public override void Initialize(GALVOTIAAgentController a)
    {
        base.Initialize(a);
        if (a.GetHandlerOfType<TagCatcherHandler>())
        {
            isRunner = false;
            rewardMultiplier = -1;
        }
        else
        {
            isRunner = true;
            rewardMultiplier = 1;
        }
    }

    public override void HandleAttemptStart()
    {
        curRewards = 0;
        numGrabsToReward = 0;
    }
}
