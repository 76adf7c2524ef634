/*
 * Records the kick ability's requested action values as frames and plays them back. OnKickActivate
 * stores the latest value and CreateFrame snapshots it. Frames are kept only when they are the
 * first or have changed. ApplyFrame replays a value through Kick.ExecuteFromReplay, which skips
 * the cooldown flag but still needs a Kickable touching the trigger.
 */
using UnityEngine;
using GALVOTIA.Recording.Replay;
using GALVOTIA.Scene;

using GALVOTIA.Agent;

namespace GALVOTIA.Video.V009
{
    public class KickReplayableEntity : ReplayableEntity
    {
        private int kickValue;
        private Kick kick;

        private void Awake()
        {
            kick = GetComponent<Kick>();
        }

        public override System.Type GetFrameType()
        {
            return typeof(KickFrame);
        }

        protected override Frame CreateFrame()
        {
            return new KickFrame()
            {
                actionValue = kickValue,
            };
        }

        protected override bool ShouldRecordFrame(Frame _currentFrame)
        {
            var currentFrame = (KickFrame)_currentFrame;
            var lastFrame = (KickFrame)_lastFrame;
            if (lastFrame == null)
            {
                return true;
            }

            return lastFrame.actionValue != currentFrame.actionValue;

        }

        protected override void ApplyFrame(Frame f)
        {

            // The as-cast turns a frame of another type into null, so it is skipped here.
            var frame = f as KickFrame;
            if (frame == null)
            {
                return;
            }

            kick.ExecuteFromReplay(frame.actionValue);
            _lastFrame = frame;
        }
        public void OnKickActivate(int value)
        {
            kickValue = value;
        }
    }
}
