using System;
using System.Collections.Generic;

namespace GALVOTIA.Recording.Replay
{
    /// <summary>
    /// One entity's recorded frames in a saved session. Each frame is its own JSON string, and the
    /// frame type's full name lets the loader rebuild them.
    /// </summary>
    [Serializable]
    public class ReplayableEntityData
    {
        public string objectName;
        public int replayInstanceID;
        public string frameTypeFullName;
        public List<string> serializedFrames = new List<string>();
    }
}
