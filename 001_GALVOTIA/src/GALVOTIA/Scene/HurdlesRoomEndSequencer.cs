/*
 * Ends a hurdles room: it records the agent in the lead as the winner, switches from the start
 * cameras to the end cameras, waits 40% of the room's extra time, and then switches back.
 */
using GALVOTIA.Video.V011;
using MEC;
using System.Collections.Generic;
using UnityEngine;

namespace GALVOTIA.Scene
{
    public class HurdlesRoomEndSequencer : RoomEndSequencer
    {
        protected override IEnumerator<float> _DoEndRoom()
        {
           var roomController = GetComponent<HurdlesRoomController>();
            roomController.winningAgent = roomController.GetAgentInLead();
            
            room.Helper.Cameras.EnableStartCameras(false, false, 20);
            room.Helper.Cameras.EnableEndCameras(true);

            // With an ExtraTime of 5, the end cameras stay on for 2 seconds.
            yield return Timing.WaitForSeconds(room.ExtraTime*0.4f);
            
            room.Helper.Cameras.EnableEndCameras(false);
            room.Helper.Cameras.EnableStartCameras(true, true, 20);
        }   
        
    }
}
