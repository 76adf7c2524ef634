/*
 * Records and replays whether a GameObject is active, keeping a frame only when that state differs
 * from the last one.
 */
using System;

namespace GALVOTIA.Recording.Replay.Types
{
    public class GameObjectActiveReplayableEntity : ReplayableEntity
    {
        // Inner class for serialization.
        [Serializable]
        public class GameObjectActiveFrame : Frame
        {
            public bool Active;
            public GameObjectActiveFrame(bool active)
            {
                Active = active;
            }
        }

        public override Type GetFrameType()
        {
            return typeof(GameObjectActiveFrame);
        }

        protected override Frame CreateFrame()
        {
            // activeInHierarchy is also false when only a parent is inactive. Replaying that frame
            // then deactivates this object itself through SetActive.
            return new GameObjectActiveFrame(gameObject.activeInHierarchy);
        }

        protected override bool ShouldRecordFrame(Frame _currentFrame)
        {
            var currentFrame = (GameObjectActiveFrame)_currentFrame;
            var lastFrame = (GameObjectActiveFrame)_lastFrame;
            if (lastFrame == null) return true;
            // Only a change in the active state adds a frame.
            return lastFrame.Active != currentFrame.Active;
        }

        protected override void ApplyFrame(Frame f)
        {
            var frame = f as GameObjectActiveFrame;
            if (frame == null) return;
            gameObject.SetActive(frame.Active);
            _lastFrame = frame;
        }
    }
}
