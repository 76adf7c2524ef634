/*
 * Records and replays the frozen state and pose of an object that carries a FreezableObject. Each
 * frame snapshots the freeze flag, the agent that last froze it, the position and the rotation.
 * ShouldRecordFrame reports a frame as worth keeping only when its freeze flag differs from the
 * last stored frame, so pose changes alone never make it true. ApplyFrame restores a frame and
 * makes it the new last frame.
 */
using System;
using System.Collections.Generic;
using GALVOTIA.Recording.Replay;
using UnityEngine;

namespace GALVOTIA.Video.V010 {
    public class FreezableReplayableEntity : ReplayableEntity {
        private          FreezableObject         freezableObject;
        private          List<FreezableFrame>    frames;

        private void Awake()
        {
            // Cached once because CreateFrame and ApplyFrame use it on every call.
            freezableObject = GetComponent<FreezableObject>();
        }

        public override Type GetFrameType()
        {
            return typeof(FreezableFrame);
        }

        protected override Frame CreateFrame()
        {
            var frame = new FreezableFrame
            {
                IsFrozen = freezableObject.IsFrozen,
                LastAgentToFreeze = freezableObject.LastAgentToFreeze,
                Position = transform.position,
                Rotation = transform.rotation
            };

            return frame;
        }

        protected override bool ShouldRecordFrame(Frame current)
        {
            var lastFrame = (FreezableFrame)_lastFrame;
            var currentFrame = (FreezableFrame)current;

            return lastFrame.IsFrozen != currentFrame.IsFrozen;
        }

        protected override void ApplyFrame(Frame f)
        {
            var newState = f as FreezableFrame;

            if (newState == null) return;

            // Freeze or Unfreeze runs only on a change of state, so replaying frames with the same
            // flag does not repeat it; the pose is applied either way.
            if (freezableObject.IsFrozen != newState.IsFrozen)
            {
                if (newState.IsFrozen)
                {
                    freezableObject.Freeze(newState.LastAgentToFreeze);
                }
                else
                {
                    freezableObject.Unfreeze();
                }
            }

            transform.position = newState.Position;
            transform.rotation = newState.Rotation;
            _lastFrame = f;
        }

        [Serializable]
        public class FreezableFrame : Frame
        {
            public bool IsFrozen;
            public Vector3 Position;
            public Quaternion Rotation;
            public GALVOTIAAgentController LastAgentToFreeze;
        }
    }
}
