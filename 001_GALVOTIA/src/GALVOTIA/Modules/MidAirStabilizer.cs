/*
 * Levels a cube agent's rig on each physics step while it is airborne, or always when
 * alwaysKeepUpright is set. It keeps the rig's yaw and eases pitch and roll toward zero.
 */
using GALVOTIA.Agent;
using UnityEngine;

namespace GALVOTIA.Modules
{
    public class MidAirStabilizer : Module
    {
        private GALVOTIAAgentController agent;

        [Tooltip("Keep upright, even if grounded is true")]
        [SerializeField] private bool alwaysKeepUpright = false;
    
        protected override ModuleType GetModuleType() => ModuleType.Agent;

        private void Start()
        {
            agent = GetComponentInParent<GALVOTIAAgentController>();
        }


        private void FixedUpdate()
        {
            if(agent.Disabled)
                return;
        
            if (agent.IsCube)
            {
                if(alwaysKeepUpright || !agent.isGrounded)
                {
                    // Keeps only the yaw, so the target is the rig standing upright and facing its
                    // current heading.
                    var targetRotation = Quaternion.Euler(0, agent.Rig.transform.rotation.eulerAngles.y, 0);
                    // Factor 10 × fixedDeltaTime: with a 0.02 s step, 20% of the remaining angle
                    // is closed each step, so the rig eases upright instead of snapping.
                    agent.Rig.transform.rotation = Quaternion.Slerp(agent.Rig.transform.rotation, targetRotation, 10 * Time.fixedDeltaTime);
                }
            }
        }
    }
}
