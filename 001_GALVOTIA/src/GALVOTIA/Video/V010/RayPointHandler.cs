using Unity.MLAgents.Sensors;
using UnityEngine;

namespace GALVOTIA.Video.V010
{
    /// <summary>
    /// Sits under a hider's rig and casts one ray from each of its points toward a target (the
    /// seeker); a ray that reaches the target, or hits nothing on the way, counts as a clear line
    /// of sight. Colliders of this agent itself never block.
    /// </summary>
    public class RayPointHandler : MonoBehaviour
    {
        /// <summary>
        /// Points on the body the rays start from; empty means this object's own position.
        /// </summary>
        [SerializeField] private Transform[] rayPoints;
        [SerializeField] private LayerMask   layerMask = ~0;

        private readonly RaycastHit[] hits = new RaycastHit[16];

        /// <summary>
        /// Adds one bool observation per ray point (true: the target is in plain sight from that
        /// point) and returns the same flags in point order.
        /// </summary>
        public bool[] AddObservation(VectorSensor sensor, Transform target, string label)
        {
            Transform[] points = rayPoints != null && rayPoints.Length > 0 ? rayPoints : new[] { transform };
            bool[] results = new bool[points.Length];
            Transform ownRoot = GetComponentInParent<GALVOTIAAgentController>()?.transform ?? transform.root;

            for (int i = 0; i < points.Length; i++)
            {
                results[i] = HasLineOfSight(points[i].position, target, ownRoot);
                sensor.AddObservation(results[i]);
                Drawing.Draw.Line(points[i].position, target.position, results[i] ? Color.red : Color.green);
            }

            return results;
        }

        private bool HasLineOfSight(Vector3 from, Transform target, Transform ownRoot)
        {
            Vector3 toTarget = target.position - from;
            int count = Physics.RaycastNonAlloc(from, toTarget, hits, toTarget.magnitude, layerMask, QueryTriggerInteraction.Ignore);
            System.Array.Sort(hits, 0, count, System.Collections.Generic.Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance)));
            // Sorted nearest first (Unity returns them in no set order), so the first one not on this agent decides.
            for (int i = 0; i < count; i++)
            {
                Transform hit = hits[i].collider.transform;
                if (hit.IsChildOf(ownRoot)) continue;
                return hit.IsChildOf(target) || target.IsChildOf(hit);
            }

            return true;
        }
    }
}
