// Stand-in for the legacy UnityEngine.Input class (Unity's old input manager).
// What it does: answers from the same device state as the Input System stand-in: keys from
// Keyboard.current (each KeyCode mapped to the Key of the same name: Return -> Enter, AlphaN -> DigitN,
// Menu -> ContextMenu; Mouse0/1/2 -> the mouse buttons), mouse buttons, position and scroll from
// Mouse.current. anyKeyDown also counts the gamepad
// and joystick buttons (not d-pads or sticks, which the old input manager reads as axes). "Down" means pressed since the
// previous frame step ended.
// What it does not do: no axes or virtual buttons (GetAxis/GetButton), no touches, no IME, no key
// repeat; a KeyCode with no Key of its name reads as never pressed.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly Dictionary<KeyCode, UnityEngine.InputSystem.Key?> s_KeyMap =
            new Dictionary<KeyCode, UnityEngine.InputSystem.Key?>();

        private static UnityEngine.InputSystem.Key? MapKey(KeyCode code)
        {
            if (s_KeyMap.TryGetValue(code, out UnityEngine.InputSystem.Key? mapped))
            {
                return mapped;
            }
            string name = code.ToString();
            if (name == "Return")
            {
                name = "Enter";
            }
            else if (name == "Menu")
            {
                name = "ContextMenu";
            }
            else if (name.Length == 6 && name.StartsWith("Alpha", StringComparison.Ordinal) && char.IsDigit(name[5]))
            {
                name = "Digit" + name[5];
            }
            mapped = Enum.TryParse(name, false, out UnityEngine.InputSystem.Key key)
                     && key != UnityEngine.InputSystem.Key.None
                ? key
                : (UnityEngine.InputSystem.Key?)null;
            s_KeyMap[code] = mapped;
            return mapped;
        }

        private static ButtonControl MouseButton(int button)
        {
            UnityEngine.InputSystem.Mouse mouse = UnityEngine.InputSystem.Mouse.current;
            if (mouse == null)
            {
                return null;
            }
            switch (button)
            {
                case 0: return mouse.leftButton;
                case 1: return mouse.rightButton;
                case 2: return mouse.middleButton;
                default: return null;
            }
        }

        private static ButtonControl Control(KeyCode code)
        {
            string name = code.ToString();
            if (name.Length == 6 && name.StartsWith("Mouse", StringComparison.Ordinal) && char.IsDigit(name[5]))
            {
                return MouseButton(name[5] - '0');
            }
            UnityEngine.InputSystem.Keyboard keyboard = UnityEngine.InputSystem.Keyboard.current;
            UnityEngine.InputSystem.Key? key = MapKey(code);
            if (keyboard == null || key == null)
            {
                return null;
            }
            return keyboard[key.Value];
        }

        /// <summary>Whether the key is held.</summary>
        public static bool GetKey(KeyCode key)
        {
            ButtonControl c = Control(key);
            return c != null && c.isPressed;
        }

        /// <summary>Whether the key went down since the previous frame step.</summary>
        public static bool GetKeyDown(KeyCode key)
        {
            ButtonControl c = Control(key);
            return c != null && c.wasPressedThisFrame;
        }

        /// <summary>Whether mouse button 0 (left), 1 (right) or 2 (middle) went down since the previous frame step.</summary>
        public static bool GetMouseButtonDown(int button)
        {
            ButtonControl c = MouseButton(button);
            return c != null && c.wasPressedThisFrame;
        }

        /// <summary>Whether any key, mouse button or gamepad/joystick button went down since the previous frame step.</summary>
        public static bool anyKeyDown
        {
            get
            {
                UnityEngine.InputSystem.Keyboard keyboard = UnityEngine.InputSystem.Keyboard.current;
                if (keyboard != null)
                {
                    foreach (KeyControl k in keyboard.allKeys)
                    {
                        if (k.wasPressedThisFrame)
                        {
                            return true;
                        }
                    }
                }
                for (int i = 0; i < 3; i++)
                {
                    ButtonControl b = MouseButton(i);
                    if (b != null && b.wasPressedThisFrame)
                    {
                        return true;
                    }
                }
                foreach (UnityEngine.InputSystem.InputDevice device in UnityEngine.InputSystem.InputSystem.devices)
                {
                    if (device is UnityEngine.InputSystem.Gamepad || device is UnityEngine.InputSystem.Joystick)
                    {
                        foreach (UnityEngine.InputSystem.InputControl c in device.m_Controls)
                        {
                            if (c is ButtonControl b && b.wasPressedThisFrame)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>Mouse position in screen pixels (z = 0).</summary>
        public static Vector3 mousePosition
        {
            get
            {
                UnityEngine.InputSystem.Mouse mouse = UnityEngine.InputSystem.Mouse.current;
                if (mouse == null)
                {
                    return new Vector3(0f, 0f, 0f);
                }
                Vector2 p = mouse.position.ReadValue();
                return new Vector3(p.x, p.y, 0f);
            }
        }

        /// <summary>This frame's scroll delta.</summary>
        public static Vector2 mouseScrollDelta
        {
            get
            {
                UnityEngine.InputSystem.Mouse mouse = UnityEngine.InputSystem.Mouse.current;
                return mouse != null ? mouse.scroll.ReadValue() : new Vector2(0f, 0f);
            }
        }
    }
}
