/*
 * Wraps one agent controller so other code can change its behaviour: freezing or releasing its
 * physics body, enabling or disabling the agent together with its reward adding, forwarding the
 * action bypass flag, and telling whether it runs without a trained model. The freeze calls act
 * only when the rig is an AgentRigSimple and do nothing on any other rig.
 */
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using UnityEngine;

namespace GALVOTIA.Agent.Helpers
{
    /// <summary>
    /// Utility class for manipulating the behavior of an agent
    /// </summary>
    public class AgentHelper
    {
        public bool IsDisabled { get; private set; } = false;
        public bool HasGodMode => godMode;

        private GALVOTIAAgentController agentController;

        private bool godMode = false;

        public AgentHelper(GALVOTIAAgentController agentController)
        {
            this.agentController = agentController;
        }

        /// <summary>
        /// Freeze the rigidbody in x, y, z position and x,y,z rotation
        /// </summary>
        public void FreezeRigidbody()
        {
            var rig = agentController.Rig as AgentRigSimple;
            if (rig != null)
            {
                rig.Rb.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY
                                                                          | RigidbodyConstraints.FreezePositionZ
                                                                          | RigidbodyConstraints.FreezeRotationX
                                                                          | RigidbodyConstraints.FreezeRotationY
                                                                          | RigidbodyConstraints.FreezeRotationZ;
            }
        }

        /// <summary>
        /// Remove all freeze constraints
        /// </summary>
        public void UnfreezeRigidbody()
        {
            var rig = agentController.Rig as AgentRigSimple;
            if (rig != null)
            {
                // Clears every constraint, including any set by other code, not only those
                // FreezeRigidbody added.
                rig.Rb.constraints = RigidbodyConstraints.None;
            }
        }

        public void EnableAgent()
        {
            IsDisabled = false;
            // IsDisabled and addingRewards always change together in these two methods.
            agentController.addingRewards = true;
        }

        public void DisableAgent()
        {
            IsDisabled = true;
            agentController.addingRewards = false;
        }

        public void BypassIncomingActions(bool value)
        {
            agentController.BypassIncomingActions = value;
        }

        public bool IsUsingHeuristics()
        {
            // A behaviour with no model assigned counts as heuristic control; no other setting is
            // checked.
            if (agentController.BehaviorParameters.Model)
            {
                return false;
            }

            return true;
        }
    }
}
