/*
 * Holds the input mode globally and raises OnChanged only when Set switches to a different mode;
 * it starts as MouseKeyboard, the enum's default value.
 */
using System;

public enum InputMode
{
    MouseKeyboard,
    Gamepad,
}

public static class InputModeState
{
    public static InputMode Current { get; private set; }
    public static bool IsGamepad     => Current == InputMode.Gamepad;
    public static bool IsMouseKeyboard => Current == InputMode.MouseKeyboard;

    public static event Action<InputMode> OnChanged;

    internal static void Set(InputMode mode)
    {
        if (Current == mode) return;
        Current = mode;
        OnChanged?.Invoke(Current);
    }
}
