using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// The village's title screen as the start, progress, settings and input tests need it, blank art: the managers the
/// menu reaches (data, audio, the screen stack, the player it locks), the menu under the village root, and the settings
/// screen with the widgets UISetting reads and the handlers the scene wires to them.
/// </summary>
static class MenuScene
{
    /// <summary>A new session: the next AppData.LoadData reads the save again.</summary>
    public static void NewSession()
    {
        typeof(AppData).GetField("isLoadData", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        AppData.saveData = new AppSaveData();
    }

    public static void Data()
    {
        GameObject go = BattleScene.Object(null, "DataSource", false, typeof(DataSource));
        BattleScene.LoadDatabases(go.GetComponent<DataSource>());
        go.SetActive(true);
    }

    /// <summary>DataSource, AudioManager, UIManager and the player (under the scene's root object, as in the scene).</summary>
    public static PlayerManager Managers()
    {
        Data();
        var audio = BattleScene.Object(null, "AudioManager", false, typeof(AudioManager)).GetComponent<AudioManager>();
        audio.db = (AudioDatabase)BattleScene.Load(typeof(AudioDatabase));
        var mixer = new AudioMixer();
        foreach (string group in new[] { "masterGroup", "musicGroup", "sfxGroup" })
            BattleScene.Set(audio, group, new AudioMixerGroup(mixer));
        audio.gameObject.SetActive(true);
        BattleScene.Object(null, "UIManager", true, typeof(UIManager));
        var player = (GameObject)Host("BuildPlayer", BattleScene.Object(null, "GameInitializer", true).transform);
        BattleScene.Set(player.GetComponent<PlayerManager>().CharacterStats.characterData, "moveSpeed", 5f);
        player.SetActive(true);
        GameObject canvas = BattleScene.UI(null, "Canvas", typeof(Canvas));
        canvas.SetActive(false);
        Host("BuildPlayerBagGrid", canvas.transform);
        canvas.SetActive(true);
        return player.GetComponent<PlayerManager>();
    }

    /// <summary>The host's own builder of a part of the scene (the player, its bag), as the battle scene builds it.</summary>
    static object Host(string builder, Transform parent) =>
        typeof(BattleScene).GetMethod(builder, BindingFlags.Static | BindingFlags.Public).Invoke(null, new object[] { parent });

    /// <summary>The title menu, shown by the village root that starts the village when the menu reports OnStart.</summary>
    public static UIMain TitleMenu()
    {
        GameObject go = BattleScene.UI(null, "UIMain", typeof(Image));
        go.SetActive(false);
        UIMain menu = go.AddComponent<UIMain>();
        foreach (string f in new[] { "title", "btnSetting", "btnDicover", "btnQQ", "btnJoin", "btnStart", "btnSet", "btnQuit" })
            BattleScene.Set(menu, f, BattleScene.UI(go.transform, f, typeof(Image)).transform);
        BattleScene.Set(menu, "txtStart", BattleScene.UI(go.transform, "txtStart", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
        BattleScene.Object(null, "VillageManager", true, typeof(VillageManager));
        return menu;
    }

    /// <summary>The settings screen, closed, with a title label localized in Chinese and English.</summary>
    public static UISetting Setting()
    {
        GameObject go = BattleScene.UI(null, "UISetting");
        go.SetActive(false);
        UISetting s = go.AddComponent<UISetting>();
        foreach (string f in new[] { "mainVolume", "bgVolume", "effectVolume", "weaponOpaticSlider", "moveStickSensitivitySlider" })
            BattleScene.Set(s, f, BattleScene.UI(go.transform, f, typeof(Slider)).GetComponent<Slider>());
        Get<Slider>(s, "moveStickSensitivitySlider").minValue = AudioSave.GamepadSensitivityMin;
        Get<Slider>(s, "moveStickSensitivitySlider").maxValue = AudioSave.GamepadSensitivityMax;
        foreach (string f in new[] { "muted", "pixelFont", "showDamage", "autoAttack", "openPromt", "bagItemAutoSnapToggle" })
            BattleScene.Set(s, f, BattleScene.UI(go.transform, f, typeof(Toggle)).GetComponent<Toggle>());
        foreach (string f in new[] { "language", "fullscreenMode", "screenMode" })
            BattleScene.Set(s, f, BattleScene.UI(go.transform, f, typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>());
        for (int i = 0; i < 11; i++) Get<TMP_Dropdown>(s, "language").options.Add(new TMP_Dropdown.OptionData("language " + i));
        foreach (string f in new[] { "mainVolume", "bgVolume", "effectVolume" })
            Get<Slider>(s, f).onValueChanged.AddListener(_ => s.OnSliderMainChange());
        Get<Toggle>(s, "muted").onValueChanged.AddListener(s.OnMutedChange);
        Get<TMP_Dropdown>(s, "language").onValueChanged.AddListener(s.OnLanguageChange);
        GameObject title = BattleScene.UI(go.transform, "Title", typeof(TextMeshProUGUI), typeof(LocalizedTextMeshProGui));
        title.GetComponent<LocalizedTextMeshProGui>().content = new LocalizedText { chinese = "设置", english = "Settings" };
        return s;
    }

    /// <summary>A serialized field of a component, as the inspector shows it.</summary>
    public static T Get<T>(object target, string field)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }
}
