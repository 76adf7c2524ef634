// Stand-in for the Input System's Keyboard: no keyboard (Keyboard.current null) until a caller sets one, and keys a caller presses.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        private bool _pressed;
        private bool _pressedThisFrame;

        public bool isPressed => _pressed;
        public bool wasPressedThisFrame => _pressedThisFrame;

        // Test hook: holds or releases the key; going down counts as "pressed this frame" until the frame ends.
        public void SetPressed(bool pressed)
        {
            if (pressed && !_pressed) _pressedThisFrame = true;
            _pressed = pressed;
        }

        internal void EndFrameInternal() { _pressedThisFrame = false; }
    }
}

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        /// <summary>
        /// Public setter and null until set; in the Input System it is read-only and follows the
        /// last used or added keyboard.
        /// </summary>
        public static Keyboard current { get; set; }

        /// <summary>
        /// Only these keys exist here; an Input System keyboard has a control for every key.
        /// </summary>
        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();
        public KeyControl fKey { get; } = new KeyControl();
        public KeyControl iKey { get; } = new KeyControl();
        public KeyControl oKey { get; } = new KeyControl();
        public KeyControl pKey { get; } = new KeyControl();
        public KeyControl sKey { get; } = new KeyControl();
        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl spaceKey { get; } = new KeyControl();
        public KeyControl slashKey { get; } = new KeyControl();
        public KeyControl leftBracketKey { get; } = new KeyControl();
        public KeyControl upArrowKey { get; } = new KeyControl();
        public KeyControl downArrowKey { get; } = new KeyControl();
        public KeyControl leftArrowKey { get; } = new KeyControl();
        public KeyControl rightArrowKey { get; } = new KeyControl();
        public KeyControl shiftKey { get; } = new KeyControl();
        public KeyControl ctrlKey { get; } = new KeyControl();

        internal void EndFrameInternal()
        {
            foreach (var key in new[] { aKey, dKey, fKey, iKey, oKey, pKey, sKey, wKey, spaceKey, slashKey, leftBracketKey,
                         upArrowKey, downArrowKey, leftArrowKey, rightArrowKey, shiftKey, ctrlKey })
                key.EndFrameInternal();
        }
    }
}
