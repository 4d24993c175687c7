// The engine's part of loading the battle scene: the objects the scene asset would hold, as far as the
// game's own bootstrap (GameInitializer) needs them, with blank art. The game's code does the rest.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;

public static class BattleScene
{
    /// <summary>The project's layer settings: the layers LayerTag names.</summary>
    public static void DefineLayers()
    {
        foreach (LayerTag tag in Enum.GetValues(typeof(LayerTag)))
            EngineLoop.DefineLayer((int)tag, tag.ToString());
    }

    /// <summary>Assigns each database of DataSource from src/Resources/Data/&lt;TypeName&gt;.json, as the inspector would.</summary>
    public static void LoadDatabases(DataSource dataSource)
    {
        foreach (FieldInfo field in typeof(DataSource).GetFields(BindingFlags.Public | BindingFlags.Instance))
            if (typeof(ScriptableObject).IsAssignableFrom(field.FieldType))
                field.SetValue(dataSource, Load(field.FieldType));
    }

    /// <summary>The database asset of a type, from src/Resources/Data/&lt;TypeName&gt;.json.</summary>
    public static object Load(Type type) =>
        typeof(Resources).GetMethod(nameof(Resources.Load)).MakeGenericMethod(type).Invoke(null, new object[] { "Data/" + type.Name });

    /// <summary>Sets a serialized field (public or private [SerializeField], declared on the type or a base), as the inspector would.</summary>
    public static T Set<T>(T target, string field, object value)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (f == null) continue;
            f.SetValue(target, value);
            return target;
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>A GameObject under parent (null: a scene root) with the given components; inactive ones stay inactive until the game activates them.</summary>
    public static GameObject Object(Transform parent, string name, bool active, params Type[] components)
    {
        var go = new GameObject(name);
        if (!active) go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>A child of parent, inactive until the game activates it, with the given components.</summary>
    public static GameObject Child(Transform parent, string name, params Type[] components) => Object(parent, name, false, components);

    /// <summary>A blank prefab (an asset Instantiate copies) with the given components.</summary>
    public static GameObject Prefab(string name, params Type[] components)
    {
        var go = EngineLoop.MarkAsPrefab(new GameObject(name));
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>Builds the scene: GameInitializer with its inactive children, activated first (its Awake is the game's
    /// bootstrap), then the rest of the scene that the started scripts look up. Returns the GameInitializer root.</summary>
    public static GameObject Build()
    {
        var root = Object(null, "GameInitializer", false);
        LoadDatabases(Child(root.transform, "DataSource", typeof(DataSource)).GetComponent<DataSource>());
        Child(root.transform, "SkillManager", typeof(SkillManager));
        BuildAudioManager(root.transform);
        Child(root.transform, "UIManager", typeof(UIManager));
        BuildPlayer(root.transform);
        root.AddComponent<GameInitializer>();
        root.SetActive(true);
        return root;
    }

    static void BuildAudioManager(Transform parent)
    {
        var audio = Child(parent, "AudioManager", typeof(AudioManager)).GetComponent<AudioManager>();
        audio.db = (AudioDatabase)Load(typeof(AudioDatabase));
        var mixer = new AudioMixer();
        foreach (string group in new[] { "masterGroup", "musicGroup", "sfxGroup" })
            Set(audio, group, new AudioMixerGroup(mixer));
    }

    static GameObject BuildPlayer(Transform parent)
    {
        var player = Child(parent, "Player", typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CharacterManager), typeof(PlayerManager));
        return player;
    }
}
