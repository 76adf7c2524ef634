// Stand-in for ML-Agents' BehaviorParameters and BrainParameters: the behaviour's name, model slot and action spec, stored as set.
using System;
using Unity.MLAgents.Actuators;
using Unity.Sentis;
using UnityEngine;

namespace Unity.MLAgents.Policies
{
    [Serializable]
    public class BrainParameters
    {
        public ActionSpec ActionSpec = new ActionSpec(0, null);
    }

    public class BehaviorParameters : MonoBehaviour
    {
        [SerializeField] BrainParameters m_BrainParameters = new BrainParameters();
        [SerializeField] ModelAsset m_Model;
        [SerializeField] string m_BehaviorName = "My Behavior";

        public BrainParameters BrainParameters => m_BrainParameters;

        public ModelAsset Model
        {
            get => m_Model;
            // Only stores the asset; ML-Agents' setter also updates the agent's policy.
            set => m_Model = value;
        }

        public string BehaviorName
        {
            get => m_BehaviorName;
            set => m_BehaviorName = value;
        }
    }
}
