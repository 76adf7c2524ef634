/*
 * Single-agent room that moves its target after each hit and refills the timer in proportion to
 * the distance the agent must travel. Each attempt start returns the target to its starting point
 * and sets seconds per unit of distance from the full timer. Each hit moves the target to the
 * world origin and sets the new time, and the attempt also resets once the agent has been down too
 * long.
 */
using System;
using UnityEngine;

public class MovementRoom : RoomController
{
    private ChestHandler chestHandler;
    private GALVOTIAAgentController agent;

    [SerializeField] private Transform targetHolder;
    [SerializeField] private float timeToTurn;
    private Vector3 targetInitialPosition;
    private float initialTargetDistance;
    private float timePerTargetDistance;

    protected override void OnEnable()
    {
        base.OnEnable();
        // At each attempt start, the first one included, once the agent stands on its spawn.
        PhasePublisher.Subscribe(Phases.AttemptStart, OnRoomReset);
        OnTargetHit += MoveTarget;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        PhasePublisher.Unsubscribe(Phases.AttemptStart, OnRoomReset);
    }

    private void OnRoomReset(RoomEventArgs args)
    {
        ResetMovementScene();
    }

    protected override void Start()
    {
        // Read before base.Start, so the starting spot comes from the scene's layout.
        targetInitialPosition = targetHolder.position;

        if (Agents.Count != 1)
        {
            throw new Exception("WalkingRoom is designed for one Agent!");
        }

        base.Start();
    }

    /// <summary>
    /// Handlers register as the agents initialize, which ends after Start, so they are looked up
    /// here.
    /// </summary>
    protected override void LateInitialize()
    {
        agent = Agents[0];
        chestHandler = agent.GetHandlerOfType<ChestHandler>();
        base.LateInitialize();
    }

    protected override void FixedUpdate()
    {
        // The reset check below needs HasInitialized because chestHandler is assigned only in
        // LateInitialize.
        base.FixedUpdate();

        // Check if can reset
        if (HasInitialized && chestHandler.TimeOnGround > chestHandler.TimeGroundedToReset)
        {
            Helper.ResetAttempt();
        }
    }

    public void ResetMovementScene()
    {
        targetHolder.position = targetInitialPosition;
        initialTargetDistance = GALVOTIA.Utils.Math.MathUtils.GetXZDistance(targetInitialPosition, Agents[0].transform.position);
        // With a 30 s full timer and a start distance of 10 units, each unit of distance is worth
        // 3 s.
        timePerTargetDistance = MaxTimerTime / initialTargetDistance;
    }

    public void MoveTarget()
    {
        targetHolder.position = Vector3.zero;
        // Clearing the plate and the hit flag makes the moved target count as unhit again.
        Targets[0].pressurePlateExample.ResetPressurePlate();
        Targets[0].isHit = false;
        float dist = GALVOTIA.Utils.Math.MathUtils.GetXZDistance(targetHolder.position, Agents[0].transform.position);
        // A target 6 units away at 3 s per unit gives 18 s plus timeToTurn.
        timerTimeRemaining = (dist * timePerTargetDistance) + timeToTurn;
    }
}
