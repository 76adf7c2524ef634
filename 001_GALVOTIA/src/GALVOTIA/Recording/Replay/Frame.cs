using System;

namespace GALVOTIA.Recording.Replay
{
    /// <summary>
    /// Base of every recorded frame. Frames are saved one by one with JsonUtility and rebuilt
    /// without running a constructor, so everything a frame needs is a public field.
    /// </summary>
    [Serializable]
    public class Frame
    {
        /// <summary>
        /// The ReplayManager frame number this frame was recorded at. Storage is sparse, so replay
        /// uses it to find the frame that holds at a given step.
        /// </summary>
        public int frameNumber;

        public Frame()
        {
        }
    }
}
