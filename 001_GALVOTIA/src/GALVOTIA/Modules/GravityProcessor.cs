/*
 * Applies gravity by hand to the agent rig's rigidbody on every physics step, either in world
 * space or turned by the agent's rotation so that down follows the agent.
 */
using GALVOTIA.Agent;
using UnityEngine;

namespace GALVOTIA.Modules
{
    public class GravityProcessor : Module
    {
        private GALVOTIAAgentController agent;
        private Rigidbody rb;
        [SerializeField] private bool useLocalGravity = false;
    
        protected override ModuleType GetModuleType() => ModuleType.Agent;

        protected override void Initialize()
        {
            agent = GetComponentInParent<GALVOTIAAgentController>();
            rb = (agent.Rig as AgentRigSimple).Rb;
        }

        private void FixedUpdate()
        {
            // Does nothing until Initialize has found the agent and its rigidbody.
            if (!agent || !rb)
                return;
        
            // Adds gravity times the step to the velocity: with gravity -9.81 and a 0.02 s step,
            // 0.1962 m/s is added each step.
            if(!useLocalGravity)
                rb.linearVelocity += Physics.gravity * Time.fixedDeltaTime;
            else
                rb.linearVelocity += agent.transform.rotation * Physics.gravity * Time.fixedDeltaTime;
        }
    }
}
