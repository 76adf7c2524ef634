/*
 * Keeps this object pinned to a target each LateUpdate by setting its transform directly, with no
 * physics, while holding a position and rotation offset measured in the target's local space. Both
 * offsets start at zero, so the object sits exactly on the target until CaptureCurrentOffsets is
 * run from the context menu and records the current relative placement for later frames to hold.
 */
using UnityEngine;

namespace GALVOTIA.Humanoid
{
    [DisallowMultipleComponent]
    public class WeldNoPhysics : MonoBehaviour
    {
        [Tooltip("The target object to follow")]
        public Transform target;

        [HideInInspector] public bool matchScale = false;
        /// <summary>
        /// Stored in the target's local space, so it moves, turns and scales with the target; as a
        /// private field without SerializeField, Unity does not save it.
        /// </summary>
        private Vector3 positionOffset = Vector3.zero;
        private Vector3 rotationOffset = Vector3.zero;

        private Vector3 _currentVelocity;
        private Quaternion _targetRotation;

        /// <summary>
        /// LateUpdate runs after Update, so the target's movement for this frame has already been
        /// applied when it is copied.
        /// </summary>
        void LateUpdate()
        {
            if (target == null) return;

            // Apply position and rotation from offsets
            Vector3 worldPosition = target.TransformPoint(positionOffset);
            Quaternion worldRotation = target.rotation * Quaternion.Euler(rotationOffset);

            
            
            transform.position = worldPosition;
            transform.rotation = worldRotation;
        }
        
        /// <summary>
        /// Works as the inverse of LateUpdate: InverseTransformPoint and the inverse target
        /// rotation give the offsets that TransformPoint and target.rotation * Euler turn back into
        /// the current pose.
        /// </summary>
        [ContextMenu("Capture Current Offsets")]
        public void CaptureCurrentOffsets()
        {
            if (target == null)
            {
                Debug.LogWarning("No target assigned to capture offsets from");
                return;
            }

            // Capture position offset
            positionOffset = target.InverseTransformPoint(transform.position);

            // Capture rotation offset
            rotationOffset = (Quaternion.Inverse(target.rotation) * transform.rotation).eulerAngles;
        }

    }
}
