/*
 * Ends the enclosing hurdles room immediately when a collider tagged "Agent" enters this trigger.
 * The room controller is looked up once among the parents at Start.
 */
using GALVOTIA.Agent;
using GALVOTIA.Scene.Helpers;
using UnityEngine;

namespace GALVOTIA.Video.V011
{
    public class HurdlesTriggerRoomEnd : MonoBehaviour
    {
        private HurdlesRoomController _hurdlesRoomController;

        private void Start()
        {
            _hurdlesRoomController = GetComponentInParent<HurdlesRoomController>();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Agent"))
            {
                _hurdlesRoomController.Helper.EndRoom(RoomControllerHelper.EndType.Immediately);
            }
        }
    }
}
