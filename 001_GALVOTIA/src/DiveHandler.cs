using UnityEngine;
using Unity.MLAgents.Sensors;

/// <summary>
/// Dive flag, which is cleared at the start of every attempt and observed as a single value.
/// </summary>
public class DiveHandler : AgentHandler
{
    [SerializeField] private bool isDiving;
    public bool IsDiving => isDiving;

    public override int GetPriority() => 4;

    public override void Initialize(GALVOTIAAgentController a)
    {
        base.Initialize(a);
    }

    public override void HandleAttemptStart()
    {
        isDiving = false;
    }

    /// <summary>
    /// A dive starts when the agent leaves the ground and lasts until the next attempt.
    /// </summary>
    public override void HandleFixedUpdate()
    {
        if (!Agent.isGrounded)
            EnableDive();
    }

    public void EnableDive()
    {
        isDiving = true;
    }

    public void DisableDive()
    {
        isDiving = false;
    }

    public override void AddObservation(VectorSensor sensor)
    {
        sensor.AddObservation(isDiving);
    }
}
