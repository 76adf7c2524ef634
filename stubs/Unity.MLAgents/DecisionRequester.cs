// Stand-in for ML-Agents' DecisionRequester: how often the Academy asks its agent for a decision.
using UnityEngine;

namespace Unity.MLAgents
{
    public class DecisionRequester : MonoBehaviour
    {
        public int DecisionPeriod = 5;
        public bool TakeActionsBetweenDecisions = true;
    }
}
