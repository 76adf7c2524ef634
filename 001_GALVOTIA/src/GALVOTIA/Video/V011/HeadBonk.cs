/*
 * Kills the parent agent when this object's collider hits anything not tagged "Agent", so contact
 * with other agents is ignored.
 */
using UnityEngine;

namespace GALVOTIA.Video.V011
{
    public class HeadBonk : MonoBehaviour
    {
        GALVOTIAAgentController _agent;

        private void Awake()
        {
            _agent = GetComponentInParent<GALVOTIAAgentController>();
        }

        private void OnCollisionEnter(Collision other)
        {
            if (!other.gameObject.CompareTag("Agent"))
            {
                _agent.KillAgent();
            }
        }
    }
}
