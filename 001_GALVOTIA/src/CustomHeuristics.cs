using Unity.MLAgents.Actuators;
using UnityEngine;

/// <summary>
/// Writes hand-made inputs straight into the agent's action buffers, after the abilities have
/// written theirs, when the agent runs on heuristics.
/// </summary>
public abstract class CustomHeuristics : MonoBehaviour
{
    public abstract void ApplyHeuristics(in ActionBuffers actionsOut);
}
