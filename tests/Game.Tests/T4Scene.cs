using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shared setup of the T4 tests (album, tasks, guide, wishlist, battle start, waves, HUD, victory): blank scene
/// objects with the real components that a panel's serialized fields point at, as the scene asset would hold them.
/// </summary>
public static class T4Scene
{
    /// <summary>A UI child of parent (inactive when asked) with component T whose blank serialized fields are filled.</summary>
    public static T Panel<T>(Transform parent, string name = null, bool active = true) where T : Component
    {
        GameObject go = BattleScene.UI(parent, name ?? typeof(T).Name);
        if (!active) go.SetActive(false);
        return VillageScene.Fill(go.AddComponent<T>());
    }

    /// <summary>A serialized field's value (public or private, declared on the type or a base).</summary>
    public static object Field(object o, string name)
    {
        for (Type t = o.GetType(); t != null; t = t.BaseType)
            if (t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly) is FieldInfo f) return f.GetValue(o);
        throw new MissingFieldException(o.GetType().Name, name);
    }

    /// <summary>The text a panel's text field shows.</summary>
    public static string Text(Component panel, string field) => ((TMP_Text)Field(panel, field)).text;

    /// <summary>A list field of count blank entries (sprites, colours) where the code indexes into it.</summary>
    public static void Entries(object target, string field, int count)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (f == null) continue;
            var list = (IList)Activator.CreateInstance(f.FieldType);
            Type item = f.FieldType.GetGenericArguments()[0];
            for (int i = 0; i < count; i++) list.Add(item.IsValueType ? Activator.CreateInstance(item) : null);
            f.SetValue(target, list);
            return;
        }
    }

    /// <summary>A blank prefab: a UI object marked as an asset, with T and its blank fields.</summary>
    public static T UIPrefab<T>(string name = null) where T : Component
    {
        GameObject go = EngineLoop.MarkAsPrefab(new GameObject(name ?? typeof(T).Name, typeof(RectTransform)));
        return VillageScene.Fill(go.AddComponent<T>());
    }

    /// <summary>The player's click on a UI object.</summary>
    public static void Click(Component target) =>
        ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

    /// <summary>The data and sound the village's panels reach for, as the game's start leaves them.</summary>
    public static void Boot()
    {
        GameObject ds = BattleScene.Object(null, "DataSource", false, typeof(DataSource));
        BattleScene.LoadDatabases(ds.GetComponent<DataSource>());
        ds.SetActive(true);
        GameObject audio = BattleScene.Object(null, "AudioManager", false, typeof(AudioManager));
        audio.GetComponent<AudioManager>().db = (AudioDatabase)BattleScene.Load(typeof(AudioDatabase));
        var mixer = new UnityEngine.Audio.AudioMixer();
        foreach (string group in new[] { "masterGroup", "musicGroup", "sfxGroup" })
            BattleScene.Set(audio.GetComponent<AudioManager>(), group, new UnityEngine.Audio.AudioMixerGroup(mixer));
        audio.SetActive(true);
    }
}
