using UnityEngine;
using Sirenix.Serialization;

namespace GALVOTIA.Agent.Abilities {
    [System.Serializable]
    public class ActionAbilityLink {
        public int actionBufferIndex;

        // Keep this as is since it breaks prefabs if we change it to the odin serializer since prefabs only use unityserialization.
        [SerializeField] [HideInInspector] private AgentAbility _ability;

        public ActionAbilityLink(AgentAbilityController agentAbilityController) {
            this.agentAbilityController = agentAbilityController;
        }

        [field: SerializeField] [field: HideInInspector] public AgentAbilityController agentAbilityController { get; set; }

        /// <summary>
        /// Reads through Ability, so it fails when no ability is assigned.
        /// </summary>
        public ActionBufferType actionBufferType => Ability.BufferType;

        public AgentAbility Ability {
            get => _ability;
            set {
                _ability = value;
            }
        }
    }
}
