/*
 * Logs, swaps the start cameras out for the end cameras, waits 40% of room.ExtraTime, then swaps
 * back; with ExtraTime 5 the wait is 2 seconds.
 */
namespace GALVOTIA.Scene
{
    public class V013RoomEndSequencer : RoomEndSequencer
    {
        protected override System.Collections.Generic.IEnumerator<float> _DoEndRoom()
        {
            UnityEngine.Debug.Log("ENDING ROOM");
            room.Helper.Cameras.EnableStartCameras(false, false, 20);
            room.Helper.Cameras.EnableEndCameras(true);
            yield return MEC.Timing.WaitForSeconds(room.ExtraTime * 0.4f);
            room.Helper.Cameras.EnableEndCameras(false);
            room.Helper.Cameras.EnableStartCameras(true, true, 20);
        }
    }
}
