/*
 * Snapshots a rigidbody's position and rotation, flags a snapshot for recording only when the pose
 * changed since the last frame, and replays frames by moving the body to them.
 */
using System;
using UnityEngine;

namespace GALVOTIA.Recording.Replay.Types
{
    public class RigidbodyReplayableEntity : ReplayableEntity
    {
        [Serializable]
        public class RigidbodyFrame : Frame
        {
            public Vector3 Position;
            public Quaternion Rotation;
        }

        private Rigidbody rb;
        /// <summary>
        /// CreateFrame and ApplyFrame use rb, so a Rigidbody must be on this object.
        /// </summary>
        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
        }
        public override Type GetFrameType()
        {
            return typeof(RigidbodyFrame);
        }

        protected override Frame CreateFrame()
        {
            return new RigidbodyFrame()
            {
                Position = rb.position,
                Rotation = rb.rotation
            };
        }

        protected override bool ShouldRecordFrame(Frame _currentFrame)
        {
            RigidbodyFrame currentFrame = (RigidbodyFrame)_currentFrame;
            RigidbodyFrame lastFrame = (RigidbodyFrame)_lastFrame;

            // With no previous frame, the first snapshot is always recorded.
            if (lastFrame == null) return true;

            return lastFrame.Position != currentFrame.Position ||
                   lastFrame.Rotation != currentFrame.Rotation;
        }

        protected override void ApplyFrame(Frame f)
        {
            // Other frame types are skipped silently, whereas the casts in ShouldRecordFrame would
            // throw.
            if (f is not RigidbodyFrame frame) return;

            rb.MovePosition(frame.Position);
            rb.MoveRotation(frame.Rotation);
            _lastFrame = frame;
        }
    }
}
