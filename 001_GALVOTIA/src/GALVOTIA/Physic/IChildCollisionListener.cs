/*
 * Contract for receiving collision enter and exit events passed down from a parent.
 */
using UnityEngine;

namespace GALVOTIA.Physic
{
    public interface IChildCollisionListener
    {
        public void OnParentCollisionEnter(Collision other);
        public void OnParentCollisionExit(Collision other);
    }
}
