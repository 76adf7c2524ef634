using UnityEngine;

namespace GALVOTIA.Video.V010
{
    /// <summary>
    /// Keeps a shadow (e.g. a freezable object's lock marker) under the object it follows: each
    /// frame it moves to the first solid surface straight below that object, raised by
    /// heightAboveGround. With nothing below it keeps its height and only follows on x and z.
    /// </summary>
    public class ProjectShadow : MonoBehaviour
    {
        [SerializeField] private float heightAboveGround = 0.01f;
        [SerializeField] private float maxDistance       = 50f;

        private readonly RaycastHit[] hits = new RaycastHit[8];
        private Transform followObject;

        public void AssignFollowObject(Transform follow)
        {
            followObject = follow;
            UpdatePosition();
        }

        private void LateUpdate()
        {
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            if (!followObject) return;

            Vector3 from = followObject.position;
            float groundY = transform.position.y;
            int count = Physics.RaycastNonAlloc(from, Vector3.down, hits, maxDistance, ~0, QueryTriggerInteraction.Ignore);
            System.Array.Sort(hits, 0, count, System.Collections.Generic.Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance)));
            for (int i = 0; i < count; i++)
            {
                // Skips the followed object and this shadow; the nearest other surface is the floor.
                Transform hit = hits[i].collider.transform;
                if (hit.IsChildOf(followObject) || hit.IsChildOf(transform)) continue;
                groundY = hits[i].point.y + heightAboveGround;
                break;
            }

            transform.position = new Vector3(from.x, groundY, from.z);
        }
    }
}
