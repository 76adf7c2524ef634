using System.Collections.Generic;
using UnityEngine;

namespace GALVOTIA.Recording.Replay
{
    /// <summary>
    /// One recorded attempt of a room: the attempt, the room, its timer length and the frames of
    /// every replayable entity. Saved and loaded as JSON by the ReplayManager.
    /// </summary>
    public class ReplaySessionDataSO : ScriptableObject
    {
        public int attemptNumber;
        public string roomName;
        public float maxTimerTime;
        public List<ReplayableEntityData> replayObjectsData = new List<ReplayableEntityData>();
    }
}
