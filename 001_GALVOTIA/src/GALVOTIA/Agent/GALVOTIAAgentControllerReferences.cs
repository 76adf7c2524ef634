/*
 * Resolves component references for one agent controller on first access and caches them: the
 * BehaviorParameters on the controller's own object, and the ability controller and rig found
 * among its children, inactive ones included. Each getter uses Unity's null check, so a destroyed
 * or missing reference is searched for again on the next read, and a search that finds nothing
 * returns null.
 */
using GALVOTIA.Agent;
using GALVOTIA.Agent.Cube;
using Sirenix.OdinInspector;
using UnityEngine;
using Unity.MLAgents.Policies;
using Unity.MLAgents;

namespace GALVOTIA.Agent
{
    public class GALVOTIAAgentControllerReferences : ISelfValidator
    {

        /// <summary>
        /// The controller given here is the root that every lookup searches from.
        /// </summary>
        public GALVOTIAAgentControllerReferences(GALVOTIAAgentController agent)
        {
            this.agent = agent;
        }

        [SerializeField] private GALVOTIAAgentController agent;
        private BehaviorParameters _behaviorParameters;
        public BehaviorParameters BehaviorParameters
        {
            get
            {
                if (!_behaviorParameters)
                {
                    _behaviorParameters = agent.GetComponent<BehaviorParameters>();
                }
                return _behaviorParameters;
            }
        }

        /// <summary>
        /// Serialized but hidden, so a reference stored with the object skips the child search.
        /// </summary>
        [SerializeField, HideInInspector] private AgentVFX _agentVFX;
        

        [SerializeField, HideInInspector] private AgentAbilityController _abilitiesController;
        public AgentAbilityController AbilitiesController
        {
            get
            {
                if (!_abilitiesController)
                {
                    _abilitiesController = agent.GetComponentInChildren<AgentAbilityController>(true);
                }
                return _abilitiesController;
            }
        }


        private ExplodeController explodeController;


       
        /// <summary>
        /// Stored the same way as the ability controller, so a saved rig reference is used without
        /// searching.
        /// </summary>
        [SerializeField, HideInInspector] private AgentRig rig;
        public AgentRig Rig
        {
            get
            {
                if (!rig)
                {
                    rig = agent.GetComponentInChildren<AgentRig>(true);
                }
                return rig;
            }
        }

        private Renderer agentRenderer;
        private AgentInteractionTrigger interactionTrigger;
        private Transform agentTransform;

        public void Validate(SelfValidationResult result)
        {


        }
    }

}
