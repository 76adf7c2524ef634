/*
 * An empty MonoBehaviour component in the agent abilities namespace, with no members.
 */
using UnityEngine;

namespace GALVOTIA.Agent.Abilities
{
    public class AbilityVisualizer : MonoBehaviour
    {
    }
}
