using UnityEngine;

namespace GALVOTIA.Agent
{
    /// <summary>
    /// Marks the object that holds an agent's visual effects; the agent's references keep it.
    /// </summary>
    public class AgentVFX : MonoBehaviour
    {
    }
}
