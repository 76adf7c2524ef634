// Stand-in for ML-Agents' Agent: episodes, rewards and the observe / heuristic / act cycle, driven by Academy.StepInternal.
using System;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace Unity.MLAgents
{
    [RequireComponent(typeof(BehaviorParameters))]
    public class Agent : MonoBehaviour
    {
        bool m_Initialized;
        bool m_EpisodeBegun;
        float m_CumulativeReward;

        /// The sensor filled by the last CollectObservations call.
        public VectorSensor LastObservations { get; private set; }

        /// The buffers filled by the last Heuristic call and passed to OnActionReceived.
        public ActionBuffers LastActions { get; private set; }

        internal SimpleMultiAgentGroup Group { get; set; }

        protected internal virtual void Awake() { }

        protected virtual void OnEnable()
        {
            if (!m_Initialized)
            {
                m_Initialized = true;
                Initialize();
            }
            Academy.Instance.RegisterAgent(this);
        }

        protected virtual void OnDisable()
        {
            Academy.Instance.UnregisterAgent(this);
            Group?.UnregisterAgent(this);
            // A disabled agent's episode is over; it begins a new one on its first step once enabled again.
            m_CumulativeReward = 0f;
            m_EpisodeBegun = false;
        }

        public virtual void Initialize() { }

        public virtual void OnEpisodeBegin() { }

        public virtual void CollectObservations(VectorSensor sensor) { }

        public virtual void OnActionReceived(ActionBuffers actions) { }

        public virtual void Heuristic(in ActionBuffers actionsOut) { }

        public void AddReward(float increment) => m_CumulativeReward += increment;

        public float GetCumulativeReward() => m_CumulativeReward;

        /// Ends the episode and begins the next one right away (OnEpisodeBegin runs inside this call).
        public void EndEpisode() => EndAndRestart();

        public void EpisodeInterrupted() => EndAndRestart();

        void EndAndRestart()
        {
            m_CumulativeReward = 0f;
            if (m_EpisodeBegun)
                OnEpisodeBegin();
        }

        internal void StepInternal()
        {
            if (!m_EpisodeBegun)
            {
                m_EpisodeBegun = true;
                OnEpisodeBegin();
            }

            var sensor = new VectorSensor();
            CollectObservations(sensor);
            LastObservations = sensor;

            var parameters = GetComponent<BehaviorParameters>();
            var buffers = ActionBuffers.FromSpec(parameters != null ? parameters.BrainParameters.ActionSpec : new ActionSpec());
            Heuristic(in buffers);
            LastActions = buffers;
            OnActionReceived(buffers);
        }
    }
}
