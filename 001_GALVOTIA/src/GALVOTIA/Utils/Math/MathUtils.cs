using UnityEngine;

namespace GALVOTIA.Utils.Math
{
    /// <summary>
    /// Small geometry helpers on the horizontal (XZ) plane.
    /// </summary>
    public static class MathUtils
    {
        /// <summary>
        /// True when the target lies in front of self, i.e. on the side its forward axis points to.
        /// A target exactly level with self (on the plane through self at right angles to its
        /// forward axis) counts as not in front.
        /// </summary>
        public static bool IsTargetInFront(Transform self, Transform target)
        {
            return Vector3.Dot(self.forward, target.position - self.position) > 0f;
        }

        /// <summary>
        /// Distance between two points with their heights ignored. Example: (0, 5, 0) and (3, 0, 4)
        /// are 5 apart.
        /// </summary>
        public static float GetXZDistance(Vector3 a, Vector3 b)
        {
            return Vector3.Distance(FlattenToXZ(a), FlattenToXZ(b));
        }

        /// <summary>
        /// The vector with its y set to zero.
        /// </summary>
        public static Vector3 FlattenToXZ(Vector3 v)
        {
            return new Vector3(v.x, 0f, v.z);
        }
    }
}
