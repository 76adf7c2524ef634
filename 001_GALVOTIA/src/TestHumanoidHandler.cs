using UnityEngine;
using GALVOTIA.Agent.Humanoid;
/// <summary>
/// Test handler that logs humanoid ground state and feeds per-limb physics state to the agent's
/// vector observations.
/// </summary>
public class TestHumanoidHandler : AgentHandler
{
    private GALVOTIAAgentController agent;
    
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        agent = GetComponentInParent<GALVOTIAAgentController>();
    }

    // Update is called once per frame
    void Update()
    {
        // The cast yields null for any rig that is not humanoid, and Update then does nothing.
        AgentRigHumanoid humanoid = agent.Rig as AgentRigHumanoid;
        
        if (humanoid == null) return;

        Debug.Log($"Agent rig grounded? {humanoid.IsGrounded}");
        HumanoidLimb[] foot = humanoid.GetLimbsOfType(LimbType.Foot);
        HumanoidLimb[] hand = humanoid.GetLimbsOfType(LimbType.Hand);
        HumanoidLimb[] mainLimbs = humanoid.GetMainLimbs();
    }

    /// <summary>
    /// The observation size depends on limb count and foot count, so the rig's limb layout must
    /// match the trained model's input size.
    /// </summary>
    public override void AddObservation(Unity.MLAgents.Sensors.VectorSensor sensor)
    {
        // Add observations for each limb
        foreach (HumanoidLimb limb in (agent.Rig as AgentRigHumanoid).Limbs)
        {
            sensor.AddObservation(limb.Rigidbody.linearVelocity);
            sensor.AddObservation(limb.Rigidbody.angularVelocity);
            sensor.AddObservation(limb.transform.position);
            sensor.AddObservation(limb.transform.rotation);
            sensor.AddObservation(limb.IsGrounded);
            
            // For feet, add ground distance like Dog feet
            if (limb.LimbType == LimbType.Foot)
            {
                // Feet add one extra value each, so the ordering of Limbs must stay the same
                // between episodes.
                sensor.AddObservation(limb.GetVerticalGroundDistance(out _));
            }
        }
    }
    
    public override int GetPriority() { return 10; }
}
