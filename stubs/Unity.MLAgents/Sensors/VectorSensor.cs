// Stand-in for ML-Agents' VectorSensor: collects an agent's vector observations as a flat list of floats.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.MLAgents.Sensors
{
    /// <summary>
    /// No size is fixed here, so every value stays; ML-Agents' VectorSensor pads or truncates to
    /// the size it was built with.
    /// </summary>
    public class VectorSensor
    {
        readonly List<float> m_Observations = new List<float>();

        public IReadOnlyList<float> Observations => m_Observations;

        public void AddObservation(float observation) => m_Observations.Add(observation);
        public void AddObservation(int observation) => m_Observations.Add(observation);
        public void AddObservation(bool observation) => m_Observations.Add(observation ? 1f : 0f);

        public void AddObservation(Vector3 observation)
        {
            m_Observations.Add(observation.x);
            m_Observations.Add(observation.y);
            m_Observations.Add(observation.z);
        }

        public void AddObservation(Quaternion observation)
        {
            m_Observations.Add(observation.x);
            m_Observations.Add(observation.y);
            m_Observations.Add(observation.z);
            m_Observations.Add(observation.w);
        }

        public void AddOneHotObservation(int observation, int range)
        {
            for (var i = 0; i < range; i++)
                m_Observations.Add(i == observation ? 1f : 0f);
        }
    }
}
