/*
 * Base MonoBehaviour for agent abilities. Each ability takes its buffer type, name and branch size
 * from its AbilityInfo. Activate passes an action value to OnDiscreteActivate or
 * OnContinuousActivate, but only while active is true. All abilities share one static
 * HeuristicActions instance: the first Awake creates it, and a static count of enabled abilities
 * disables it when the last one disables. SetAgent subscribes OnAgentReset to the given agent's
 * reset event so lastValue returns to zero, and OnDisable removes the subscription from the parent
 * controller.
 */
using System;
using GALVOTIA;
using GALVOTIA.Agent;
using GALVOTIA.Agent.Abilities;
using Sirenix.OdinInspector;
using Unity.MLAgents.Actuators;
using UnityEngine;
using UnityEngine.Events;

namespace GALVOTIA.Agent.Abilities
{
    [Serializable]
    public abstract class AgentAbility : MonoBehaviour
    {
        public abstract AbilityInfo AbilityInfo { get; }
        public ActionBufferType BufferType => AbilityInfo.BufferType;
        public string FriendlyName => AbilityInfo.FriendlyName;
        public int BranchSize => AbilityInfo.BranchSize;
        public bool HasInitialized { get; protected set; }

        [SerializeField] public bool active = true;
        
        protected static HeuristicActions ha;
        /// <summary>
        /// The enabled abilities sharing ha; the last one to disable turns the actions off.
        /// </summary>
        private static int haUsers;
        #region Data
        private GALVOTIAAgentController _agent;
        protected AbilityMediator AbilityMediator;
        protected AgentAbilityController aac;
        protected float lastValue;
        #endregion

        #region Default MonoBehavior Method & Validate
        void OnValidate()
        {
            // Unity calls OnValidate in the editor on load or when an inspector value changes.
            // Continuous buffers have no branches, so a nonzero BranchSize is reported here.
            if (BufferType == ActionBufferType.Continuous && BranchSize > 0)
            {
                Debug.LogError("Error somewhere in this ability. BranchSize is being assigned, but buffer type is continuous! \n" +
                               "Continuous actions do not use branchsize, only discrete actions do.");
            }
        }
        #endregion


        //Use this as an easy shortcut to determine if a baddie is using heuristics - Try to turn off all per-step debug logs to prevent spam
        protected bool UsingHeuristics()
        {
            return Agent.Helper.IsUsingHeuristics(); 
        }

        /// <summary>
        /// Cached lazily: the first access searches parents, inactive ones included. Because ??=
        /// assigns only on null, a failed lookup is retried on the next access.
        /// </summary>
        protected GALVOTIAAgentController Agent => _agent ??= GetComponentInParent<GALVOTIAAgentController>(true);
        /// <summary>
        /// Null when the rig is not an AgentRigSimple.
        /// </summary>
        protected Rigidbody rb => (Agent.Rig as AgentRigSimple)?.Rb;
        
        protected virtual void Start()
        {
        }

        protected virtual void Awake()
        {
            // Only the first ability to wake creates and enables the shared instance. Later ones
            // reuse it.
            if (ha == null)
            {
                ha = new HeuristicActions();
                ha.Enable();
            }
        }

        protected virtual void OnEnable()
        {
            // Counts enabled abilities. For example, with three enabled the count is 3, and the
            // actions stay on until all three have disabled.
            haUsers++;
            ha?.Enable();
        }

        protected virtual void OnDisable()
        {
            if (Agent != null && Agent.OnAgentReset != null)
                Agent.OnAgentReset -= OnAgentReset;
            // Decrement happens before the comparison, so only the step that reaches zero disables
            // the shared actions.
            if (--haUsers == 0) ha.Disable();
        }
        
        
        public virtual void Initialize()
        {
            // Subclasses that use aac depend on Initialize having run first; HasInitialized
            // records that it has.
            aac = GetComponentInParent<AgentAbilityController>();
            HasInitialized = true;
        }

        public void SetActive(bool value)
        {
            this.active = value;
        }
        
        public void SetAgent(GALVOTIAAgentController agent)
        {
            // Reading Agent triggers the lazy parent lookup, so the controller is cached before it
            // is used.
            var t = Agent;
            agent.OnAgentReset += OnAgentReset;
        }
        
        public void SetAbilityMediator(AbilityMediator abilityMediator)
        {
            this.AbilityMediator = abilityMediator;
        }

        protected void LogDoesNotSupportContinuousError()
        {
            Debug.LogError("This ability does not support continuous values.",gameObject);
        }
        
        protected void LogDoesNotSupportDiscreteError()
        {
            Debug.LogError("This ability does not support discrete values.",gameObject);
        }

        public virtual void Activate(int value)
        {
            if (BufferType == ActionBufferType.Continuous)
            {
                Debug.LogError("This ability does not support continuous values. Please assign the correct buffer type inside the ability script",this);
            }

            // A buffer-type mismatch is only logged above. The call still reaches
            // OnDiscreteActivate whenever active is true.
            if(active)
                OnDiscreteActivate(value);
        }
        
        public virtual void Activate(float value)
        {
            if (BufferType == ActionBufferType.Discrete)
            {
                Debug.LogError("This ability does not support continuous values. Please assign the correct buffer type inside the ability script",this);
            }

            if(this.active)
                OnContinuousActivate(value);
        }

        protected abstract void Execute(float value);

        /// <summary>
        /// Both defaults only log an error, so a subclass overrides the variant that matches its
        /// buffer type.
        /// </summary>
        protected virtual void OnDiscreteActivate(int value)
        {
            LogDoesNotSupportDiscreteError();
        }
        
        protected virtual void OnContinuousActivate(float value)
        {
            LogDoesNotSupportContinuousError();
        }
        
        /// <summary>
        /// This is what the agent will use to determine the probability of it taking this action.
        /// This function should return a continuous value from -1f to 1f, and where -1 is will the least likely to use. 
        /// Add any necessary hyperparameters in the ability implementation file located in code > heuristic sensors.
        /// </summary>
        public virtual float Heuristics()
        {
            // Returns -1 by default, the least likely end of the stated range.
            return -1;
        }

        protected virtual void OnAgentReset()
        {
            // Runs on each reset of an agent that SetAgent subscribed to.
            lastValue = 0;
        }
    }
}
