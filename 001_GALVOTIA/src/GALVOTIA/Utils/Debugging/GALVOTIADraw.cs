using UnityEngine;

namespace GALVOTIA.Utils.Debugging
{
    /// <summary>
    /// Debug lines for physics queries; they show in the scene view only and change nothing.
    /// </summary>
    public static class GALVOTIADraw
    {
        /// <summary>
        /// Draws a sphere cast: green from the origin to the hit point, with a cross of the sphere's
        /// radius there, or red over the whole distance when nothing was hit.
        /// </summary>
        public static void Spherecast(Vector3 origin, Vector3 direction, float maxDistance, float radius, RaycastHit hit)
        {
            if (hit.collider == null)
            {
                Debug.DrawRay(origin, direction.normalized * maxDistance, Color.red);
                return;
            }

            var center = origin + direction.normalized * hit.distance;
            Debug.DrawLine(origin, center, Color.green);
            Debug.DrawLine(center - Vector3.right * radius, center + Vector3.right * radius, Color.green);
            Debug.DrawLine(center - Vector3.up * radius, center + Vector3.up * radius, Color.green);
            Debug.DrawLine(center - Vector3.forward * radius, center + Vector3.forward * radius, Color.green);
        }
    }
}
