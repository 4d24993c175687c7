/*
 * Opens the settings screen built by MenuScene through UIManager and checks the pause, the applied
 * choices and what is written: progress fields go to the save file in SaveFolder, audio settings
 * to AudioSave's private SavePath. The second test fills that file in an older format and checks
 * that it is read without being rewritten.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 5, the settings screen, opened and closed through the screen stack (the pause and the resume).</summary>
public class SettingsTests : GameTest
{
    static string SettingsFile => (string)typeof(AudioSave).GetField("SavePath", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

    AppSaveData SavedProgress() => JsonConvert.DeserializeObject<AppSaveData>(File.ReadAllText(Path.Combine(SaveFolder, "DataSavefile.sav")));

    [Fact]
    public void SettingsOpenedFromTheTitleMenuPauseTheGameApplyTheChoicesAndAreSavedOnClose()
    {
        MenuScene.Managers();
        UISetting setting = MenuScene.Setting();
        UIMain menu = MenuScene.TitleMenu();
        Step();

        menu.OnClickSet();
        Assert.Same(setting.gameObject, UIManager.Instance.GetCurrentUI());
        Assert.Equal(0f, Time.timeScale);
        MenuScene.Get<Slider>(setting, "mainVolume").value = 0.4f;
        MenuScene.Get<Toggle>(setting, "muted").isOn = true;
        // Language option 0 is Chinese, so after ten frames the localized title shows the Chinese
        // text set in MenuScene.Setting.
        MenuScene.Get<TMP_Dropdown>(setting, "language").value = 0;
        MenuScene.Get<Slider>(setting, "weaponOpaticSlider").value = 0.5f;
        Step(10);
        Assert.Equal("设置", setting.transform.Find("Title").GetComponent<TextMeshProUGUI>().text);
        // While the screen is open the save still holds 0.8, not the slider's 0.5; the new value
        // is written only by Close.
        Assert.Equal(0.8f, SavedProgress().weaponOpatic);

        setting.Close();

        Assert.False(setting.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal((0.5f, LanguageManager.Language.Chinese), (SavedProgress().weaponOpatic, SavedProgress().currentLanguage));
        var audio = JsonUtility.FromJson<AudioSettingsData>(File.ReadAllText(SettingsFile));
        Assert.Equal((0.4f, 0.5f, true), (audio.masterVolume, audio.musicVolume, audio.isMuted));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void OpeningSettingsShowsAnOlderSettingsFileMigratedAndWritesNothingBack()
    {
        // An older file with no mute or snap fields and a stick sensitivity of 5; the slider must
        // show GamepadSensitivityMax, the snap toggle on, the default deadzone and right-stick
        // snap off.
        string old = "{\"masterVolume\": 0.3, \"musicVolume\": 0.2, \"sfxVolume\": 0.7, \"moveStickSensitivity\": 5}";
        File.WriteAllText(SettingsFile, old);
        MenuScene.Managers();
        UISetting setting = MenuScene.Setting();

        UIManager.Instance.OpenUI(setting.gameObject);
        Step();

        Assert.Equal(new[] { 0.3f, 0.2f, 0.7f, AudioSave.GamepadSensitivityMax },
            new[] { "mainVolume", "bgVolume", "effectVolume", "moveStickSensitivitySlider" }.Select(f => MenuScene.Get<Slider>(setting, f).value));
        Assert.True(MenuScene.Get<Toggle>(setting, "bagItemAutoSnapToggle").isOn);
        Assert.Equal((0.3f, 0.2f, 0.7f), (AudioSave.Data.masterVolume, AudioSave.Data.musicVolume, AudioSave.Data.sfxVolume));
        Assert.Equal((GameInput.DefaultStickDeadzone, false), (GameInput.StickDeadzone, AudioSave.Data.bagItemSnapUseRightStick));
        Assert.Equal(old, File.ReadAllText(SettingsFile));
        Assert.Empty(EngineLoop.Exceptions);
    }
}
