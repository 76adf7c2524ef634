// Stand-in for ML-Agents' action types (ActionSpec, ActionSegment<T>, ActionBuffers): plain arrays the heuristic fills and the agent reads.
using System;

namespace Unity.MLAgents.Actuators
{
    /// A class rather than ML-Agents' struct, so elements can be written through an `in ActionBuffers`
    /// (`actionsOut.DiscreteActions[i] = x`) without CS1612; writes land in the shared array.
    public sealed class ActionSegment<T> where T : struct
    {
        readonly T[] m_Array;

        public ActionSegment(T[] array) { m_Array = array ?? Array.Empty<T>(); }

        public int Length => m_Array.Length;

        public T this[int index]
        {
            get => m_Array[index];
            set => m_Array[index] = value;
        }
    }

    [Serializable]
    public struct ActionSpec
    {
        public int NumContinuousActions;
        public int[] BranchSizes;

        public ActionSpec(int numContinuousActions = 0, int[] discreteBranchSizes = null)
        {
            NumContinuousActions = numContinuousActions;
            BranchSizes = discreteBranchSizes ?? Array.Empty<int>();
        }

        public int NumDiscreteActions => BranchSizes?.Length ?? 0;
    }

    public readonly struct ActionBuffers
    {
        readonly ActionSegment<float> m_Continuous;
        readonly ActionSegment<int> m_Discrete;

        public ActionBuffers(float[] continuousActions, int[] discreteActions)
        {
            m_Continuous = new ActionSegment<float>(continuousActions);
            m_Discrete = new ActionSegment<int>(discreteActions);
        }

        public ActionSegment<float> ContinuousActions => m_Continuous ?? new ActionSegment<float>(null);
        public ActionSegment<int> DiscreteActions => m_Discrete ?? new ActionSegment<int>(null);

        internal static ActionBuffers FromSpec(ActionSpec spec) =>
            new ActionBuffers(new float[Math.Max(0, spec.NumContinuousActions)], new int[spec.NumDiscreteActions]);
    }
}
