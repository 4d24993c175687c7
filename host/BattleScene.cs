// The engine's part of loading the battle scene: the objects the scene asset would hold, as far as the
// game's own bootstrap (GameInitializer) needs them, with blank art. The game's code does the rest.
using System;
using System.Reflection;
using UnityEngine;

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
        MethodInfo load = typeof(Resources).GetMethod(nameof(Resources.Load));
        foreach (FieldInfo field in typeof(DataSource).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (!typeof(ScriptableObject).IsAssignableFrom(field.FieldType)) continue;
            object db = load.MakeGenericMethod(field.FieldType).Invoke(null, new object[] { "Data/" + field.FieldType.Name });
            if (db != null) field.SetValue(dataSource, db);
        }
    }

    /// <summary>A child of parent, inactive until the game activates it, with the given components.</summary>
    public static GameObject Child(Transform parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>Builds the scene root: GameInitializer with its inactive children, then activates it.</summary>
    public static GameObject Build()
    {
        var root = new GameObject("GameInitializer");
        root.SetActive(false);
        LoadDatabases(Child(root.transform, "DataSource", typeof(DataSource)).GetComponent<DataSource>());
        Child(root.transform, "SkillManager", typeof(SkillManager));
        Child(root.transform, "AudioManager", typeof(AudioManager));
        Child(root.transform, "UIManager", typeof(UIManager));
        BuildPlayer(root.transform);
        root.AddComponent<GameInitializer>();
        root.SetActive(true);
        return root;
    }

    static GameObject BuildPlayer(Transform parent)
    {
        var player = Child(parent, "Player", typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CharacterManager), typeof(PlayerManager));
        return player;
    }
}
