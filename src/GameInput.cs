/*
 * Gives gameplay and UI code one place to read input, combining legacy Input keyboard and mouse
 * queries with Input System gamepads and generic joysticks. PollInputMode decides once per frame,
 * from fresh presses, whether keyboard/mouse or gamepad is active and records it in
 * InputModeState. Move and NavigateDirPressedThisFrame read only keys in keyboard mode; otherwise
 * they try the gamepad, then joysticks. Gamepad queries go through GetEffectiveGamepad, which
 * caches its pick for the frame. Deadzone, sensitivity and rumble settings come from
 * AudioSave.Data, and rumble runs as a coroutine on a hidden persistent object.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public static class GameInput
{
    public const float DefaultStickDeadzone = 0.25f;
    /// <summary>
    /// Per-frame cache for GetEffectiveGamepad; the -1 frame stamp makes the first call do a fresh
    /// lookup, since Time.frameCount is never negative.
    /// </summary>
    private static Gamepad _cachedPad;
    private static int _cachedPadFrame = -1;

    /// <summary>
    /// Created lazily by EnsureRumbleRunner; rumbleCoroutine holds the one running rumble so a new
    /// request can stop it.
    /// </summary>
    private static GamepadRumbleRunner rumbleRunner;
    private static Coroutine rumbleCoroutine;

    /// <summary>
    /// Treated as a radius: callers compare sqrMagnitude against its square, so a deadzone of 0.25
    /// gives a threshold of 0.0625.
    /// </summary>
    public static float StickDeadzone => AudioSave.Data.stickDeadzone;

    /// <summary>
    /// Starts at -1 so the very first PollInputMode call always runs.
    /// </summary>
    private static int _inputModeFrame = -1;

    // 输入模式：本帧键鼠有按下则切到键鼠，手柄有按键或摇杆出死区则切到手柄（每帧只判一次）
    public static void PollInputMode()
    {
        if (_inputModeFrame == Time.frameCount) return;
        _inputModeFrame = Time.frameCount;
        var pad = GetEffectiveGamepad();
        // Covers face buttons, Start, d-pad, shoulders, triggers and stick clicks; stick motion is
        // checked separately below.
        bool padPressed = pad != null && (pad.buttonSouth.wasPressedThisFrame || pad.buttonEast.wasPressedThisFrame
            || pad.buttonWest.wasPressedThisFrame || pad.buttonNorth.wasPressedThisFrame
            || pad.startButton.wasPressedThisFrame || pad.dpad.up.wasPressedThisFrame
            || pad.dpad.down.wasPressedThisFrame || pad.dpad.left.wasPressedThisFrame
            || pad.dpad.right.wasPressedThisFrame || pad.leftShoulder.wasPressedThisFrame
            || pad.rightShoulder.wasPressedThisFrame || pad.leftTrigger.wasPressedThisFrame
            || pad.rightTrigger.wasPressedThisFrame || pad.leftStickButton.wasPressedThisFrame
            || pad.rightStickButton.wasPressedThisFrame);
        // Input.anyKeyDown counts the pad's buttons too, so a pad press is not taken for a key.
        if (Input.anyKeyDown && !padPressed) { InputModeState.Set(InputMode.MouseKeyboard); return; }
        // With no fresh press and no stick past the deadzone, the mode stays as it was. For
        // example, a left stick at (0.2, 0.1) has sqrMagnitude 0.05, below 0.0625, so the right
        // stick is read instead.
        if (padPressed || (pad != null && GetMoveStickValue(pad).sqrMagnitude > StickDeadzone * StickDeadzone))
            InputModeState.Set(InputMode.Gamepad);
    }

    public static Gamepad GetEffectiveGamepad()
    {
        int frame = Time.frameCount;
        // Later calls in the same frame get the cached result, including a cached null.
        if (frame == _cachedPadFrame) return _cachedPad;
        _cachedPadFrame = frame;

        var pad = Gamepad.current;
        if (pad != null) { _cachedPad = pad; return pad; }

        // With no current pad, this falls back to the first Gamepad in device-list order.
        foreach (var device in InputSystem.devices)
            if (device is Gamepad gp) { _cachedPad = gp; return gp; }

        _cachedPad = null;
        return null;
    }

    public static Vector2 GetLeftStickValue(Gamepad pad)
        => pad == null ? Vector2.zero : pad.leftStick.ReadValue();

    public static Vector2 GetRightStickValue(Gamepad pad)
        => pad == null ? Vector2.zero : pad.rightStick.ReadValue();

    public static Vector2 GetMoveStickValue(Gamepad pad)
    {
        if (pad == null) return Vector2.zero;
        float deadzone = StickDeadzone * StickDeadzone;

        Vector2 left = GetLeftStickValue(pad);
        if (left.sqrMagnitude > deadzone) return left;

        // The right stick is returned without a deadzone check, so callers such as Move and
        // PollInputMode still compare the result against the deadzone themselves.
        return GetRightStickValue(pad);
    }

    /// <summary>
    /// First stick reading seen per joystick deviceId, used as its rest position so a stick that
    /// reports a nonzero centre does not count as movement.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<int, Vector2> _joyBaseline = new();

    /// <summary>
    /// Removing an entry makes the next GetEffectiveJoystickMove call take a new baseline from that
    /// device's current reading.
    /// </summary>
    public static void ResetJoystickBaseline(int deviceId) { _joyBaseline.Remove(deviceId); }
    public static void ResetAllJoystickBaselines() { _joyBaseline.Clear(); }

    public static Vector2 GetEffectiveJoystickMove()
    {
        float deadzone = StickDeadzone * StickDeadzone;
        foreach (var device in InputSystem.devices)
        {
            if (device is not Joystick joy || !joy.added || !joy.enabled) continue;
            Vector2 raw;
            // A device whose stick read throws is skipped, and the scan carries on.
            try { if (joy.stick == null) continue; raw = joy.stick.ReadValue(); }
            catch { continue; }

            // On the first read the offset is zero, so a device never yields movement in the frame
            // it is baselined, even while its stick is held.
            if (!_joyBaseline.TryGetValue(joy.deviceId, out var baseline))
            {
                baseline = raw;
                _joyBaseline[joy.deviceId] = baseline;
            }

            Vector2 offset = raw - baseline;
            // Returns the first joystick past the deadzone in device order. For example, baseline
            // (0, -0.1) and raw (0.6, -0.1) give offset (0.6, 0), sqrMagnitude 0.36 > 0.0625,
            // returned unchanged since its length is under 1.
            if (offset.sqrMagnitude > deadzone)
                return Vector2.ClampMagnitude(offset, 1f);
        }
        return Vector2.zero;
    }

    /// <summary>
    /// These return false when no gamepad is found, because the null-conditional result is compared
    /// with true.
    /// </summary>
    public static bool ButtonSouthPressedThisFrame()
        => GetEffectiveGamepad()?.buttonSouth.wasPressedThisFrame == true;

    public static bool ButtonEastPressedThisFrame()
        => GetEffectiveGamepad()?.buttonEast.wasPressedThisFrame == true;

    public static bool ButtonWestPressedThisFrame()
        => GetEffectiveGamepad()?.buttonWest.wasPressedThisFrame == true;

    public static bool ButtonNorthPressedThisFrame()
        => GetEffectiveGamepad()?.buttonNorth.wasPressedThisFrame == true;

    public static void PlayGamepadRumble(float lowFrequency, float highFrequency, float duration)
    {
        if (!AudioSave.Data.enableGamepadRumble) return;

        var pad = GetEffectiveGamepad();
        if (pad == null) return;

        float intensity = AudioSave.Data.gamepadRumbleIntensity;
        if (intensity <= 0f) return;

        pad.ResumeHaptics();
        // Speeds are scaled by the saved intensity and clamped to 0..1; for example, at intensity
        // 1.5 a speed of 0.8 becomes 1.0 and 0.4 becomes 0.6.
        lowFrequency = Mathf.Clamp01(lowFrequency * intensity);
        highFrequency = Mathf.Clamp01(highFrequency * intensity);
        // A floor of 0.05 s keeps a zero or negative duration from ending at once.
        duration = Mathf.Max(0.05f, duration);

        EnsureRumbleRunner();

        // Only one rumble runs at a time; stopping the old coroutine skips its zeroing step, and
        // the new coroutine sets the motor speeds instead.
        if (rumbleCoroutine != null)
        {
            rumbleRunner.StopCoroutine(rumbleCoroutine);
            rumbleCoroutine = null;
        }

        rumbleCoroutine = rumbleRunner.StartCoroutine(RumbleOnce(
            pad, lowFrequency, highFrequency, duration
        ));
    }

    private static void EnsureRumbleRunner()
    {
        if (rumbleRunner != null) return;

        // HideAndDontSave keeps the runner out of the hierarchy and saved scenes;
        // DontDestroyOnLoad keeps it alive across scene loads, so a rumble started before a load
        // still ends.
        var runnerObj = new GameObject("[GamepadRumbleRunner]");
        runnerObj.hideFlags = HideFlags.HideAndDontSave;
        Object.DontDestroyOnLoad(runnerObj);
        rumbleRunner = runnerObj.AddComponent<GamepadRumbleRunner>();
    }

    private static System.Collections.IEnumerator RumbleOnce(
        Gamepad pad,
        float low,
        float high,
        float duration
    )
    {
        if (pad == null) yield break;

        pad.ResumeHaptics();
        pad.SetMotorSpeeds(low, high);

        // A realtime wait keeps the pulse length independent of Time.timeScale, including while
        // the game is paused at zero.
        yield return new WaitForSecondsRealtime(duration);

        if (pad != null)
            pad.SetMotorSpeeds(0f, 0f);

        // Clearing the handle tells PlayGamepadRumble there is nothing left to stop.
        rumbleCoroutine = null;
    }

    /// <summary>
    /// Empty component whose only job is to host coroutines, since a static class cannot start one.
    /// </summary>
    private sealed class GamepadRumbleRunner : MonoBehaviour { }

    public static bool UILeftClickPressedThisFrame()
    {
        if (Input.GetMouseButtonDown(0)) return true;

        if (GetEffectiveGamepad()?.buttonSouth.wasPressedThisFrame == true) return true;

        // 扳机作为左键 — 背包/商店/书/相机等面板的"选中"动作
        var joy = Joystick.current;
        if (joy != null && joy.trigger != null && joy.trigger.wasPressedThisFrame) return true;

        return false;
    }

    public static bool UIRightClickPressedThisFrame()
    {
        if (Input.GetMouseButtonDown(1)) return true;

        var pad = GetEffectiveGamepad();
        if (pad == null) return false;

        // Either stick click or West counts as a UI right click alongside the right mouse button.
        if (pad.leftStickButton.wasPressedThisFrame || pad.rightStickButton.wasPressedThisFrame)
            return true;

        return pad.buttonWest.wasPressedThisFrame;
    }

    // 肩键旋转 hold box 物品（相机 / 未来其他箱格）
    public static bool UIRotateLeftPressedThisFrame()
    {
        var pad = GetEffectiveGamepad();
        return pad != null && pad.leftShoulder.wasPressedThisFrame;
    }

    public static bool UIRotateRightPressedThisFrame()
    {
        var pad = GetEffectiveGamepad();
        return pad != null && pad.rightShoulder.wasPressedThisFrame;
    }

    /// <summary>
    /// Q and E pair with the triggers here and with the shoulders in UIShoulderLeftPressed and
    /// UIShoulderRightPressed, so one key press satisfies both kinds of query.
    /// </summary>
    public static bool UILeftPressed()
    {
        if (Input.GetKeyDown(KeyCode.Q)) return true;
        var pad = GetEffectiveGamepad();
        return pad != null && pad.leftTrigger.wasPressedThisFrame;
    }

    public static bool UIRightPressed()
    {
        if (Input.GetKeyDown(KeyCode.E)) return true;
        var pad = GetEffectiveGamepad();
        return pad != null && pad.rightTrigger.wasPressedThisFrame;
    }

    public static bool UIShoulderLeftPressed()
    {
        if (Input.GetKeyDown(KeyCode.Q)) return true;
        var pad = GetEffectiveGamepad();
        return pad != null && pad.leftShoulder.wasPressedThisFrame;
    }

    public static bool UIShoulderRightPressed()
    {
        if (Input.GetKeyDown(KeyCode.E)) return true;
        var pad = GetEffectiveGamepad();
        return pad != null && pad.rightShoulder.wasPressedThisFrame;
    }

    // 左箱 HUD shortcut（本地宠物 folder header）：LB
    // caller 已经知道 broadcast 目标身份，自己判一次最干净，不靠全局 BlocksHudShortcuts
    public static bool HudLeftShoulderPressedThisFrame(Transform caller)
    {
        // BlocksHudShortcutsFor decides per caller whether this HUD may react; with no UIManager
        // instance the shortcut is never blocked.
        if (UIManager.Instance != null && UIManager.Instance.BlocksHudShortcutsFor(caller)) return false;
        var pad = GetEffectiveGamepad();
        return pad != null && pad.leftShoulder.wasPressedThisFrame;
    }

    // 右箱 HUD shortcut（远端 folder header）：RB
    public static bool HudRightShoulderPressedThisFrame(Transform caller)
    {
        if (UIManager.Instance != null && UIManager.Instance.BlocksHudShortcutsFor(caller)) return false;
        var pad = GetEffectiveGamepad();
        return pad != null && pad.rightShoulder.wasPressedThisFrame;
    }

    // 右扳机 follow shortcut — 右侧扳机（R2）
    public static bool HudRightTriggerPressedThisFrame(Transform caller)
    {
        if (UIManager.Instance != null && UIManager.Instance.BlocksHudShortcutsFor(caller)) return false;
        var pad = GetEffectiveGamepad();
        return pad != null && pad.rightTrigger.wasPressedThisFrame;
    }

    // 战斗 HUD 专属 trigger — 只看 BlocksHudShortcuts（全局），不带 caller
    private static bool BlocksBattleHudShortcuts =>
        UIManager.Instance != null && UIManager.Instance.BlocksHudShortcuts;

    // 战斗技能（Toggle）— 键盘 R / 手柄十字键方向键上
    public static bool BattleSkillPressedThisFrame()
    {
        if (BlocksBattleHudShortcuts) return false;
        if (Input.GetKeyDown(KeyCode.R)) return true;
        var pad = GetEffectiveGamepad();
        return pad != null && pad.dpad.up.wasPressedThisFrame;
    }

    // 战斗快捷栏道具槽选择 — 键盘 1/2/3，手柄方向键 左/下/右
    public static int BattleQuickItemSlotPressedThisFrame()
    {
        // Returns -1 when no slot is chosen. Keys 1 to 3 map to 0 to 2 by offsetting from Alpha1,
        // and keys are checked before the d-pad, so a key wins when both happen in one frame.
        if (BlocksBattleHudShortcuts) return -1;

        for (int i = 0; i < 3; i++)
            if (Input.GetKeyDown(KeyCode.Alpha1 + i)) return i;

        var pad = GetEffectiveGamepad();
        if (pad == null) return -1;
        if (pad.dpad.left.wasPressedThisFrame)  return 0;
        if (pad.dpad.down.wasPressedThisFrame)  return 1;
        if (pad.dpad.right.wasPressedThisFrame) return 2;
        return -1;
    }

    public static bool ActionPressed()
    {
        // Same sources as UILeftClickPressedThisFrame, except that F replaces the left mouse
        // button.
        if (Input.GetKeyDown(KeyCode.F)) return true;
        if (GetEffectiveGamepad()?.buttonSouth.wasPressedThisFrame == true) return true;

        // 扳机作为交互 — 捡蛋 / 搜罗等世界交互统一响应
        var joy = Joystick.current;
        if (joy != null && joy.trigger != null && joy.trigger.wasPressedThisFrame) return true;

        return false;
    }

    public static bool TabPressedThisFrame()
    {
        if (Input.GetKeyDown(KeyCode.Tab)) return true;
        return GetEffectiveGamepad()?.buttonNorth.wasPressedThisFrame == true;
    }

    public static bool SpacePressedThisFrame()
    {
        if (Input.GetKeyDown(KeyCode.Space)) return true;
        return GetEffectiveGamepad()?.buttonWest.wasPressedThisFrame == true;
    }

    public static bool EscapePressed()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) return true;
        return GetEffectiveGamepad()?.buttonEast.wasPressedThisFrame == true;
    }

    // Menu 按键：ESC / Menu 键盘 + Start 键 (手柄)
    public static bool MenuPressed()
    {
        // Escape satisfies both MenuPressed and EscapePressed, so a caller checking both in one
        // frame sees it twice.
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Menu)) return true;
        var pad = GetEffectiveGamepad();
        return pad != null && pad.startButton.wasPressedThisFrame;
    }

    // UI 专用取消（Back）：ESC、Menu 键盘、Start 手柄、East 按钮
    public static bool UICancelPressed()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) return true;

        // Menu 键 (Unity Input 路径)
        if (Input.GetKeyDown(KeyCode.Menu)) return true;

        var pad = GetEffectiveGamepad();
        if (pad != null && pad.startButton.wasPressedThisFrame) return true;

        // East (Xbox B / PS5 Circle)
        return pad?.buttonEast.wasPressedThisFrame == true;
    }

    // 返回单轴方向
    public static Vector2Int NavigateDirPressedThisFrame()
    {
        // 鼠标键盘独立路径 — 避免手柄默认值吞掉键盘输入
        if (InputModeState.IsMouseKeyboard)
        {
            // When several keys go down in the same frame, the check order sets priority: left,
            // then right, up, down.
            if (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow))  return Vector2Int.left;
            if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow)) return Vector2Int.right;
            if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow))    return Vector2Int.up;
            if (Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.DownArrow))  return Vector2Int.down;
            return Vector2Int.zero;
        }

        // While a pad is present, the joystick hat is never read, even if the pad saw no d-pad
        // press this frame.
        var pad = GetEffectiveGamepad();
        if (pad != null)
        {
            if (pad.dpad.left.wasPressedThisFrame)  return Vector2Int.left;
            if (pad.dpad.right.wasPressedThisFrame) return Vector2Int.right;
            if (pad.dpad.up.wasPressedThisFrame)    return Vector2Int.up;
            if (pad.dpad.down.wasPressedThisFrame)  return Vector2Int.down;
            return Vector2Int.zero;
        }

        var joy = Joystick.current;
        if (joy != null && joy.hatswitch != null)
        {
            // HID hat 用 ReadValue + 阈值判定方向
            Vector2 h = joy.hatswitch.ReadValue();
            // The hat is read as a held value, not a press, so this path returns a direction on
            // every frame the hat is held; on diagonals, horizontal wins.
            if (h.x < -0.5f) return Vector2Int.left;
            if (h.x >  0.5f) return Vector2Int.right;
            if (h.y >  0.5f) return Vector2Int.up;
            if (h.y < -0.5f) return Vector2Int.down;
        }

        return Vector2Int.zero;
    }

    public static Vector2 Move()
    {
        float deadzone = StickDeadzone * StickDeadzone;

        // 鼠标键盘独立路径 — 避免手柄默认值吞掉键盘输入
        if (InputModeState.IsMouseKeyboard)
        {
            // Opposite keys cancel out; a diagonal (1, 1) has length about 1.41 and is clamped to
            // about (0.71, 0.71).
            Vector2 kbMove = Vector2.zero;

            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
                kbMove.y += 1;
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
                kbMove.y -= 1;
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
                kbMove.x -= 1;
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
                kbMove.x += 1;

            if (kbMove.sqrMagnitude > 0f)
                return Vector2.ClampMagnitude(kbMove, 1f);

            return Vector2.zero;
        }

        var pad = GetEffectiveGamepad();
        if (pad != null)
        {
            Vector2 gamepadMove = GetMoveStickValue(pad);

            // A pad inside the deadzone is ignored, and the joystick scan below still runs.
            if (gamepadMove.sqrMagnitude > deadzone)
            {
                float gamepadSensitivity = AudioSave.Data.moveStickSensitivity;
                // Sensitivity scales the stick before clamping; for example, a stick at 0.5 with
                // sensitivity 1.5 gives 0.75, and any result longer than 1 is capped.
                return Vector2.ClampMagnitude(gamepadMove * gamepadSensitivity, 1f);
            }
        }

        // 通用摇杆轮询，以各设备首次读数为基准
        Vector2 joyMove = GetEffectiveJoystickMove();
        if (joyMove != Vector2.zero) return joyMove;

        return Vector2.zero;
    }
}
