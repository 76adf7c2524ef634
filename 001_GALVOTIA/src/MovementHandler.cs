/*
 * Reports which way the rig's root moved over the last physics step, as a unit vector in the rig's
 * own horizontal frame, and passes it to the sensor.
 */
using System;
using UnityEngine;
using Unity.MLAgents.Sensors;
using GALVOTIA.Utils.Math;
using GALVOTIA.Agent.Humanoid;

public class MovementHandler : AgentHandler
{
    [Range(-1, 1)] public int MovementType = 1;

    public Vector3 AgentDirectionVector { get; private set; } = Vector3.zero;

    private Vector3 prevMainLimbPos;

    private AgentRigHumanoid myRig;

    public override int GetPriority() => 2;

    public override void Initialize(GALVOTIAAgentController a)
    {
        base.Initialize(a);
        myRig = a.Rig as AgentRigHumanoid;
    }

    public override void HandleAttemptStart()
    {
        // Reset at attempt start so that the jump to the spawn point is not read as motion.
        prevMainLimbPos = myRig.transform.position;
    }

    public override void HandleFixedUpdate()
    {
        // In the current local frame the previous position lies behind the rig. A move of 0.1
        // forward gives (0, 0, -0.1), which is normalized and negated to (0, 0, 1), and a move of
        // zero stays zero.
        Vector3 mainLimbMovement = MathUtils.FlattenToXZ(myRig.transform.InverseTransformPoint(prevMainLimbPos));
        prevMainLimbPos = myRig.transform.position;
        mainLimbMovement.Normalize();
        mainLimbMovement *= -1;
        AgentDirectionVector = mainLimbMovement;
    }

    public override void HandleObservation(ObsData obsData)
    {
        base.HandleObservation(obsData);
    }

    public override void AddObservation(VectorSensor sensor)
    {
        sensor.AddObservation(AgentDirectionVector);
    }
}
