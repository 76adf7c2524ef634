/*
 * Starts the room of the parent StartRoomOnTriggerEnterModule when a collider on the Agent layer
 * enters this trigger, provided the module allows a room change.
 */
using UnityEngine;

public class StartRoomOnTriggerEnter : MonoBehaviour
{
    [SerializeField] private StartRoomOnTriggerEnterModule moduleParent;

    void OnTriggerEnter(Collider other)
    {
        if (moduleParent == null) moduleParent = GetComponentInParent<StartRoomOnTriggerEnterModule>();
        if (!moduleParent.IsAllowingRoomChange()) return;

        if (other.gameObject.layer == LayerMask.NameToLayer("Agent"))
        {
            moduleParent.StartThisRoom();
        }
    }
}
