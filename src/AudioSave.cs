/*
 * Keeps one lazily loaded settings object in memory and stores it as indented JSON in the app's
 * persistent data folder. Each setter edits that object, clamps any numbers it takes, and writes
 * the whole file back. Loading fills fixed values for keys missing from older files, clamps the
 * gamepad values, and pushes the audio volumes to AudioManager. Mute and volume changes reach
 * AudioManager immediately, while gamepad and snap settings are only stored for other code to
 * read.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// JSON 持久化存档
/// </summary>
[Serializable]
public class AudioSettingsData
{
    public bool isMuted = false;
    public bool isPixelFont = false;
    public bool isAttackMouseDirection = false;
    public bool enableBagItemSnap = false;
    
    public float masterVolume = 1f;    // 0-1 线性
    public float musicVolume = 0.5f;    // 0-1 线性
    public float sfxVolume = 1f;        // 0-1 线性
    public bool openKeyPrompt = true;
    
    public bool isShowDamage = true;
    public float moveStickSensitivity = 1f;   // 移动/视角右摇杆
    public float uiCursorSensitivity  = 1f;   // UI 虚拟光标左摇杆

    public float stickDeadzone = 0.25f;
    public bool enableGamepadRumble = true;
    public float gamepadRumbleIntensity = 1f;

    public bool bagItemSnapUseRightStick = true;
}

public class AudioSave
{

    public const float GamepadSensitivityMin = 0.5f;
    public const float GamepadSensitivityMax = 2f;

    public const float StickDeadzoneMin = 0.1f;
    public const float StickDeadzoneMax = 0.4f;
    private static readonly string SavePath =
        Path.Combine(Application.persistentDataPath, AppData.audioSaveKey);

    /// <summary>
    /// Null until Data is first read or Load runs, and Save reads this field directly, so one of
    /// those must happen before Save.
    /// </summary>
    private static AudioSettingsData currentData;

    /// <summary>当前生效设置（只读）</summary>
    public static AudioSettingsData Data
    {
        get
        {
            if (currentData == null) Load();
            return currentData;
        }
    }

    /// <summary>是否静音（总闸）</summary>
    public static bool IsMuted => Data.isMuted;

    /// <summary>一键静音 / 取消静音</summary>
    public static void SetMute(bool mute)
    {
        Data.isMuted = mute;
        ApplyToAudioManager();          // 立即生效
        Save();                         // 持久化
    }

    /// <summary>保存到磁盘</summary>
    public static void Save()
    {
        var json = JsonUtility.ToJson(currentData, true);
        File.WriteAllText(SavePath, json);
        Debug.Log($"音频存档:"+json);
    }

    /// <summary>从磁盘读取（找不到就用默认）</summary>
    public static void Load()
    {
        if (File.Exists(SavePath))
        {
            var json = File.ReadAllText(SavePath);
            // Malformed JSON throws ArgumentException and falls back to defaults, as does a null
            // result; in that case the file on disk stays unchanged until the next Save.
            try { currentData = JsonUtility.FromJson<AudioSettingsData>(json); }
            catch (ArgumentException) { currentData = null; }
            if (currentData == null)
            {
                currentData = new AudioSettingsData();
                ApplyToAudioManager();
                return;
            }
            // Keys absent from the file get fixed values by searching the raw text. A missing
            // enableBagItemSnap becomes true and a missing bagItemSnapUseRightStick becomes false,
            // the reverse of a fresh AudioSettingsData.
            MigrateGamepadSettings(json);
            // Keeps hand-edited values in range; for example, a sensitivity of 5 loads as 2 and a
            // deadzone of 0 as 0.1, while the file keeps the old value until the next Save.
            currentData.moveStickSensitivity = ClampGamepadSensitivity(currentData.moveStickSensitivity);
            currentData.uiCursorSensitivity = ClampGamepadSensitivity(currentData.uiCursorSensitivity);
            currentData.stickDeadzone = ClampStickDeadzone(currentData.stickDeadzone);
            currentData.gamepadRumbleIntensity = ClampGamepadRumbleIntensity(currentData.gamepadRumbleIntensity);
            Debug.Log($"音频读档:"+json);
        }
        else
        {
            currentData = new AudioSettingsData();
            // Writes the default file on the first run, so later loads find every key present.
            Save();                     // 首次生成
        }
        ApplyToAudioManager();          // 把存档推给 AudioManager
    }

    /* -------------- 便捷接口 -------------- */

    /// <summary>批量设置音量，一次写盘</summary>
    public static void SetVolume(float master, float music, float sfx)
    {
        // Values are clamped to 0–1 before they are stored, so a slider overshoot of 1.2 saves as
        // 1.
        Data.masterVolume = Mathf.Clamp01(master);
        Data.musicVolume  = Mathf.Clamp01(music);
        Data.sfxVolume    = Mathf.Clamp01(sfx);
        ApplyToAudioManager();
        Save();
    }

    /// <summary>手柄灵敏度（0.5–2.0）；写盘，并沿用当前死区与震动设置</summary>
    public static void SetGamepadSensitivity(float move, float ui)
    {
        Data.moveStickSensitivity = ClampGamepadSensitivity(move);
        Data.uiCursorSensitivity = ClampGamepadSensitivity(ui);
        Save();
    }

    public static void SetStickDeadzone(float deadzone)
    {
        Data.stickDeadzone = ClampStickDeadzone(deadzone);
        Save();
    }

    /// <summary>手柄震动全局开关与强度（0–1）</summary>
    public static void SetGamepadRumble(bool enabled, float intensity)
    {
        Data.enableGamepadRumble = enabled;
        Data.gamepadRumbleIntensity = ClampGamepadRumbleIntensity(intensity);
        Save();
    }

    public static void SetBagItemSnap(bool enabled, bool useRightStick)
    {
        Data.enableBagItemSnap = enabled;
        Data.bagItemSnapUseRightStick = useRightStick;
        Save();
    }

    private static float ClampGamepadSensitivity(float value)
    {
        return Mathf.Clamp(value, GamepadSensitivityMin, GamepadSensitivityMax);
    }

    private static float ClampStickDeadzone(float value)
    {
        return Mathf.Clamp(value, StickDeadzoneMin, StickDeadzoneMax);
    }

    private static float ClampGamepadRumbleIntensity(float value)
    {
        return Mathf.Clamp01(value);
    }

    private static void MigrateGamepadSettings(string json)
    {
        if (!json.Contains("stickDeadzone"))
        {
            currentData.stickDeadzone = 0.25f;
        }

        if (!json.Contains("enableGamepadRumble"))
        {
            currentData.enableGamepadRumble = true;
        }

        if (!json.Contains("gamepadRumbleIntensity"))
        {
            currentData.gamepadRumbleIntensity = 1f;
        }

        if (!json.Contains("enableBagItemSnap"))
        {
            currentData.enableBagItemSnap = true;
        }

        if (!json.Contains("bagItemSnapUseRightStick"))
        {
            currentData.bagItemSnapUseRightStick = false;
        }
    }

    /// <summary>把当前存档推给 AudioManager</summary>
    public static void ApplyToAudioManager()
    {
        // Does nothing before AudioManager exists, so settings loaded earlier reach the mixer only
        // when this is called again later.
        if (!AudioManager.Instance) return;
        if (Data.isMuted)
        {
            // Mute sets master to 0 (−80 dB) and leaves the music and SFX parameters as they were.
            // The stored volumes are untouched, so unmuting restores them on the next apply.
            AudioManager.Instance.SetMasterVolume(0f);
            return;
        }
        AudioManager.Instance.SetMasterVolume(Data.masterVolume);
        AudioManager.Instance.SetMusicVolume(Data.musicVolume);
        AudioManager.Instance.SetSFXVolume(Data.sfxVolume);
    }
}
