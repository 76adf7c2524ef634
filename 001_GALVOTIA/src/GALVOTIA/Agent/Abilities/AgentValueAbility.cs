using System;
using UnityEngine;

namespace GALVOTIA.Agent.Abilities
{
    /// <summary>
    /// An abstract clas for abilities such as jump height, speed
    /// etc. that continuous / discrete values translate to
    /// non-trigger-like action
    /// </summary>
    [Obsolete("Hasn't been used since we added humanoids, most likely needs a refactor or at the very least a clearer, definitive purpose")]
    public abstract class AgentValueAbility : AgentAbility
    {
        [field: SerializeField] public float Value { get; protected set; }
        
        /// <summary>
        /// In heuristic mode activation is skipped; Value is set through HeuristicsSetValue
        /// instead.
        /// </summary>
        public override void Activate(int value) {
            if(Agent.IsHeuristic) return;
            
            base.Activate(value);
        }

        public override void Activate(float value) {
            if(Agent.IsHeuristic) return;
            
            base.Activate(value);
        }
        
        public void HeuristicsSetValue(float value) {
            Value = value;
        }

        public override float Heuristics() {
            return base.Heuristics();
        }
    }
}
