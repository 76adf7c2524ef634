/*
 * Contract for an ancestor that receives collision enter and exit events from its children.
 */
using UnityEngine;

namespace GALVOTIA.Physic
{
    public interface ICollisionRelayAncestor
    {
        public void OnChildCollisionEnter(Collision other);
        public void OnChildCollisionExit(Collision other);
    }
}
