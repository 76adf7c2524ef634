/*
 * Links an agent to its bomb: Initialize finds the controller above, and GetBombAttachPoint
 * returns the set attach point or else this transform.
 */
using UnityEngine;

namespace GALVOTIA.Video.V016{
public class BombAgentHandler : MonoBehaviour
{
    public GALVOTIAAgentController agent;
    public Transform bombAttachPoint;
    public void Explode()
    {
        agent.KillAgent();
    }

    public void Initialize()
    {
        agent = GetComponentInParent<GALVOTIAAgentController>();
    }

    public Transform GetBombAttachPoint()
    {
        if (bombAttachPoint != null)
        {
            return bombAttachPoint;
        }

        return transform;
    }
}
}
