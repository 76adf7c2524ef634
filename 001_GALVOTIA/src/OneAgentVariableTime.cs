using System;
using UnityEngine;

/// <summary>
/// Single-agent room where each target hit adds addedTime.
/// </summary>
public class OneAgentVariableTime : RoomController
{
    private ChestHandler chestHandler;

    [Header("Custom Parameters")]
    [SerializeField] private float addedTime;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Not removed on disable, so re-enabling adds a second handler.
        OnTargetHit += HitATarget;
    }

    protected override void Start()
    {
        base.Start();
        if (Agents.Count != 1)
        {
            throw new Exception("OneAgentVariableTime is designed for one Agent!");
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

    public void HitATarget()
    {
        timerTimeRemaining += addedTime;
    }
}
