/*
 * Finds the closest target the agent has not yet hit and reports it two ways: a unit direction in
 * the rig's horizontal frame for the sensor, and per-observation progress toward it as
 * TargetDistanceDifference, which MovementReward and DiveReward read. The closest target is chosen
 * again every physics step, and distance is measured in the XZ plane at observation time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.MLAgents.Sensors;
using GALVOTIA.Utils.Math;
using GALVOTIA.Agent.Humanoid;

public class TargetHandler : AgentHandler
{
    public Vector3 TargetDirectionVector { get; private set; }
    public float TargetDistanceDifference { get; private set; }
    public float CurTargetDistance { get; private set; }

    /// <summary>
    /// Room targets listed here are left out of the search.
    /// </summary>
    [SerializeField] private List<Transform> targetsToIgnore = new List<Transform>();

    private Transform closestTarget;
    private List<Transform> targets = new List<Transform>();
    private float prevTargetDistance;

    private AgentRigHumanoid rig;

    public override int GetPriority() => 0;

    public override void Initialize(GALVOTIAAgentController a)
    {
        base.Initialize(a);
        rig = a.Rig as AgentRigHumanoid;
        // Starts as the room's first target, even if that target is ignored, until the first
        // search runs.
        closestTarget = a.roomController.Targets[0].transform;
        foreach (var t in a.roomController.Targets)
        {
            if (!targetsToIgnore.Contains(t.transform))
            {
                targets.Add(t.transform);
            }
        }
    }

    public override void HandleAttemptStart()
    {
        UpdateClosestTargetAndDirectionVector(Agent);
        // Seeds the previous distance so that the first observation measures real progress rather
        // than distance from zero.
        prevTargetDistance = MathUtils.GetXZDistance(closestTarget.transform.position, rig.MainTransform.position);
    }

    public override void HandleFixedUpdate()
    {
        UpdateClosestTargetAndDirectionVector(Agent);
    }

    public override void HandleObservation(ObsData obsData)
    {
        CurTargetDistance = MathUtils.GetXZDistance(closestTarget.transform.position, rig.MainTransform.position);
        // Positive when approaching: a distance of 4.0 before and 3.7 now gives 0.3.
        TargetDistanceDifference = prevTargetDistance - CurTargetDistance;
        prevTargetDistance = CurTargetDistance;
    }

    public override void AddObservation(VectorSensor sensor)
    {
        sensor.AddObservation(TargetDirectionVector);
    }

    public void UpdateClosestTargetAndDirectionVector(GALVOTIAAgentController a)
    {
        float minDist = Mathf.Infinity;
        // If every target has already been hit, targets[0] remains the pick.
        closestTarget = targets[0];
        for (int idx = 0; idx < targets.Count; idx++)
        {
            // The choice uses full 3D distance, while progress uses XZ distance.
            float curTargetDist = Mathf.Abs(Vector3.Distance(rig.MainTransform.position, targets[idx].transform.position));
            if (curTargetDist < minDist && CheckIfTargetHit(targets[idx]) == false)
            {
                minDist = curTargetDist;
                closestTarget = targets[idx];
            }
        }

        // Expressing the target in the rig's local frame makes the direction relative to where the
        // rig faces.
        Vector3 directionVector = MathUtils.FlattenToXZ(rig.MainTransform.InverseTransformPoint(closestTarget.transform.position));
        directionVector.Normalize();
        TargetDirectionVector = directionVector;
    }

    /// <summary>
    /// Looks though all the agent's RoomTargets and returns whether the specificed target transform has yet been hit by said agent.
    /// </summary>
    /// <param name="targetTransform"> Target transform to check.</param>
    public bool CheckIfTargetHit(Transform targetTransform)
    {
        foreach (Target t in Agent.roomController.Targets)
        {
            if (targetTransform == t.transform)
            {
                return t.isHit;
            }
        }
        // Transforms that are not among the room's targets count as unhit.
        return false;
    }
}
