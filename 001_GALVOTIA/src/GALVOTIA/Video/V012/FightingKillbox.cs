/*
 * Trigger volume that harms agents entering it, comparing collider names case-insensitively. In
 * training, a collider named chest kills its agent. In recording, a HumanoidLimb named chest or
 * head kills its agent, and any other limb is dismembered.
 */
using GALVOTIA.Agent;
using GALVOTIA.Agent.Humanoid;
using UnityEngine;

namespace GALVOTIA.Video.V012
{
    public class FightingKillbox : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            if (SessionType.IsTraining && other.gameObject.name.ToLower() == "chest")
            {
                other.gameObject.GetComponentInParent<GALVOTIAAgentController>().KillAgent();
            }

            if (SessionType.IsRecording && other.TryGetComponent(out HumanoidLimb limb))
            {
                if (other.gameObject.name.ToLower() == "chest" || other.gameObject.name.ToLower() == "head")
                {
                    other.gameObject.GetComponentInParent<GALVOTIAAgentController>().KillAgent();
                    return;
                }

                limb.Dismember();
            }
        }
    }
}
