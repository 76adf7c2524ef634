/*
 * Contract for objects that react when an agent interacts with them and when they are released.
 */
using UnityEngine;

namespace GALVOTIA.Physic
{
    public interface IInteractable
    {
        public void OnInteracted(GALVOTIAAgentController agent);

        public void OnReleased();
    }
}
