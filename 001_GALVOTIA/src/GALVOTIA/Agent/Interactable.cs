/*
 * Abstract component for scene objects that an agent controller can interact with.
 */
using MEC;
using UnityEngine;

namespace GALVOTIA.Agent
{
    public abstract class Interactable : MonoBehaviour
    {
        public abstract bool Interact(GALVOTIAAgentController agent);
    }
}
