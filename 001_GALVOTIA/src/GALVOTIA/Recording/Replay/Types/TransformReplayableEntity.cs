/*
 * Records and replays this object's world position and rotation, keeping a frame only when either
 * one changes. Values are stored as integers scaled by 1000, a coarser step than the agent
 * entities' 10000. The Position and Rotation properties decode them for both the change check and
 * replay.
 */
using System;

namespace GALVOTIA.Recording.Replay.Types
{
    using UnityEngine;

    public class TransformReplayableEntity : ReplayableEntity
    {
        // Inner class for serialization.
        [Serializable]
        public class TransformFrame : Frame
        {
            public int[] PositionScaled;
            public int[] RotationScaled;

            /// <summary>
            /// The cast truncates toward zero: x = 2.71828 becomes 2718 and reads back as 2.718,
            /// and -0.0009 becomes 0. Components beyond about ±2147483 do not fit in an int.
            /// </summary>
            public TransformFrame(Vector3 position, Quaternion rotation)
            {
                PositionScaled = new int[3];
                PositionScaled[0] = (int)(position.x * 1000);
                PositionScaled[1] = (int)(position.y * 1000);
                PositionScaled[2] = (int)(position.z * 1000);

                RotationScaled = new int[4];
                RotationScaled[0] = (int)(rotation.x * 1000);
                RotationScaled[1] = (int)(rotation.y * 1000);
                RotationScaled[2] = (int)(rotation.z * 1000);
                RotationScaled[3] = (int)(rotation.w * 1000);
            }

            public Vector3 Position => new Vector3(PositionScaled[0] / 1000f, PositionScaled[1] / 1000f, PositionScaled[2] / 1000f);
            public Quaternion Rotation => new Quaternion(RotationScaled[0] / 1000f, RotationScaled[1] / 1000f, RotationScaled[2] / 1000f, RotationScaled[3] / 1000f);
        }

        public override Type GetFrameType()
        {
            return typeof(TransformFrame);
        }

        protected override Frame CreateFrame()
        {
            return new TransformFrame(transform.position, transform.rotation);
        }

        protected override bool ShouldRecordFrame(Frame _currentFrame)
        {
            var currentFrame = (TransformFrame)_currentFrame;
            var lastFrame = (TransformFrame)_lastFrame;
            if (lastFrame == null) return true;
            // Both sides are decoded first, so changes smaller than the 0.001 step never add a
            // frame.
            return lastFrame.Position != currentFrame.Position || lastFrame.Rotation != currentFrame.Rotation;
        }

        protected override void ApplyFrame(Frame f)
        {
            var frame = f as TransformFrame;
            if (frame == null) return;
            // World-space values are written directly, overriding any local offset from a parent.
            transform.position = frame.Position;
            transform.rotation = frame.Rotation;
            _lastFrame = frame;
        }
    }
}
