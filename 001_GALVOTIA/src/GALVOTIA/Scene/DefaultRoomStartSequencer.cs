/*
 * An empty start sequence: its coroutine ends at once, so room start adds no extra steps.
 */
using System.Collections.Generic;
using MEC;

namespace GALVOTIA.Scene
{
    using UnityEngine;

    public class DefaultRoomStartSequencer : RoomStartSequencer
    {
        protected override IEnumerator<float> _DoStartRoom()
        {
            yield break;
        }
    }
}
