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
        opponentRig = Opponent.Rig as GALVOTIA.Agent.Humanoid.AgentRigHumanoid;
        if (a.Rig is GALVOTIA.Agent.Humanoid.AgentRigHumanoid ownRig)
            ownRig.OnHumanoidCollisionEnter += OnLimbHit;
    }

    /// <summary>
    /// A limb striking the opponent adds the force that stops it within one physics step:
    /// limb mass times the speed relative to the struck body over fixedDeltaTime, e.g. 2 kg at
    /// 5 m/s gives 500.
    /// </summary>
    private void OnLimbHit(GALVOTIA.Agent.Humanoid.AgentRigHumanoid rig, GALVOTIA.Agent.Humanoid.HumanoidLimb limb, Collision other)
    {
        if (!other.transform || other.transform.GetComponentInParent<GALVOTIAAgentController>() != Opponent)
            return;
        Rigidbody limbBody = limb.GetComponent<Rigidbody>();
        if (!limbBody)
            return;
        opponentRigidbody = other.gameObject.GetComponent<Rigidbody>();
        Vector3 otherVelocity = opponentRigidbody ? opponentRigidbody.linearVelocity : Vector3.zero;
        // Both limbs of a contact report it; the faster one is the striker, so the struck agent
        // gains nothing.
        if (limbBody.linearVelocity.sqrMagnitude <= otherVelocity.sqrMagnitude)
            return;
        currentHitForce += limbBody.mass * (limbBody.linearVelocity - otherVelocity).magnitude / Time.fixedDeltaTime;
    }

    public override void AddObservation(VectorSensor sensor)
    {

    }
}
