using System;
using System.Collections.Generic;
using GALVOTIA.Recording.Replay;
using UnityEngine;

namespace GALVOTIA.Video.V010 {
    /// <summary>
    /// Records a freezable object's state for replay and restores it on playback.
    /// </summary>
    public class FreezableReplayableEntity : ReplayableEntity {
        private          FreezableObject         freezableObject;
        private          List<FreezableFrame>    frames;

        private void Awake()
        {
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

        /// <summary>
        /// A frame is kept only when the frozen state flips, so pure motion without a freeze change
        /// is not recorded.
        /// </summary>
        protected override bool ShouldRecordFrame(Frame _currentFrame)
        {
            var _myFrame = (FreezableFrame)_lastFrame;
            var _frame = (FreezableFrame)_currentFrame;

            return _myFrame.IsFrozen != _frame.IsFrozen;
        }

        protected override void ApplyFrame(Frame f)
        {
            var _newState = f as FreezableFrame;

            if (_newState == null) return;

            // Freeze or Unfreeze is called only on a real change, so replaying the same state does
            // not repeat their effects.
            if (freezableObject.IsFrozen != _newState.IsFrozen)
            {
                if (_newState.IsFrozen)
                {
                    freezableObject.Freeze(_newState.LastAgentToFreeze);
                }
                else
                {
                    freezableObject.Unfreeze();
                }
            }

            transform.position = _newState.Position;
            transform.rotation = _newState.Rotation;
            // Kept as the baseline for the next ShouldRecordFrame comparison.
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
