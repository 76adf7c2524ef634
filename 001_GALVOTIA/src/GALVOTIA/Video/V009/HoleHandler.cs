/*
 * While a collider is inside this trigger it ignores collisions with the assigned wall collider,
 * so objects can pass through the hole; leaving restores collisions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GALVOTIA.Video.V009
{
    public class HoleHandler : MonoBehaviour
    {
        [SerializeField]
        private Collider wallCollider;

        private List<Rigidbody> insideRbs;

        private void OnTriggerEnter(Collider other)
        {
            Physics.IgnoreCollision(other, wallCollider, true);
        }

        private void OnTriggerExit(Collider other)
        {
            Physics.IgnoreCollision(other, wallCollider, false);
        }
    }
}
