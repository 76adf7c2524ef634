using System;

/// <summary>
/// Single-agent room with a fixed timer that resets after too long on the ground.
/// </summary>
public class OneAgentFixedTime : RoomController
{
    private ChestHandler chestHandler;

    protected override void Start()
    {
        base.Start();
        // The count check runs after base.Start.
        if (Agents.Count != 1)
        {
            throw new Exception("OneAgentFixedTime is designed for one Agent!");
        }
        chestHandler = Agents[0].GetHandlerOfType<ChestHandler>();
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // Check if can reset
        if (chestHandler.TimeOnGround > chestHandler.TimeGroundedToReset)
        {
            Helper.ResetAttempt();
        }
    }
}
