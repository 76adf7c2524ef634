/*
 * On Start, every GALVOTIAAgentController among this object's children gets DebugDisabled called.
 * If the shouldApplyRandomForceAndTorqueToAgents flag is set, the first main limb's rigidbody of
 * each agent also gets one impulse force and one impulse torque, each with a random direction and
 * a random magnitude.
 */
using System;

using UnityEngine;
using GALVOTIA.Scene;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Video;
using Sirenix.OdinInspector;


public class IntroSceneTools : MonoBehaviour
{
    public bool shouldApplyRandomForceAndTorqueToAgents = false;
    
    public float minForce = 50;  // Minimum force magnitude
    public float maxForce = 200f; // Maximum force magnitude
    public float minTorque = 20f; // Minimum torque magnitude
    public float maxTorque = 100f; // Maximum torque magnitude

    void Start()
    {
        GALVOTIAAgentController[] controllers = GetComponentsInChildren<GALVOTIAAgentController>();
        foreach (var c in controllers)
        {
            c.DebugDisabled();
                
            // The rig is cast straight to AgentRigHumanoid, so every child agent must use a
            // humanoid rig.
            HumanoidLimb[] mainLimbs = ((AgentRigHumanoid)c.Rig).GetMainLimbs();
            if (mainLimbs.Length == 0 || mainLimbs[0].Rigidbody == null)
            {
                continue;
            }
            Rigidbody body = mainLimbs[0].Rigidbody;

            // DebugDisabled has already run by this point, so it applies whether or not the random
            // push is enabled.
            if (!shouldApplyRandomForceAndTorqueToAgents)
            {
                continue;
            }
            
            // Apply a random force
            Vector3 randomForce = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(minForce, maxForce);
            // onUnitSphere gives a unit direction and Range gives a float between min and max, so
            // with the defaults the impulse has a length between 50 and 200.
            body.AddForce(randomForce, ForceMode.Impulse);

            // Apply a random torque
            Vector3 randomTorque = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(minTorque, maxTorque);
            body.AddTorque(randomTorque, ForceMode.Impulse);
            
        }
    }
}
