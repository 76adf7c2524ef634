/*
 * Empty Unity component that adds no behaviour to its GameObject.
 */
using UnityEngine;

namespace GALVOTIA.Agent
{
    public class AgentEyes : MonoBehaviour
    {
    }
}
