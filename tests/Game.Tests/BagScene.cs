using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// The bag screens' part of a scene as its asset would hold it, with blank art: the managers the grids call,
/// a canvas, grids built from blank slot and item prefabs that carry the real components, and a blank child
/// for each serialized UI field (GameObject, Transform, Image, text...) the scripts look up.
/// </summary>
public static class BagScene
{
    public static Transform Canvas;
    /// <summary>Blank 16x16 art.</summary>
    public static Sprite Icon => Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f));
    static GameObject slotPrefab, itemPrefab;

    /// <summary>The village's side: the managers and the Player (see Core), then the bag UI on a new canvas (see Ui).</summary>
    public static void Village()
    {
        Core();
        Ui(new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform);
    }

    /// <summary>DataSource with the shipped data, SkillManager, AudioManager, UIManager and the Player (a body with a
    /// collider on the Player layer, the animated character, the item timers, the centre point, the keyboard and pad
    /// prompt icons, 100 HP and 10 attack set on the hero as its inspector would).</summary>
    static void Core()
    {
        var ds = Blank("DataSource", null, false).AddComponent<DataSource>();
        BattleScene.LoadDatabases(ds);
        ds.gameObject.SetActive(true);
        new GameObject("SkillManager").AddComponent<SkillManager>();
        var audio = Blank("AudioManager", null, false).AddComponent<AudioManager>();
        audio.db = (AudioDatabase)BattleScene.Load(typeof(AudioDatabase));
        var mixer = new AudioMixer();
        foreach (string g in new[] { "masterGroup", "musicGroup", "sfxGroup" }) BattleScene.Set(audio, g, new AudioMixerGroup(mixer));
        audio.gameObject.SetActive(true);
        new GameObject("UIManager").AddComponent<UIManager>();
        var player = new GameObject("Player");
        player.SetActive(false);
        player.tag = "Player";
        player.layer = (int)LayerTag.Player;
        player.AddComponent<SpriteRenderer>();
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<CircleCollider2D>();
        Fill(player.AddComponent<CharacterManager>());
        player.AddComponent<BagItemTimerManager>();
        var hero = player.AddComponent<PlayerManager>();
        hero.center = Blank("Center", player.transform).transform;
        hero.chatIconSprites.AddRange(new[] { Icon, Icon });
        JsonUtility.FromJsonOverwrite("{\"hp\":100,\"attack\":10}", hero.CharacterStats.characterData);
        player.SetActive(true);
    }

    /// <summary>The bag UI on canvas: the blank slot and item prefabs, the character stats panel (rows for Attack and
    /// Luck), which every change of the player's bag refreshes, and the player's bag.</summary>
    static void Ui(Transform canvas)
    {
        Canvas = canvas;
        slotPrefab = Prefab<BagGridSlot>().gameObject;
        itemPrefab = Prefab<BagItem>().gameObject;
        var panel = Ui<CharaterStatsPanel>(p =>
        {
            p.content = Blank("content", p.transform).transform;
            Rows(p.content, WeaponAffixesType.Attack, WeaponAffixesType.Luck);
            foreach (string pannel in new[] { "magicPannel", "weaponPannel" })
                Rows(BattleScene.Set(p, pannel, Blank(pannel, p.transform).transform).transform.Find(pannel), 5);
            BattleScene.Set(p, "buffStatsItems", Rows(p.transform, 8));
            BattleScene.Set(p, "dropStatsItems", Rows(p.transform, 3));
        }, typeof(CharaterStatsArrow));
        Grid<PlayerBagGrid>();
    }

    /// <summary>Rows of the stats panel under parent: one per type given, or count rows (their titles come from
    /// their type, which the panel's asset sets; Attack stands in).</summary>
    static System.Collections.Generic.List<CharaterStatsItem> Rows(Transform parent, params WeaponAffixesType[] types)
    {
        var rows = new System.Collections.Generic.List<CharaterStatsItem>();
        foreach (var type in types) rows.Add(Fill(Blank(type.ToString(), parent).AddComponent<CharaterStatsItem>()));
        for (int i = 0; i < rows.Count; i++) rows[i].type = types[i];
        return rows;
    }

    static System.Collections.Generic.List<CharaterStatsItem> Rows(Transform parent, int count) =>
        Rows(parent, new WeaponAffixesType[count]);

    /// <summary>A screen or panel under the canvas: T on a blank UI object, set up, its serialized UI fields
    /// filled (and fields of the game's own component types listed), then activated.</summary>
    public static T Ui<T>(Action<T> setup = null, params Type[] ownTypes) where T : Component
    {
        T c = Blank(typeof(T).Name, Canvas, false).AddComponent<T>();
        setup?.Invoke(c);
        Fill(c, ownTypes);
        c.gameObject.SetActive(true);
        return c;
    }

    /// <summary>A blank prefab (an asset Instantiate copies) with T and its filled fields.</summary>
    public static T Prefab<T>(params Type[] ownTypes) where T : Component =>
        Fill(EngineLoop.MarkAsPrefab(Blank(typeof(T).Name, null)).AddComponent<T>(), ownTypes);

    /// <summary>A bag grid as the scene holds it: 204x204 (12 cells of 16 + 1), its slots from the top-left
    /// corner under slotContent with the four layer anchors, the blank slot and item prefabs.</summary>
    public static T Grid<T>(Action<T> setup = null, params Type[] ownTypes) where T : BaseBagGrid => Ui<T>(g =>
    {
        ((RectTransform)g.transform).sizeDelta = new Vector2(204, 204);
        g.slotContent = Blank("Slots", g.transform).transform;
        ((RectTransform)g.slotContent).anchoredPosition = new Vector2(-94, 94);
        g.GroundAnchor = Blank("Ground", g.slotContent).transform;
        g.LowestAnchor = Blank("Lowest", g.slotContent).transform;
        g.MiddleAnchor = Blank("Middle", g.slotContent).transform;
        g.TopAnchor = Blank("Top", g.slotContent).transform;
        g.bagGridSlotPrefab = slotPrefab;
        g.itemPrefab = itemPrefab;
        setup?.Invoke(g);
    }, ownTypes);

    /// <summary>A blank UI object (RectTransform and Image) under parent.</summary>
    public static GameObject Blank(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image));
        if (!active) go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>Gives every empty serialized field of an engine type (and of the listed own types) a blank
    /// child holding that component, as the scene's hierarchy would.</summary>
    public static T Fill<T>(T c, params Type[] ownTypes) where T : Component
    {
        for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType == typeof(TMPro.TMP_Text) ? typeof(TMPro.TextMeshProUGUI) : f.FieldType;
                bool ui = ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && ft.Assembly == typeof(Image).Assembly)
                          || Array.IndexOf(ownTypes, ft) >= 0;
                if (!ui || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetValue(c) as UnityEngine.Object != null) continue;
                GameObject child = Blank(f.Name, c.transform);
                if (ft == typeof(GameObject)) f.SetValue(c, child);
                else f.SetValue(c, ft.IsInstanceOfType(child.transform) ? child.transform : ft.IsAssignableFrom(typeof(Image)) ? child.GetComponent<Image>() : child.AddComponent(ft));
            }
        return c;
    }
}
