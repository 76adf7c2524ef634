using System.Collections.Generic;
using GALVOTIA.Scene;
using MEC;
namespace GALVOTIA.Scene
{
    using UnityEngine;

    /// <summary>
    /// Base for room start sequences, run when the room reaches its RoomStart phase.
    /// </summary>
    public abstract class RoomStartSequencer : MonoBehaviour
    {
        protected RoomController room;

        private void Awake ()
        {
            room = GetComponent<RoomController>();
            // The subscription is made in Awake, so the room must already be set up when this
            // component wakes.
            room.Subscribe(Phases.RoomStart, StartRoomSequence);
        }

        // Creates a coroutine to begin the start sequence
        public void StartRoomSequence ()
        {
            // This returns if the room reports it is ending, and in training it never runs.
            if (room.Helper.IsRoomEnding()) return;
            if (SessionType.IsTraining) return;
            Timing.RunCoroutine(_DoStartRoom());
        }

        protected abstract IEnumerator<float> _DoStartRoom ();
    }
}
