using System;
using System.Collections.Generic;
using UnityEngine;

namespace GALVOTIA.Recording.Replay
{
    /// <summary>
    /// Base for components whose state is recorded each frame and can be played back. While an
    /// entity replays, the recorded frames drive it; an agent with a replaying entity drops the
    /// actions of its model.
    /// </summary>
    public abstract class ReplayableEntity : MonoBehaviour
    {
        private bool isReplaying;

        /// <summary>
        /// Recorded or loaded frames in frame-number order. Only frames that ShouldRecordFrame
        /// accepted are kept, so numbers have gaps.
        /// </summary>
        private List<Frame> replayData = new List<Frame>();

        /// <summary>
        /// Index in replayData of the frame applied last during replay, so each stored frame is
        /// applied once when its number is reached.
        /// </summary>
        private int lastAppliedIndex = -1;

        /// <summary>
        /// The last frame kept while recording, or the last frame applied while replaying.
        /// Subclasses compare against it in ShouldRecordFrame and set it in ApplyFrame.
        /// </summary>
        protected Frame _lastFrame;

        #region Abstract

        /// <summary>
        /// The concrete frame type, saved with the frames so they can be rebuilt.
        /// </summary>
        public abstract Type GetFrameType();

        protected abstract Frame CreateFrame();

        /// <summary>
        /// Called only when a previous frame exists (_lastFrame is not null).
        /// </summary>
        protected abstract bool ShouldRecordFrame(Frame current);

        protected abstract void ApplyFrame(Frame f);

        #endregion

        /// <summary>
        /// Prepares the entity for recording. Subclasses declare their own Awake, so setup happens
        /// here, called by whoever adds the entity; overrides call base.
        /// </summary>
        public virtual void Initialize()
        {
        }

        public virtual void StartReplay()
        {
            isReplaying = true;
            lastAppliedIndex = -1;
            _lastFrame = null;
        }

        public virtual void StopReplay()
        {
            isReplaying = false;
        }

        /// <summary>
        /// True while the entity plays back recorded frames.
        /// </summary>
        public bool IsReplaying()
        {
            return isReplaying;
        }

        /// <summary>
        /// Builds this step's frame and keeps it when it is the first one or differs from the last
        /// kept one. A frame number not after the last recorded one starts a new recording.
        /// </summary>
        public void RecordFrame(int frame)
        {
            if (replayData.Count > 0 && frame <= replayData[replayData.Count - 1].frameNumber)
            {
                replayData = new List<Frame>();
                _lastFrame = null;
            }

            var current = CreateFrame();
            current.frameNumber = frame;
            if (_lastFrame == null || ShouldRecordFrame(current))
            {
                replayData.Add(current);
                _lastFrame = current;
            }
        }

        /// <summary>
        /// Applies the latest stored frame at or before the given number, once per stored frame.
        /// </summary>
        public void ReplayFrame(int frame)
        {
            int index = -1;
            for (int i = 0; i < replayData.Count && replayData[i].frameNumber <= frame; i++)
            {
                index = i;
            }

            if (index < 0 || index == lastAppliedIndex) return;
            lastAppliedIndex = index;
            ApplyFrame(replayData[index]);
        }

        public List<Frame> GetReplayData()
        {
            return replayData;
        }

        public void SetReplayData(List<Frame> frames)
        {
            replayData = frames;
            lastAppliedIndex = -1;
        }

        /// <summary>
        /// An id of this component for the session file; it differs between runs.
        /// </summary>
        public int GetReplayInstanceID()
        {
            return GetHashCode();
        }
    }
}
