// Stand-in for the static side of Unity's Input System package: InputSystem (devices, onDeviceChange),
// InputDeviceChange, ReadOnlyArray<T>, InputActionAsset/InputActionReference, and the engine hook
// InputEngine.EndFrame that the frame loop calls after each frame.
// What it does: starts with one Keyboard, Mouse, Gamepad and Joystick added and enabled (devices lists
// them); onDeviceChange keeps its handlers, but no device is added or removed after the start.
// What it does not do: no input actions, bindings, action maps or control schemes (the action asset and
// reference are empty placeholders), no update modes, no settings, no remoting.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange
    {
        Added = 0,
    }

    public static class InputSystem
    {
        private static readonly List<InputDevice> s_Devices = new List<InputDevice>();

        private static readonly InputDevice[] s_DefaultDevices =
        {
            new Keyboard(),
            new Mouse(),
            new Gamepad(),
            new Joystick(),
        };

        static InputSystem()
        {
            foreach (InputDevice device in s_DefaultDevices)
            {
                AddDevice(device);
            }
        }

        internal static void ResetToDefaultDevices()
        {
            foreach (InputDevice device in s_Devices.ToArray())
            {
                if (Array.IndexOf(s_DefaultDevices, device) < 0)
                {
                    device.m_Added = false;
                    device.OnRemoved();
                }
            }
            s_Devices.Clear();
            foreach (InputDevice device in s_DefaultDevices)
            {
                s_Devices.Add(device);
                device.m_Added = true;
                device.m_Enabled = true;
                device.MakeCurrent();
                device.ResetToDefault();
                device.EndFrame();
            }
        }

        /// <summary>Raised when a device is added.</summary>
        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        /// <summary>The devices currently added.</summary>
        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(s_Devices.ToArray());

        private static void AddDevice(InputDevice device)
        {
            if (device.m_Added)
            {
                return;
            }
            s_Devices.Add(device);
            device.m_Added = true;
            device.MakeCurrent();
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
        }

        internal static List<InputDevice> deviceList => s_Devices;

        /// <summary>Runs the static constructor (the default devices) if it has not run yet.</summary>
        internal static void EnsureInitialized()
        {
        }
    }

    /// <summary>
    /// Engine hook: the frame loop calls EndFrame once at the end of every frame step; Reset puts the
    /// devices back as they start (for a loop reset between tests).
    /// </summary>
    internal static class InputEngine
    {
        /// <summary>
        /// Removes devices added later, re-adds and re-enables the four default ones (each current for its
        /// type again), and releases every control.
        /// </summary>
        internal static void Reset()
        {
            InputSystem.ResetToDefaultDevices();
        }

        /// <summary>Clears the one-frame press/release flags and per-frame deltas of every device.</summary>
        internal static void EndFrame()
        {
            foreach (InputDevice device in InputSystem.deviceList)
            {
                device.EndFrame();
            }
        }
    }

    /// <summary>An input action asset (empty placeholder: no maps or actions).</summary>
    public class InputActionAsset : ScriptableObject
    {
    }

    /// <summary>A reference to an action in an asset (empty placeholder).</summary>
    public class InputActionReference : ScriptableObject
    {
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>A read-only view of an array.</summary>
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] m_Array;

        internal ReadOnlyArray(TValue[] array)
        {
            m_Array = array;
        }

        public int Count => m_Array != null ? m_Array.Length : 0;

        public TValue this[int index]
        {
            get
            {
                if (m_Array == null || index < 0 || index >= m_Array.Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                return m_Array[index];
            }
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            if (m_Array == null)
            {
                yield break;
            }
            foreach (TValue v in m_Array)
            {
                yield return v;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
