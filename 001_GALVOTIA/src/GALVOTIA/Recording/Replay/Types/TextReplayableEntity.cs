/*
 * Records and replays the contents of a TextMeshPro text, storing a frame only when the string
 * differs from the last stored one.
 */
using System;
using UnityEngine;
using TMPro;

namespace GALVOTIA.Recording.Replay.Types
{
    [Serializable]
    public class TextFrame : Frame
    {
        public string Text;
    }

    public class TextReplayableEntity : ReplayableEntity
    {
        public TextMeshProUGUI textComponent;

        private void Awake()
        {
            // Falls back to a TextMeshProUGUI on the same GameObject when none is assigned in the
            // inspector.
            if (textComponent == null)
                textComponent = GetComponent<TextMeshProUGUI>();
        }

        public override Type GetFrameType()
        {
            return typeof(TextFrame);
        }

        protected override Frame CreateFrame()
        {
            return new TextFrame
            {
                Text = textComponent.text
            };
        }

        protected override bool ShouldRecordFrame(Frame _currentFrame)
        {
            var currentFrame = (TextFrame)_currentFrame;
            var lastFrame = (TextFrame)_lastFrame;
            if (lastFrame == null) return true;
            // String inequality compares contents, so setting identical text again adds no frame.
            return lastFrame.Text != currentFrame.Text;
        }

        protected override void ApplyFrame(Frame f)
        {
            var frame = f as TextFrame;
            if (frame == null) return;
            textComponent.text = frame.Text;
            _lastFrame = frame;
        }
    }
}
