using System;
using UnityEngine.Serialization;

namespace GALVOTIA.Agent.Abilities
{
    /// <summary>
    /// Describes additional information required to setup multi-buffered abilities that can be
    /// represented/parsed by the agent's ActionBuffers parent more accurately.
    /// </summary>
    public class MultiAbilityInfo : AbilityInfo
    {
        /// <summary>
        /// These counts come from the branch array and the continuous count, replacing the base
        /// one-slot rule.
        /// </summary>
        public DiscreteBranchInfo[] DiscreteBranches { get; }
        public int ContinuousActionCount { get; }

        public override int NumDiscreteBranches => DiscreteBranches.Length;
        public override int NumContinuousActions => ContinuousActionCount;

        public MultiAbilityInfo(
            DiscreteBranchInfo[] discreteBranches, 
            int continuousActionCount, 
            string friendlyName)
            : base(ActionBufferType.Multi, friendlyName)
        {
            // A null branch list becomes an empty array, so NumDiscreteBranches is 0 rather than
            // throwing.
            if (discreteBranches == null)
            {
                DiscreteBranches = Array.Empty<DiscreteBranchInfo>();
            }
            else
            {
                DiscreteBranches = discreteBranches;
            }

            ContinuousActionCount = continuousActionCount;
        }
    }

    /// <summary>
    /// Defines a discrete branch for multi-buffered abilities
    /// </summary>
    [Serializable]
    public class DiscreteBranchInfo
    {
        public string name;
        /// <summary>
        /// Number of choices in this branch.
        /// </summary>
        public int size;
        /// <summary>
        /// Lets data saved under the old field name load into this field.
        /// </summary>
        [FormerlySerializedAs("actionNames")]
        public string[] actionIndices;
    }
}
