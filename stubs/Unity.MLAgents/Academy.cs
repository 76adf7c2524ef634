// Stand-in for ML-Agents' Academy, StatsRecorder and EnvironmentParameters: no trainer is connected; steps the enabled agents once per fixed step.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.MLAgents
{
    public enum StatAggregationMethod
    {
        Average,
        Histogram,
    }

    public sealed class StatsRecorder
    {
        readonly Dictionary<string, List<float>> m_Stats = new Dictionary<string, List<float>>();

        /// Every value added under each key, in order.
        public IReadOnlyDictionary<string, List<float>> Stats => m_Stats;

        public void Add(string key, float value, StatAggregationMethod aggregationMethod = StatAggregationMethod.Average)
        {
            if (!m_Stats.TryGetValue(key, out var values))
                m_Stats[key] = values = new List<float>();
            values.Add(value);
        }
    }

    public sealed class EnvironmentParameters
    {
        readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

        public float GetWithDefault(string key, float defaultValue) =>
            m_Parameters.TryGetValue(key, out var value) ? value : defaultValue;

        /// What a trainer would send; without one, tests set values here.
        public void SetParameter(string key, float value) => m_Parameters[key] = value;
    }

    public sealed class Academy
    {
        static Academy s_Instance;

        readonly List<Agent> m_Agents = new List<Agent>();

        Academy() { }

        public static Academy Instance => s_Instance ??= new Academy();

        public bool IsCommunicatorOn => false;

        public StatsRecorder StatsRecorder { get; } = new StatsRecorder();

        public EnvironmentParameters EnvironmentParameters { get; } = new EnvironmentParameters();

        internal void RegisterAgent(Agent agent)
        {
            if (!m_Agents.Contains(agent))
                m_Agents.Add(agent);
        }

        internal void UnregisterAgent(Agent agent) => m_Agents.Remove(agent);

        /// One environment step: every enabled agent on an active object begins its episode if needed,
        /// observes, decides through Heuristic and acts.
        internal static void StepInternal()
        {
            var academy = Instance;
            // As in Unity, an exception aborts the rest of this step and is logged.
            try
            {
                foreach (var agent in academy.m_Agents.ToArray())
                {
                    if (agent == null)
                    {
                        academy.m_Agents.Remove(agent);
                        continue;
                    }
                    if (agent.isActiveAndEnabled)
                        agent.StepInternal();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// Forgets the agents, stats and parameters (a fresh Academy on next use).
        internal static void ResetInternal() => s_Instance = null;
    }
}
