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
    }

    /// <summary>
    /// Handlers register as the agents initialize, which ends after Start, so they are looked up
    /// here.
    /// </summary>
    protected override void LateInitialize()
    {
        chestHandler = Agents[0].GetHandlerOfType<ChestHandler>();
        base.LateInitialize();
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // Check if can reset
        if (HasInitialized && chestHandler.TimeOnGround > chestHandler.TimeGroundedToReset)
        {
            Helper.ResetAttempt();
        }
    }
}
