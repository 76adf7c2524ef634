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
        /// Steps after which the episode is interrupted; 0 means no limit.
        public int MaxStep;

        bool m_Initialized;
        bool m_EpisodeBegun;
        bool m_DecisionRequested;
        bool m_HasActions;
        float m_CumulativeReward;
        int m_StepCount;
        int m_CompletedEpisodes;

        /// Steps taken in the current episode.
        public int StepCount => m_StepCount;

        /// Episodes ended (EndEpisode, EpisodeInterrupted or MaxStep) so far.
        public int CompletedEpisodes => m_CompletedEpisodes;

        /// The sensor filled by the last CollectObservations call.
        public VectorSensor LastObservations { get; private set; }

        /// The buffers filled by the last Heuristic call and passed to OnActionReceived.
        public ActionBuffers LastActions { get; private set; }

        /// The cumulative reward the last ended episode closed with.
        public float LastEpisodeReward { get; private set; }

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
            if (m_EpisodeBegun)
                CloseEpisode();
            m_EpisodeBegun = false;
        }

        public virtual void Initialize() { }

        public virtual void OnEpisodeBegin() { }

        public virtual void CollectObservations(VectorSensor sensor) { }

        public virtual void OnActionReceived(ActionBuffers actions) { }

        public virtual void Heuristic(in ActionBuffers actionsOut) { }

        public void AddReward(float increment) => m_CumulativeReward += increment;

        public void SetReward(float reward) => m_CumulativeReward = reward;

        public float GetCumulativeReward() => m_CumulativeReward;

        /// Asks for a decision on the next academy step, even between a DecisionRequester's periods.
        public void RequestDecision() => m_DecisionRequested = true;

        /// Ends the episode and begins the next one right away (OnEpisodeBegin runs inside this call).
        public void EndEpisode() => EndAndRestart();

        public void EpisodeInterrupted() => EndAndRestart();

        void EndAndRestart()
        {
            if (!m_EpisodeBegun)
            {
                m_CumulativeReward = 0f;
                m_StepCount = 0;
                return;
            }
            CloseEpisode();
            OnEpisodeBegin();
        }

        void CloseEpisode()
        {
            LastEpisodeReward = m_CumulativeReward;
            m_CumulativeReward = 0f;
            m_StepCount = 0;
            m_CompletedEpisodes++;
            m_DecisionRequested = false;
            m_HasActions = false;
        }

        internal void StepInternal(int academyStep)
        {
            if (!m_EpisodeBegun)
            {
                m_EpisodeBegun = true;
                OnEpisodeBegin();
            }

            m_StepCount++;

            var requester = GetComponent<DecisionRequester>();
            var period = requester == null ? 1 : Math.Max(1, requester.DecisionPeriod);
            var decide = m_DecisionRequested || academyStep % period == 0;
            m_DecisionRequested = false;

            if (decide)
            {
                var sensor = new VectorSensor();
                CollectObservations(sensor);
                LastObservations = sensor;

                var parameters = GetComponent<BehaviorParameters>();
                var buffers = ActionBuffers.FromSpec(parameters != null ? parameters.BrainParameters.ActionSpec : new ActionSpec());
                Heuristic(in buffers);
                LastActions = buffers;
                m_HasActions = true;
                OnActionReceived(buffers);
            }
            else if (m_HasActions && requester != null && requester.TakeActionsBetweenDecisions)
            {
                OnActionReceived(LastActions);
            }

            if (MaxStep > 0 && m_StepCount >= MaxStep)
                EpisodeInterrupted();
        }
    }
}
