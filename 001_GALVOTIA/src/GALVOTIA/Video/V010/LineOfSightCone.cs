using System.Linq;
using UnityEngine;

namespace GALVOTIA.Video.V010
{
    /// <summary>
    /// The seeker's vision cone: a trigger volume under the seeker whose GameObject the room turns
    /// on while the seeker may look. Each physics step a hider of the room inside the volume, with
    /// nothing solid between the cone's origin and the hider, gets the "spotted" signal, which
    /// HideAndSeekReward reads in the next reward step.
    /// </summary>
    public class LineOfSightCone : MonoBehaviour
    {
        private readonly RaycastHit[] hits = new RaycastHit[16];

        private HideAndSeekRoom room;
        private GALVOTIAAgentController seeker;

        private void Awake()
        {
            room   = GetComponentInParent<HideAndSeekRoom>();
            seeker = GetComponentInParent<GALVOTIAAgentController>();
        }

        private void OnTriggerStay(Collider other)
        {
            var hider = other.GetComponentInParent<GALVOTIAAgentController>();
            if (other.isTrigger || hider == null || hider == seeker || hider.isDead) return;
            if (room == null || room.hiders == null || !room.hiders.Contains(hider)) return;

            if (IsInPlainSight(other.transform.position, hider.transform))
            {
                hider.AgentSignalHandler.PushSignal("spotted");
            }
        }

        /// <summary>
        /// The first solid collider on the line from the cone's origin that belongs to neither the
        /// seeker nor the hider blocks the view.
        /// </summary>
        private bool IsInPlainSight(Vector3 targetPosition, Transform hiderRoot)
        {
            Vector3 toTarget = targetPosition - transform.position;
            int count = Physics.RaycastNonAlloc(transform.position, toTarget, hits, toTarget.magnitude, ~0, QueryTriggerInteraction.Ignore);
            System.Array.Sort(hits, 0, count, System.Collections.Generic.Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance)));
            for (int i = 0; i < count; i++)
            {
                Transform hit = hits[i].collider.transform;
                if (seeker != null && hit.IsChildOf(seeker.transform)) continue;
                return hit.IsChildOf(hiderRoot);
            }

            return true;
        }
    }
}
