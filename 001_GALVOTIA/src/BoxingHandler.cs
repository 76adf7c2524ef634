using UnityEngine;
using Unity.MLAgents.Sensors;

/// <summary>
/// Holds the sparring opponent and hit force for boxing; it adds no observations.
/// </summary>
public class BoxingHandler : AgentHandler
{
    [field: SerializeField] public GALVOTIAAgentController Opponent { get; private set; }
    private GALVOTIA.Agent.Humanoid.AgentRigHumanoid opponentRig;
    /// <summary>
    /// Written elsewhere, then read and cleared once per physics step by HitForceReward.
    /// </summary>
    public float currentHitForce = 0f;
    public float cumulativeReward = 0f;
    private Rigidbody opponentRigidbody;

    public override int GetPriority() => 5;

    public override void Initialize(GALVOTIAAgentController a)
    {
        base.Initialize(a);
    }

    public override void AddObservation(VectorSensor sensor)
    {

    }
}
