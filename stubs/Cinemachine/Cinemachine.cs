// Stand-in for Cinemachine 2.x: virtual cameras with priority and targets, a brain whose live camera is the highest-priority active one, and target groups; nothing moves a real camera.
using System;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        int Priority { get; set; }
        Transform Follow { get; set; }
        Transform LookAt { get; set; }
    }

    public class CinemachineVirtualCamera : MonoBehaviour, ICinemachineCamera
    {
        [field: SerializeField] public int Priority { get; set; } = 10;
        [field: SerializeField] public Transform Follow { get; set; }
        [field: SerializeField] public Transform LookAt { get; set; }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        // The enabled virtual camera on an active object with the highest priority (the first found on a tie).
        public ICinemachineCamera ActiveVirtualCamera
        {
            get
            {
                CinemachineVirtualCamera best = null;
                foreach (var vcam in FindObjectsByType<CinemachineVirtualCamera>(FindObjectsSortMode.None))
                    if (vcam.enabled && (best == null || vcam.Priority > best.Priority)) best = vcam;
                return best;
            }
        }
    }

    public class CinemachineTargetGroup : MonoBehaviour
    {
        [Serializable]
        public struct Target
        {
            public Transform target;
            public float weight;
            public float radius;
        }

        public Target[] m_Targets = new Target[0];

        public Transform Transform => transform;
    }
}
