using System.Collections.Generic;
using GALVOTIA;
using MEC;
using UnityEngine;

namespace GALVOTIA.Scene
{
    /// <summary>
    /// Default end: drop the agents through the floor, close it again, then return to the start
    /// cameras.
    /// </summary>
    public class DefaultRoomEndSequencer : RoomEndSequencer
    {
        protected override IEnumerator<float> _DoEndRoom()
        {
            // Open the floor to drop them down further.
            room.GetComponentInChildren<FloorOpener>().OpenFloor();

            // Zoom the camera towards debris, while offscreening camera
            room.Helper.Cameras.EnableStartCameras(false, false, 20);
            room.Helper.Cameras.EnableEndCameras(true);

            // Wait a little bit for player ragdolls to clear out
            yield return Timing.WaitForSeconds(room.ExtraTime * 0.2f);
            room.GetComponentInChildren<FloorOpener>().CloseFloor();
        
            yield return Timing.WaitForSeconds(room.ExtraTime * 0.4f);
            room.Helper.Cameras.EnableEndCameras(false);
            room.Helper.Cameras.EnableStartCameras(true, true, 20);
        }
    }
}
