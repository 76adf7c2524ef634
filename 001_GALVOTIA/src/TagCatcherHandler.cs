/*
 * Builds the catcher's view of the runner in a tag room. On RoomStart it collects the room's
 * agents named "Albert" as runners. HandleObservation picks the nearest live runner and works out
 * its pose, movement direction and visibility relative to this agent. It stores the results in
 * fields that AddObservation later writes out, so HandleObservation must run first for the values
 * to be current. HandleFixedUpdate reports a tag to the TagRoom when the catcher's closing hands
 * touch a runner.
 */
using UnityEngine;
using GALVOTIA;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using System.Collections.Generic;
using System.Linq;
using System;

public class TagCatcherHandler : AgentHandler
{
    public GALVOTIAAgentController runner;
    
    private bool runnerWithinXFOV;
    private bool runnerWithinYFOV;
    private bool runnerWithinFOV;
    private bool runnerBlocked;
    public bool runnerVisible;

    private Vector3 runnerPos;
    private Vector3 runnerRot;
    private Vector3 runnerVel;
    private bool runnerMoving;

    private float catcherDotProduct;

    readonly float FOVSlope = 0.7f; //Slope of the perimeter of the agent's FOV viusal diemnsions
    List<GALVOTIAAgentController> runners = new List<GALVOTIAAgentController>();
    public override int GetPriority() { return 1; }

    void OnEnable()
    {
        PhasePublisher.Subscribe(Phases.RoomStart, FindRunners);
    }

    void OnDisable()
    {
        PhasePublisher.Unsubscribe(Phases.RoomStart, FindRunners);
    }

    private void FindRunners(RoomEventArgs args) //runs in RoomStart phase
    {
        runners = Agent.roomController.Helper.GetAgentsByName("Albert", true);

        if (runners.Any())
        {
            runner = runners[0];
        }
    }    

    public override void Initialize(GALVOTIAAgentController a)
    {
        base.Initialize(a);

        // Reuses runners found by an earlier RoomStart. Until FindRunners runs, runner keeps its
        // Inspector value.
        if (runners.Any())
        {
            runner = runners[0]; //this sets the runner to the first agent in the list
        }
    }

    /// <summary>
    /// The catcher tags when it closes its hands while its interaction trigger touches a runner;
    /// once per attempt, as the tag stops adding rewards until the next attempt start.
    /// </summary>
    public override void HandleFixedUpdate()
    {
        if (!Agent.addingRewards || !Agent.Abilities.TryGetAbility<GrabAbility>(out GrabAbility grab) || !grab.IsClosingHands)
            return;
        var touched = Agent.GetComponentInChildren<AgentInteractionTrigger>()?.GetFirstTouchedObjectOfType<GALVOTIAAgentController>();
        if (touched && runners.Contains(touched))
            (Agent.roomController as TagRoom)?.TagHappened();
    }

    public override void HandleObservation(ObsData obsData)
    {
        if (!runners.Any()) return;
        // If every runner is dead, no runner beats the starting distance of 99999 and runners[0]
        // is used.
        GALVOTIAAgentController closestRunner = runners[0]; //find the closest runner first
        float closestDistance = 99999f;
        foreach (var r in runners)
        {
            if (!r.isDead)
            {
                float thisDistance = Vector3.Distance(transform.position, r.transform.position);
                if (thisDistance < closestDistance)
                {
                    closestRunner = r;
                    closestDistance = thisDistance;
                }
            }
        }

        runner = closestRunner;

        AgentRigSimple runnerRig = runner.Rig as AgentRigSimple;
        AgentRigSimple catcherRig = Agent.Rig as AgentRigSimple;

        runnerPos = Agent.transform.InverseTransformPoint(runner.transform.position);
        runnerRot = (Quaternion.Inverse(Agent.transform.rotation) * runner.transform.rotation).eulerAngles;
        // eulerAngles gives 0 to 360; this maps the yaw to -180 to 180, so 270 becomes -90 and
        // small turns either way stay near zero.
        if (runnerRot.y > 180)
            runnerRot.y -= 360;
        if(runnerRot.y < -180)
            runnerRot.y += 360;

        // Keeps only the direction of the runner's velocity, in the catcher's local frame; a still
        // runner gives a zero vector.
        runnerVel = Agent.transform.InverseTransformDirection(runnerRig.Rb.linearVelocity.normalized);
        runnerVel = new Vector3(
            (float)Math.Round(runnerVel.x, 2),
            (float)Math.Round(runnerVel.y, 2),
            (float)Math.Round(runnerVel.z, 2)
        );
        // After rounding to two decimals, horizontal components under 0.005 count as not moving.
        // Vertical motion alone does not count as moving.
        if (runnerVel.x == 0 && runnerVel.z == 0)
        {
            runnerMoving = false;
        }
        else
        {
            runnerMoving = true;
        }

        //it's easier to think about this visually with a rotated cube "mapped" onto the X/Z axis
        if (runnerPos.z >= FOVSlope * runnerPos.x && runnerPos.z >= -FOVSlope * runnerPos.x)
            runnerWithinXFOV = true;
        else
            runnerWithinXFOV = false;
        // Each check amounts to z >= 0.7 times the absolute value of x, or of y: the runner must
        // be in front and within about 55 degrees of forward. For example, a runner at local (1,
        // 0, 1) passes the X check since 1 >= 0.7, and one at (2, 0, 1) fails it since 1 < 1.4.
        if (runnerPos.z >= FOVSlope * runnerPos.y && runnerPos.z >= -FOVSlope * runnerPos.y)
            runnerWithinYFOV = true;
        else
            runnerWithinYFOV = false;

        if (runnerWithinXFOV && runnerWithinYFOV)
            runnerWithinFOV = true;
        else
            runnerWithinFOV = false;

        // Starts as blocked, so a ray that hits nothing, or first hits something other than the
        // runner's transform, leaves it blocked.
        runnerBlocked = true;
        Vector3 directionToRunner = (runner.transform.position - transform.position).normalized;
        RaycastHit hit;
        if(Physics.Raycast(transform.position, directionToRunner, out hit))
        {
            if(hit.transform == runner.transform)
            {
                runnerBlocked = false;
            }
        }
        if(runnerWithinFOV && !runnerBlocked)
        {
            runnerVisible = true;
        }
        else
        {
            runnerVisible = false;
        }

        Vector3 catcherToRunner = (runner.transform.position - transform.position).normalized;
        Vector3 catcherVelocity = catcherRig.Rb.linearVelocity.normalized;
        // This is the cosine of the angle between the catcher's movement direction and the
        // direction to the runner. It is 1 when heading straight at the runner, -1 when moving
        // away, and 0 when the catcher is still.
        catcherDotProduct = Vector3.Dot(catcherVelocity, catcherToRunner);
    }
    
    public override void AddObservation(Unity.MLAgents.Sensors.VectorSensor sensor)
    {
        // The runner block adds nine values, or ten if the runner has a GrabAbility. The catcher
        // block adds four or five, so the total count depends on which agents exist and which have
        // grab.
        if (runner)
        {
            sensor.AddObservation(runnerPos); //position relative to the agent
            sensor.AddObservation(runnerRot.y); //rotation of runner. y is the only import element here
            sensor.AddObservation(runnerVel.y);
            sensor.AddObservation(runnerMoving);
            sensor.AddObservation(runner.isGrounded);
            sensor.AddObservation(runnerVisible);
            sensor.AddObservation(catcherDotProduct);
            if(runner.Abilities.TryGetAbility<GrabAbility>(out GrabAbility runnerGrab))
            {
                sensor.AddObservation(runnerGrab.IsClosingHands);
            }
        }
        sensor.AddObservation(Agent.transform.localPosition);
        if(Agent.Abilities.TryGetAbility<GrabAbility>(out GrabAbility catcherGrab))
        {
            sensor.AddObservation(catcherGrab.IsClosingHands);
        }
        sensor.AddObservation(Agent.isGrounded);
    }
}
