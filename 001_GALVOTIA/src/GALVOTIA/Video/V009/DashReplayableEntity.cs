/*
 * Records the dash ability's requested action values as replay frames and plays them back.
 * OnDashActivate holds the latest value and CreateFrame snapshots it. A frame is kept only when it
 * is the first or differs from the last one, so a held value is stored once. ApplyFrame feeds the
 * value to Dash.ExecuteFromReplay and marks the frame as the last one.
 */
using UnityEngine;

using GALVOTIA.Agent;
using GALVOTIA.Recording.Replay;
using GALVOTIA.Scene;


namespace GALVOTIA.Video.V009
{
    public class DashReplayableEntity : ReplayableEntity
    {
        private int dashValue;

        private Dash dash;

        private void Awake()
        {
            dash = GetComponent<Dash>();
        }

        public override System.Type GetFrameType()
        {
            return typeof(DashFrame);
        }

        public void OnDashActivate(int value)
        {
            dashValue = value;
        }

        protected override Frame CreateFrame()
        {
            return new DashFrame()
            {
                actionValue = dashValue,
            };
        }

        protected override bool ShouldRecordFrame(Frame _currentFrame)
        {
            var currentFrame = (DashFrame)_currentFrame;
            var lastFrame = (DashFrame)_lastFrame;
            if (lastFrame == null)
            {
                return true;
            }

            return lastFrame.actionValue != currentFrame.actionValue;

        }

        protected override void ApplyFrame(Frame f)
        {

            var frame = f as DashFrame;
            // Frames of another type are skipped, and _lastFrame is left unchanged.
            if (frame == null)
            {
                return;
            }

            dash.ExecuteFromReplay(frame.actionValue);
            _lastFrame = frame;
        }
    }

    [System.Serializable]
    public class DashFrame : Frame
    {
        public int actionValue;
    }
}
