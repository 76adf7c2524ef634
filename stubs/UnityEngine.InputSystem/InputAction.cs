// Stand-in for the Input System's actions: InputAction with started/performed/canceled raised when a caller presses or releases it, maps and references.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public struct CallbackContext
        {
            private readonly object _value;

            internal CallbackContext(object value) { _value = value; }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                if (_value is TValue value) return value;
                if (_value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(TValue)))
                    return (TValue)Convert.ChangeType(_value, typeof(TValue));
                return default;
            }
        }

        // Actions currently held, so ResetInternal can release them.
        private static readonly HashSet<InputAction> Pressed = new HashSet<InputAction>();

        private float _value;
        private bool _pressed;

        public InputAction(string name = null) { this.name = name; }

        public string name { get; }
        public bool enabled { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable() { enabled = true; }

        // Disabling a held action cancels it first.
        public void Disable()
        {
            Release();
            enabled = false;
        }

        public bool IsPressed() => enabled && _pressed;

        // Test hook: actuates the action with a value (1 for a button). A disabled action ignores it.
        // First actuation raises started then performed; a new value while held raises performed again.
        public void Press(float value = 1f)
        {
            if (!enabled) return;
            if (!_pressed)
            {
                _pressed = true;
                _value = value;
                Pressed.Add(this);
                started?.Invoke(new CallbackContext(value));
                performed?.Invoke(new CallbackContext(value));
            }
            else if (_value != value)
            {
                _value = value;
                performed?.Invoke(new CallbackContext(value));
            }
        }

        // Test hook: releases a held action, raising canceled with the value 0.
        public void Release()
        {
            if (!_pressed) return;
            _pressed = false;
            _value = 0f;
            Pressed.Remove(this);
            canceled?.Invoke(new CallbackContext(0f));
        }

        // Drops every held action without callbacks (used by Input.ResetInternal).
        internal static void ResetInternal()
        {
            foreach (var action in Pressed) { action._pressed = false; action._value = 0f; }
            Pressed.Clear();
        }
    }

    public class InputActionMap
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        public InputActionMap(string name = null) { this.name = name; }

        public string name { get; }
        public IReadOnlyList<InputAction> actions => _actions;
        public bool enabled { get; private set; }

        public InputAction AddAction(string name)
        {
            var action = new InputAction(name);
            if (enabled) action.Enable();
            _actions.Add(action);
            return action;
        }

        public InputAction FindAction(string actionName) => _actions.Find(a => a.name == actionName);

        public void Enable() { enabled = true; foreach (var a in _actions) a.Enable(); }
        public void Disable() { enabled = false; foreach (var a in _actions) a.Disable(); }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public void Set(InputAction action) { this.action = action; }
    }
}
