/*
 * Overrides three RoomController hooks, each only calling the base, so kill, attempt-end and timer
 * behaviour stay exactly the base ones.
 */
using UnityEngine;

public class AgentVsAgentRoomController : RoomController
{
    public override void AgentKilledHandler(GALVOTIAAgentController agent)
    {
        base.AgentKilledHandler(agent);
    }

    public override bool CheckIfAttemptOver()
    {
        return base.CheckIfAttemptOver();
    }

    protected override void OnTimerFinished()
    {
        base.OnTimerFinished();
    }
}
