/*
 * Casts a ray or a sphere, gathers every hit, and returns the nearest hit that counts for a given
 * instance ID. Both public casts pass their hits to CompareInstanceFromHitsArray, which sorts them
 * by distance and walks outward. A collider with no GhostVisualizationEntity on itself or a parent
 * counts for every instance, and one that has such an entity counts only when CompareInstance
 * accepts the ID. Hits on the optional self object or its children are skipped in both cases.
 */
using GALVOTIA.Scene;
using UnityEngine;

namespace GALVOTIA.Physic
{
    public static class PhysicsExtensions
    {
        /// <summary>
        /// The ray has no length limit; when no hit qualifies, the method returns false and a
        /// default hit.
        /// </summary>
        public static bool RaycastInstance(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, LayerMask layerMask, int instanceID, GameObject self = null)
        {
            // Sort hits by nearest distance
            if (CompareInstanceFromHitsArray(Physics.RaycastAll(origin, direction, Mathf.Infinity, layerMask), out RaycastHit rayHit, layerMask, instanceID, self))
            {
                hitInfo = rayHit;
                return true;
            }

            hitInfo = default;
            return false;
        }
        public static bool SphereCastInstance(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, int instanceID, GameObject self = null)
        {
            // Sort hits by nearest distance
            if (CompareInstanceFromHitsArray(Physics.SphereCastAll(origin, radius, direction, maxDistance, layerMask), out RaycastHit rayHit, layerMask, instanceID, self))
            {
                hitInfo = rayHit;
                return true;
            }

            hitInfo = default;
            return false;
        }
        private static bool CompareInstanceFromHitsArray(RaycastHit[] hits, out RaycastHit hitInfo, LayerMask layerMask, int instanceID, GameObject self = null)
        {
            // RaycastAll and SphereCastAll return hits in no set order, so this sort is what makes
            // the first accepted hit the nearest one.
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

            foreach (var hit in hits)
            {
                var e = hit.collider.GetComponent<GhostVisualizationEntity>();
                if (e == null)
                {
                    // The entity may sit on a parent of the collider, so the lookup climbs the
                    // hierarchy.
                    e = hit.collider.GetComponentInParent<GhostVisualizationEntity>();
                }

                if (e != null)
                {
                    if (self && IsSelf(self, hit))
                        continue;

                    if (e.CompareInstance(instanceID))
                    {
                        hitInfo = hit;
                        return true;
                    }
                }
                else
                {
                    // Geometry without an entity blocks every instance, so the nearest such hit
                    // that is not self is returned at once.
                    if (self && IsSelf(self, hit))
                        continue;

                    hitInfo = hit;
                    return true;
                }
            }

            hitInfo = default;
            return false;
        }

        /// <summary>
        /// IsChildOf is also true when the transform is self's own transform, so the first check is
        /// only a shortcut.
        /// </summary>
        private static bool IsSelf(GameObject self, RaycastHit hit)
        {
            if (hit.collider.gameObject == self)
                return true;

            // Also check if the hit object is a child of the self object
            if (hit.collider.transform.IsChildOf(self.transform))
                return true;

            return false;
        }
    }
}
