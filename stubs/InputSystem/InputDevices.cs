// Stand-in for the devices of Unity's Input System package (UnityEngine.InputSystem): InputDevice,
// Gamepad, Joystick, Keyboard, Mouse and the Key enum.
// What it does: one keyboard, mouse, gamepad and joystick exist from the start (InputSystem adds them),
// with nothing pressed and sticks at rest; X.current is the device of that type last added or last
// given input. Controls are driven only by a caller (a test): Keyboard.current.Press(Key)/Release(Key);
// gamepad.buttonSouth.Press(); gamepad.leftStick.SetValue(v); mouse.rightButton.Press().
// What it does not do: no hardware, no layouts or control paths, no text input, no haptics output
// (motor speeds are only stored).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>Keyboard keys (the subset this stand-in maps from UnityEngine.KeyCode).</summary>
    public enum Key
    {
        None = 0,
        Space,
        Enter,
        Tab,
        A, D, E, F, G, Q, R, S, W,
        Digit1, Digit2, Digit3,
        ContextMenu,
        Escape,
        LeftArrow,
        RightArrow,
        UpArrow,
        DownArrow,
    }

    /// <summary>Base of the devices.</summary>
    public abstract class InputDevice : InputControl
    {
        private static int s_NextDeviceId = 1;

        internal readonly List<InputControl> m_Controls = new List<InputControl>();
        internal bool m_Added;
        internal bool m_Enabled = true;

        internal InputDevice()
        {
            m_Device = this;
            deviceId = s_NextDeviceId++;
        }

        /// <summary>Whether the device is in InputSystem.devices.</summary>
        public bool added => m_Added;

        /// <summary>Whether the device is enabled (every device is, here).</summary>
        public bool enabled => m_Enabled;

        /// <summary>Unique id of the device.</summary>
        public int deviceId { get; }

        internal T Control<T>(T control) where T : InputControl
        {
            control.m_Device = this;
            m_Controls.Add(control);
            return control;
        }

        /// <summary>Makes the device current for its type when it gets input.</summary>
        internal void MakeCurrentOnInput()
        {
            if (m_Added)
            {
                MakeCurrent();
            }
        }

        internal virtual void MakeCurrent()
        {
        }

        /// <summary>Called when the device leaves InputSystem.devices.</summary>
        internal virtual void OnRemoved()
        {
        }

        internal override void EndFrame()
        {
            foreach (InputControl c in m_Controls)
            {
                c.EndFrame();
            }
        }

        internal override void ResetToDefault()
        {
            foreach (InputControl c in m_Controls)
            {
                c.ResetToDefault();
            }
        }
    }

    /// <summary>A gamepad with the standard buttons, d-pad and two sticks.</summary>
    public class Gamepad : InputDevice
    {
        private static Gamepad s_Current;

        internal Gamepad()
        {
            buttonSouth = Control(new ButtonControl());
            buttonEast = Control(new ButtonControl());
            buttonWest = Control(new ButtonControl());
            buttonNorth = Control(new ButtonControl());
            leftShoulder = Control(new ButtonControl());
            rightShoulder = Control(new ButtonControl());
            leftTrigger = Control(new ButtonControl());
            rightTrigger = Control(new ButtonControl());
            leftStickButton = Control(new ButtonControl());
            rightStickButton = Control(new ButtonControl());
            startButton = Control(new ButtonControl());
            dpad = Control(new DpadControl(this));
            leftStick = Control(new StickControl());
            rightStick = Control(new StickControl());
        }

        /// <summary>The gamepad last added or last given input; null when none.</summary>
        public static Gamepad current
        {
            get
            {
                InputSystem.EnsureInitialized();
                return s_Current;
            }
        }

        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
        public ButtonControl leftStickButton { get; }
        public ButtonControl rightStickButton { get; }
        public ButtonControl startButton { get; }
        public DpadControl dpad { get; }
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }

        internal float m_LowFrequencyMotorSpeed;
        internal float m_HighFrequencyMotorSpeed;
        internal bool m_HapticsPaused;

        /// <summary>Stores the rumble motor speeds (0..1); nothing vibrates here.</summary>
        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            m_LowFrequencyMotorSpeed = lowFrequency;
            m_HighFrequencyMotorSpeed = highFrequency;
        }

        /// <summary>Un-pauses haptics.</summary>
        public void ResumeHaptics()
        {
            m_HapticsPaused = false;
        }

        internal override void MakeCurrent()
        {
            s_Current = this;
        }

        internal override void OnRemoved()
        {
            if (s_Current == this)
            {
                s_Current = null;
            }
        }

        internal override void ResetToDefault()
        {
            base.ResetToDefault();
            m_LowFrequencyMotorSpeed = 0f;
            m_HighFrequencyMotorSpeed = 0f;
            m_HapticsPaused = false;
        }
    }

    /// <summary>A generic joystick: trigger, stick and hat switch.</summary>
    public class Joystick : InputDevice
    {
        private static Joystick s_Current;

        internal Joystick()
        {
            trigger = Control(new ButtonControl());
            stick = Control(new StickControl());
            hatswitch = Control(new DpadControl(this));
        }

        /// <summary>The joystick last added or last given input; null when none.</summary>
        public static Joystick current
        {
            get
            {
                InputSystem.EnsureInitialized();
                return s_Current;
            }
        }

        public ButtonControl trigger { get; }
        public StickControl stick { get; }

        /// <summary>The hat switch (a d-pad; SetValue presses its directions).</summary>
        public Vector2Control hatswitch { get; }

        internal override void MakeCurrent()
        {
            s_Current = this;
        }

        internal override void OnRemoved()
        {
            if (s_Current == this)
            {
                s_Current = null;
            }
        }
    }

    /// <summary>
    /// A keyboard. Test-only: Press(Key) / Release(Key).
    /// </summary>
    public class Keyboard : InputDevice
    {
        private static Keyboard s_Current;
        private readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();

        internal Keyboard()
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key != Key.None)
                {
                    m_Keys[key] = Control(new KeyControl());
                }
            }
        }

        /// <summary>The keyboard last added or last given input; null when none.</summary>
        public static Keyboard current
        {
            get
            {
                InputSystem.EnsureInitialized();
                return s_Current;
            }
        }

        /// <summary>The control of a key.</summary>
        internal KeyControl this[Key key]
        {
            get
            {
                if (!m_Keys.TryGetValue(key, out KeyControl control))
                {
                    throw new ArgumentOutOfRangeException(nameof(key));
                }
                return control;
            }
        }

        internal IEnumerable<KeyControl> allKeys => m_Keys.Values;

        /// <summary>Test-only: presses a key.</summary>
        public void Press(Key key)
        {
            this[key].Press();
        }

        /// <summary>Test-only: releases a key.</summary>
        public void Release(Key key)
        {
            this[key].Release();
        }

        internal override void MakeCurrent()
        {
            s_Current = this;
        }

        internal override void OnRemoved()
        {
            if (s_Current == this)
            {
                s_Current = null;
            }
        }
    }

    /// <summary>
    /// A mouse: position, scroll (a per-frame delta, back to zero after each frame step) and buttons.
    /// </summary>
    public class Mouse : InputDevice
    {
        private static Mouse s_Current;

        internal Mouse()
        {
            position = Control(new Vector2Control());
            scroll = Control(new Vector2Control { m_ResetEachFrame = true });
            leftButton = Control(new ButtonControl());
            rightButton = Control(new ButtonControl());
            middleButton = Control(new ButtonControl());
        }

        /// <summary>The mouse last added or last given input; null when none.</summary>
        public static Mouse current
        {
            get
            {
                InputSystem.EnsureInitialized();
                return s_Current;
            }
        }

        /// <summary>Pointer position in screen pixels.</summary>
        internal Vector2Control position { get; }

        public Vector2Control scroll { get; }
        internal ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        internal ButtonControl middleButton { get; }

        internal override void MakeCurrent()
        {
            s_Current = this;
        }

        internal override void OnRemoved()
        {
            if (s_Current == this)
            {
                s_Current = null;
            }
        }
    }
}
