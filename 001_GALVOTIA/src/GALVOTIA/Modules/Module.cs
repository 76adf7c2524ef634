/*
 * Base for components attached to an agent. InitializeModule stores the controller in Agent before
 * it calls the Initialize hook, so an override of Initialize can already read Agent.
 */
using GALVOTIA.Agent;
using UnityEngine;

namespace GALVOTIA.Modules
{
    [System.Serializable]
    public abstract class Module : MonoBehaviour
    {
        private GALVOTIAAgentController _agent;
        protected abstract ModuleType GetModuleType();
        public GALVOTIAAgentController Agent { get => _agent; set => _agent = value; }
        public void InitializeModule(GALVOTIAAgentController agentController)
        {
            Agent = agentController;
            Initialize();
        }
        protected virtual void Initialize() { }

    
        protected enum ModuleType
        {
            Agent, RC, RM
        }
    }
}
