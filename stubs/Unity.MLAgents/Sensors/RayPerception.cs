// Stand-in for ML-Agents' ray perception sensor and its component: settings only, no rays are cast.
using UnityEngine;

namespace Unity.MLAgents.Sensors
{
    public class RayPerceptionSensor { }

    public class RayPerceptionSensorComponent3D : MonoBehaviour
    {
        public float SphereCastRadius { get; set; } = 0.5f;
    }
}
