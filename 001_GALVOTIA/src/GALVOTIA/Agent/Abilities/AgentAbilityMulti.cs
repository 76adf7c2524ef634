/*
 * Base for abilities that read several discrete branches and continuous values at once instead of
 * one scalar. A subclass supplies a MultiAbilityInfo, which also serves as its AbilityInfo, so the
 * branch and action counts come from it. The controller first passes start offsets through
 * SetBufferIndices, then hands whole arrays to ActivateDiscrete and ActivateContinuous. The
 * single-value Activate overloads and Heuristics only log errors, Execute is a sealed no-op, and
 * heuristic input goes through HeuristicMultiDiscrete and HeuristicMultiContinuous instead.
 */
using UnityEngine;

namespace GALVOTIA.Agent.Abilities
{
    public abstract class AgentAbilityMulti : AgentAbility
    {
        protected MultiAbilityInfo _multiAbilityInfo;
        
        protected abstract MultiAbilityInfo CreateMultiAbilityInfo();

        /// <summary>
        /// The ??= runs CreateMultiAbilityInfo on first access only; later reads return the cached
        /// instance unless the factory returned null.
        /// </summary>
        public MultiAbilityInfo MultiAbilityInfo => _multiAbilityInfo ??= CreateMultiAbilityInfo();
        
        // AbilityInfo returns MultiInfo
        public override AbilityInfo AbilityInfo => MultiAbilityInfo;
        
        protected int DiscreteStartIndex { get; private set; }
        protected int ContinuousStartIndex { get; private set; }

        // Set by the controller before activation
        public void SetBufferIndices(int discreteStart, int continuousStart)
        {
            DiscreteStartIndex = discreteStart;
            ContinuousStartIndex = continuousStart;
        }

        // Helpers to get specific values safely
        protected int GetDiscreteValue(int branchIndex, int actionIndex, int[] discreteValues)
        {
            if (branchIndex < 0 || branchIndex >= discreteValues.Length)
            {
                Debug.LogError($"Invalid branch index {branchIndex}");
                return 0; 
            }
            // Converts a branch choice into a one-hot value: with discreteValues {2, 0}, branch 0
            // and action 2 give 1, and action 1 gives 0. branchIndex indexes the passed array
            // directly, without DiscreteStartIndex added.
            return discreteValues[branchIndex] == actionIndex ? 1 : 0;
        }

        protected float GetContinuousValue(int paramIndex, float[] continuousValues)
        {
            if (paramIndex < 0 || paramIndex >= continuousValues.Length)
            {
                Debug.LogError($"Invalid param index {paramIndex}");
                return 0;
            }
            // An out-of-range index yields 0 after the logged error, so a bad index reads as a
            // zero action rather than throwing.
            return continuousValues[paramIndex];
        }

        public virtual void HeuristicMultiDiscrete(int[] discreteOut) { }
        public virtual void HeuristicMultiContinuous(float[] continuousOut) { }

        // Override base methods to prevent usage, although they should probably not be called if logic is correct
        public override void Activate(int value)
        {
            Debug.LogError("MultiAbility uses custom activation");
        }

        public override void Activate(float value)
        {
            Debug.LogError("MultiAbility uses custom activation");
        }

        protected sealed override void Execute(float value)
        {
            // NO-OP
        }
        
        public sealed override float Heuristics()
        {
            Debug.LogError("MultiAbility Logic Flow Error: Heuristics() shouldnt be called on a multi-ability");
            return -1;
        }
        
        public virtual void ActivateDiscrete(int[] discreteValues) { }
        public virtual void ActivateContinuous(float[] continuousValues) { }
    }
}
