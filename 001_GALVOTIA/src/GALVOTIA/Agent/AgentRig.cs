/*
 * Abstract base for an agent's physical rig: it finds the owning agent controller up the hierarchy
 * on demand and leaves initialization, respawn reset and death handling to subclasses.
 */
using UnityEngine;
using Drawing;
using Unity.Mathematics;
using Sirenix.OdinInspector;
using GALVOTIA.Physic;

namespace GALVOTIA.Agent {
    public abstract class AgentRig : MonoBehaviourGizmos {

        private GALVOTIAAgentController _agent;
        public GALVOTIAAgentController Agent { 
            get {
                // The lookup is cached once found; a null result is retried on the next access.
                if (_agent == null) {
                    _agent = GetComponentInParent<GALVOTIAAgentController>();
                }
                return _agent;
            } 
        }

        public GALVOTIAAgentBodyEyeController Eyes { get; protected set; }

        protected bool isGrounded = false;

        public bool Initialized { get; protected set; }

        public abstract void Initialize();

        public abstract void ResetRig(AgentSpawnData spawnData);

        public abstract void OnAgentKilled();
    }
}
