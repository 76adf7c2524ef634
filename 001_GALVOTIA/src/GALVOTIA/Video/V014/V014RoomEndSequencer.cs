/*
 * End-of-room coroutine, run on MEC timing. It switches from the start cameras to the end cameras,
 * waits 40% of the room's ExtraTime, then switches back.
 */
using System.Collections.Generic;
using GALVOTIA.Scene;
using MEC;
using UnityEngine;

namespace GALVOTIA.Video.V014
{
    public class V014RoomEndSequencer : RoomEndSequencer
    {
        protected override IEnumerator<float> _DoEndRoom()
        {
            Debug.Log("ENDING ROOM");
            room.Helper.Cameras.EnableStartCameras(false, false, 20);
            room.Helper.Cameras.EnableEndCameras(true);
            // For example, an ExtraTime of 10 waits 4 seconds.
            yield return Timing.WaitForSeconds(room.ExtraTime * 0.4f);
            room.Helper.Cameras.EnableEndCameras(false);
            room.Helper.Cameras.EnableStartCameras(true, true, 20);
        }
    }
}
