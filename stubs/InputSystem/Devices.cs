// Stand-in for the Input System's devices and controls (UnityEngine.InputSystem, .Controls): plain state that a test or the host sets; presses show as "this frame" in the next frame's update, and reach the enabled actions bound to the button.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        public string name { get; internal set; }
        public string displayName { get; internal set; }
        public InputDevice device { get; internal set; }

        public abstract object ReadValueAsObject();

        /// <summary>Back to the default state (released, zero) without marking a press or release.</summary>
        internal abstract void ResetState();

        public override string ToString() => $"{device?.name}/{name}";
    }

    public abstract class InputDevice : InputControl
    {
        protected InputDevice(string deviceName)
        {
            name = displayName = deviceName;
            device = this;
        }

        public override object ReadValueAsObject() => null;

        internal abstract IEnumerable<InputControl> Controls { get; }

        internal override void ResetState()
        {
            foreach (InputControl control in Controls) control.ResetState();
        }

        internal TControl Add<TControl>(TControl control, string controlName) where TControl : InputControl
        {
            control.name = control.displayName = controlName;
            control.device = this;
            return control;
        }
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; }
        public Vector2Control delta { get; }

        protected Pointer(string deviceName) : base(deviceName)
        {
            position = Add(new Vector2Control(), "position");
            delta = Add(new Vector2Control(), "delta");
        }

        internal override IEnumerable<InputControl> Controls => new InputControl[] { delta };
    }

    public class Mouse : Pointer
    {
        /// <summary>
        /// This stub always has a mouse, made on first use. In the Input System, Mouse.current is
        /// null while no mouse device has been added.
        /// </summary>
        public static Mouse current { get; } = new Mouse();

        static Mouse()
        {
            EngineLoop.Resetting += () => current.position.ResetState();
            EngineLoop.Resetting += current.ResetState;
        }

        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control scroll { get; }

        private Mouse() : base("Mouse")
        {
            leftButton = Add(new ButtonControl(), "leftButton");
            rightButton = Add(new ButtonControl(), "rightButton");
            middleButton = Add(new ButtonControl(), "middleButton");
            scroll = Add(new Vector2Control(), "scroll");
        }

        internal override IEnumerable<InputControl> Controls =>
            base.Controls.Concat(new InputControl[] { leftButton, rightButton, middleButton, scroll });
    }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// This stub always has a keyboard. In the Input System, Keyboard.current is null while no
        /// keyboard device has been added.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        static Keyboard()
        {
            EngineLoop.Resetting += current.ResetState;
        }

        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        public ReadOnlyArray<KeyControl> allKeys { get; }
        public AnyKeyControl anyKey { get; }

        private Keyboard() : base("Keyboard")
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key == Key.None) continue;
                string keyName = key.ToString();
                keys[key] = Add(new KeyControl(key), char.ToLowerInvariant(keyName[0]) + keyName.Substring(1));
            }
            allKeys = new ReadOnlyArray<KeyControl>(keys.Values.ToArray());
            anyKey = Add(new AnyKeyControl(this), "anyKey");
        }

        public KeyControl this[Key key] => keys[key];

        public KeyControl aKey => this[Key.A];
        public KeyControl dKey => this[Key.D];
        public KeyControl sKey => this[Key.S];
        public KeyControl wKey => this[Key.W];
        public KeyControl tabKey => this[Key.Tab];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];

        internal override IEnumerable<InputControl> Controls => keys.Values;
    }

    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public static class InputSystem
    {
        /// <summary>Input arriving now is seen by the next frame's update (Time.frameCount + 1), as device events are.</summary>
        internal static int NextInputFrame => Time.frameCount + 1;

        /// <summary>
        /// alsoResetDontResetControls is ignored here. A mouse's position is left out of Pointer's
        /// reset list, so it survives this call even when the flag is true, whereas the Input
        /// System resets such controls too on that request.
        /// </summary>
        public static void ResetDevice(InputDevice device, bool alsoResetDontResetControls = false) => device?.ResetState();

        /// <summary>Device state changes apply at once here, so there is no queue to flush.</summary>
        public static void Update() { }

        /// <summary>Presses or lets go each enabled action bound to the button or, for a key, to its keyboard's anyKey.</summary>
        internal static void ButtonChanged(ButtonControl button)
        {
            var controls = button is KeyControl && button.device is Keyboard keyboard ? new[] { button, keyboard.anyKey } : new[] { button };
            foreach (InputAction action in InputAction.s_Enabled.ToArray())
            foreach (ButtonControl control in controls.Where(action.IsBoundTo))
            {
                if (control.isPressed) action.Press();
                else action.Release();
            }
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        private bool pressed;
        private int pressedFrame = -1, releasedFrame = -1;

        public virtual bool isPressed => pressed;
        public virtual bool wasPressedThisFrame => pressedFrame == Time.frameCount;
        public virtual bool wasReleasedThisFrame => releasedFrame == Time.frameCount;

        public float ReadValue() => isPressed ? 1f : 0f;
        public override object ReadValueAsObject() => ReadValue();

        /// <summary>Stand-in only: holds the button down.</summary>
        public void Press()
        {
            if (pressed) return;
            pressed = true;
            pressedFrame = InputSystem.NextInputFrame;
            InputSystem.ButtonChanged(this);
        }

        /// <summary>Stand-in only: lets the button go.</summary>
        public void Release()
        {
            if (!pressed) return;
            pressed = false;
            releasedFrame = InputSystem.NextInputFrame;
            InputSystem.ButtonChanged(this);
        }

        internal override void ResetState()
        {
            pressed = false;
            pressedFrame = releasedFrame = -1;
        }
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; }

        public KeyControl(Key keyCode) { this.keyCode = keyCode; }
    }

    /// <summary>Pressed while any key of its keyboard is.</summary>
    public class AnyKeyControl : ButtonControl
    {
        private readonly Keyboard keyboard;

        internal AnyKeyControl(Keyboard keyboard) { this.keyboard = keyboard; }

        public override bool isPressed => keyboard.allKeys.Any(k => k.isPressed);
        public override bool wasPressedThisFrame => keyboard.allKeys.Any(k => k.wasPressedThisFrame);
        public override bool wasReleasedThisFrame => keyboard.allKeys.Any(k => k.wasReleasedThisFrame);
    }

    public class Vector2Control : InputControl
    {
        private Vector2 value;

        public Vector2 ReadValue() => value;
        public override object ReadValueAsObject() => value;

        /// <summary>Stand-in only: sets the control's value (a pointer position, a delta, a scroll).</summary>
        public void Set(Vector2 newValue) => value = newValue;

        internal override void ResetState() => value = Vector2.zero;
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] array;

        public ReadOnlyArray(TValue[] array) { this.array = array; }

        public int Count => array?.Length ?? 0;
        public TValue this[int index] => array[index];

        public TValue[] ToArray() => array == null ? Array.Empty<TValue>() : (TValue[])array.Clone();

        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(array ?? Array.Empty<TValue>())).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator ReadOnlyArray<TValue>(TValue[] array) => new ReadOnlyArray<TValue>(array);
    }
}
