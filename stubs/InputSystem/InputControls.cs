// Stand-in for the controls of Unity's Input System package (UnityEngine.InputSystem and
// UnityEngine.InputSystem.Controls): InputControl, InputControl<TValue>, AxisControl, ButtonControl,
// KeyControl, Vector2Control, StickControl, DpadControl.
// What it does: each control holds its current value, set only by a caller (a test): ButtonControl
// Press(), Vector2Control/StickControl SetValue(Vector2), DpadControl SetValue(Vector2) or its
// up/down/left/right buttons. wasPressedThisFrame is true from the press until the end of the next
// frame step (InputEngine.EndFrame clears it).
// What it does not do: no real device is read, no state memory/events/processors/interactions, no
// control paths or usages; a press also makes its device current for its type.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>Base of every control and device.</summary>
    public abstract class InputControl
    {
        internal InputDevice m_Device;

        /// <summary>Clears what lasts one frame (press/release flags, per-frame deltas).</summary>
        internal virtual void EndFrame()
        {
        }

        /// <summary>Releases the control (back to its resting value).</summary>
        internal virtual void ResetToDefault()
        {
        }
    }

    /// <summary>A control with a value of type TValue.</summary>
    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        /// <summary>The control's current value.</summary>
        public abstract TValue ReadValue();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A float control (triggers, the base of buttons).</summary>
    public class AxisControl : InputControl<float>
    {
        internal float m_Value;

        public override float ReadValue()
        {
            return m_Value;
        }
    }

    /// <summary>
    /// A button: pressed at 0.5 and above. Test-only: Press().
    /// </summary>
    public class ButtonControl : AxisControl
    {
        private const float PressPoint = 0.5f;

        private bool m_WasPressedThisFrame;

        public bool isPressed => m_Value >= PressPoint;

        /// <summary>True from the press until the end of the next frame step.</summary>
        public bool wasPressedThisFrame => m_WasPressedThisFrame;

        /// <summary>Test-only: sets the value to 1 (pressed).</summary>
        public void Press()
        {
            SetValue(1f);
        }

        /// <summary>Test-only: sets the value to 0 (released).</summary>
        public void Release()
        {
            SetValue(0f);
        }

        /// <summary>Sets an analog value (1 pressed, 0 released).</summary>
        internal void SetValue(float value)
        {
            bool was = isPressed;
            m_Value = value;
            bool now = isPressed;
            if (!was && now)
            {
                m_WasPressedThisFrame = true;
                m_Device?.MakeCurrentOnInput();
            }
        }

        internal override void EndFrame()
        {
            m_WasPressedThisFrame = false;
        }

        internal override void ResetToDefault()
        {
            SetValue(0f);
        }
    }

    /// <summary>A keyboard key.</summary>
    internal class KeyControl : ButtonControl
    {
    }

    /// <summary>A 2D value (pointer position, scroll, hat). Test-only: SetValue(Vector2).</summary>
    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 m_Value;

        /// <summary>When set, the value is a per-frame delta that goes back to zero at the end of a frame.</summary>
        internal bool m_ResetEachFrame;

        public override Vector2 ReadValue()
        {
            return m_Value;
        }

        /// <summary>Test-only: sets the value.</summary>
        public virtual void SetValue(Vector2 value)
        {
            m_Value = value;
            if (value.x != 0f || value.y != 0f)
            {
                m_Device?.MakeCurrentOnInput();
            }
        }

        internal override void EndFrame()
        {
            if (m_ResetEachFrame)
            {
                m_Value = new Vector2(0f, 0f);
            }
        }

        internal override void ResetToDefault()
        {
            m_Value = new Vector2(0f, 0f);
        }
    }

    /// <summary>A thumbstick (values in the unit circle).</summary>
    public class StickControl : Vector2Control
    {
    }

    /// <summary>A d-pad: four buttons read together as a 2D direction.</summary>
    public class DpadControl : Vector2Control
    {
        internal DpadControl(InputDevice device)
        {
            m_Device = device;
            up = new ButtonControl { m_Device = device };
            down = new ButtonControl { m_Device = device };
            left = new ButtonControl { m_Device = device };
            right = new ButtonControl { m_Device = device };
        }

        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }

        /// <summary>(right - left, up - down), normalized on diagonals.</summary>
        public override Vector2 ReadValue()
        {
            float x = (right.isPressed ? 1f : 0f) - (left.isPressed ? 1f : 0f);
            float y = (up.isPressed ? 1f : 0f) - (down.isPressed ? 1f : 0f);
            if (x != 0f && y != 0f)
            {
                float f = 1f / (float)Math.Sqrt(2.0);
                x *= f;
                y *= f;
            }
            return new Vector2(x, y);
        }

        /// <summary>Test-only: presses the buttons of a direction (components of 0.5 or more count).</summary>
        public override void SetValue(Vector2 value)
        {
            right.SetValue(value.x >= 0.5f ? 1f : 0f);
            left.SetValue(value.x <= -0.5f ? 1f : 0f);
            up.SetValue(value.y >= 0.5f ? 1f : 0f);
            down.SetValue(value.y <= -0.5f ? 1f : 0f);
        }

        internal override void EndFrame()
        {
            up.EndFrame();
            down.EndFrame();
            left.EndFrame();
            right.EndFrame();
        }

        internal override void ResetToDefault()
        {
            up.ResetToDefault();
            down.ResetToDefault();
            left.ResetToDefault();
            right.ResetToDefault();
        }
    }
}
