// Stand-in for UnityEngine's legacy Input: nothing is pressed until a caller sets keys, buttons or axes through the hooks below.
using System.Collections.Generic;
using System.Text;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();
        private static readonly HashSet<int> MouseHeld = new HashSet<int>();
        private static readonly HashSet<int> MouseDown = new HashSet<int>();
        private static readonly StringBuilder Typed = new StringBuilder();
        private static Vector3 _mousePosition;

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => Up.Contains(key);

        public static bool GetMouseButton(int button) => MouseHeld.Contains(button);
        public static bool GetMouseButtonDown(int button) => MouseDown.Contains(button);

        public static Vector3 mousePosition => _mousePosition;

        // Characters typed this frame (letters, digits and space from keys that went down).
        public static string inputString => Typed.ToString();

        // "Horizontal" and "Vertical" follow A/D, W/S and the arrow keys; other axes are 0.
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return KeyAxis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return KeyAxis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow);
                default: return 0f;
            }
        }

        private static float KeyAxis(KeyCode pos, KeyCode posAlt, KeyCode neg, KeyCode negAlt)
        {
            float v = 0f;
            if (Held.Contains(pos) || Held.Contains(posAlt)) v += 1f;
            if (Held.Contains(neg) || Held.Contains(negAlt)) v -= 1f;
            return v;
        }

        // Test hook: presses or releases a key. The key is also mirrored on the Input System keyboard
        // (Keyboard.current is created if there is none), as one physical key shows in both.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                if (Held.Add(key))
                {
                    Down.Add(key);
                    var c = TypedChar(key);
                    if (c != '\0') Typed.Append(c);
                }
            }
            else if (Held.Remove(key))
            {
                Up.Add(key);
            }

            var control = KeyControlFor(Keyboard.current ??= new Keyboard(), key);
            // Shift and Ctrl stay pressed while either the left or the right key is held.
            if (key == KeyCode.LeftShift || key == KeyCode.RightShift)
                down = Held.Contains(KeyCode.LeftShift) || Held.Contains(KeyCode.RightShift);
            else if (key == KeyCode.LeftControl || key == KeyCode.RightControl)
                down = Held.Contains(KeyCode.LeftControl) || Held.Contains(KeyCode.RightControl);
            control?.SetPressed(down);
        }

        // Test hook: presses or releases a mouse button.
        public static void SetMouseButton(int button, bool down)
        {
            if (!down) MouseHeld.Remove(button);
            else if (MouseHeld.Add(button)) MouseDown.Add(button);
        }

        // Called by the loop driver at the end of each frame: presses and releases stop being new.
        internal static void EndFrameInternal()
        {
            Down.Clear();
            Up.Clear();
            MouseDown.Clear();
            Typed.Clear();
            Keyboard.current?.EndFrameInternal();
        }

        // Releases everything and detaches the Input System keyboard.
        internal static void ResetInternal()
        {
            Held.Clear();
            Down.Clear();
            Up.Clear();
            MouseHeld.Clear();
            MouseDown.Clear();
            Typed.Clear();
            _mousePosition = Vector3.zero;
            Keyboard.current = null;
            InputAction.ResetInternal();
        }

        private static char TypedChar(KeyCode key)
        {
            if (key >= KeyCode.A && key <= KeyCode.Z) return (char)('a' + (key - KeyCode.A));
            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return (char)('0' + (key - KeyCode.Alpha0));
            if (key == KeyCode.Space) return ' ';
            return '\0';
        }

        private static KeyControl KeyControlFor(Keyboard k, KeyCode key)
        {
            switch (key)
            {
                case KeyCode.A: return k.aKey;
                case KeyCode.D: return k.dKey;
                case KeyCode.F: return k.fKey;
                case KeyCode.I: return k.iKey;
                case KeyCode.O: return k.oKey;
                case KeyCode.P: return k.pKey;
                case KeyCode.S: return k.sKey;
                case KeyCode.W: return k.wKey;
                case KeyCode.Space: return k.spaceKey;
                case KeyCode.Slash: return k.slashKey;
                case KeyCode.LeftBracket: return k.leftBracketKey;
                case KeyCode.UpArrow: return k.upArrowKey;
                case KeyCode.DownArrow: return k.downArrowKey;
                case KeyCode.LeftArrow: return k.leftArrowKey;
                case KeyCode.RightArrow: return k.rightArrowKey;
                case KeyCode.LeftShift: case KeyCode.RightShift: return k.shiftKey;
                case KeyCode.LeftControl: case KeyCode.RightControl: return k.ctrlKey;
                default: return null;
            }
        }
    }
}
