/*
 * A component with no fields or methods; adding it to an object adds no behaviour.
 */
using UnityEngine;

namespace GALVOTIA.Agent.Humanoid
{
    public class JointTorqueVisualizer : MonoBehaviour
    {
    }
}
