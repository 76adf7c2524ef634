using UnityEngine;

namespace GALVOTIA.Utils.Math
{
    /// <summary>
    /// Helpers that combine the poses of several objects.
    /// </summary>
    public static class TransformUtils
    {
        /// <summary>
        /// Mean world position and mean world rotation of the objects. Rotations are summed as
        /// quaternions, each flipped into the first one's hemisphere (q and -q are the same
        /// rotation), then normalised, which is close to the true mean for rotations that are near
        /// each other. Example: two objects at (0, 0, 0) and (2, 0, 0) turned 0° and 90° about Y
        /// give (1, 0, 0) turned 45°.
        /// </summary>
        public static void CalculateAverageTransform(GameObject[] objects, out Vector3 averagePosition,
            out Quaternion averageRotation)
        {
            averagePosition = Vector3.zero;
            averageRotation = Quaternion.identity;
            if (objects == null || objects.Length == 0) return;

            var first = objects[0].transform.rotation;
            float x = 0, y = 0, z = 0, w = 0;
            foreach (var obj in objects)
            {
                averagePosition += obj.transform.position;

                var q = obj.transform.rotation;
                var sign = first.x * q.x + first.y * q.y + first.z * q.z + first.w * q.w < 0f ? -1f : 1f;
                x += q.x * sign;
                y += q.y * sign;
                z += q.z * sign;
                w += q.w * sign;
            }

            averagePosition /= objects.Length;

            averageRotation = new Quaternion(x, y, z, w).normalized;
        }
    }
}
