/*
 * Base for room end sequences. Awake caches the RoomController on the same GameObject, and
 * DoEndRoomSequence runs the subclass's _DoEndRoom as a MEC coroutine.
 */
using System.Collections.Generic;
using MEC;
using GALVOTIA;
using UnityEngine;

namespace GALVOTIA.Scene
{
    public abstract class RoomEndSequencer : MonoBehaviour
    {
        protected RoomController room;

        private void Awake ()
        {
            room = GetComponent<RoomController>();
        }

        // Creates a coroutine to begin the end sequence
        public void DoEndRoomSequence ()
        {
            Timing.RunCoroutine(_DoEndRoom());
        }

        protected abstract IEnumerator<float> _DoEndRoom ();
    }
}
