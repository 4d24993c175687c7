// The engine's part of loading the battle scene: the objects the scene asset would hold, as far as the
// game's own bootstrap (GameInitializer) needs them, with blank art. The game's code does the rest.
using System;
using System.Collections.Generic;
using System.Reflection;
using Fungus;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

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

    /// <summary>A manager that the scene marks to persist across scenes (its inspector's persistAcrossScenes).</summary>
    public static T Persistent<T>(T manager) where T : Component => Set(manager, "persistAcrossScenes", true);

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
        LoadDatabases(Persistent(Child(root.transform, "DataSource", typeof(DataSource)).GetComponent<DataSource>()));
        Persistent(Child(root.transform, "SkillManager", typeof(SkillManager)).GetComponent<SkillManager>());
        BuildAudioManager(root.transform);
        Child(root.transform, "UIManager", typeof(UIManager));
        BuildPlayer(root.transform);
        root.AddComponent<GameInitializer>();
        root.SetActive(true);

        // The rest of the scene the started scripts look up, built inactive while its fields are set and activated after
        // the bootstrap, so that the bag reads the save GameInitializer loaded and the starting weapon it added.
        GameObject canvas = UI(null, "Canvas", typeof(Canvas));
        canvas.SetActive(false);
        BuildPlayerBagGrid(canvas.transform);
        GameObject camera = Object(null, "Main Camera", false, typeof(Camera), typeof(CameraManager));
        GameObject guide = Object(null, "GuideManager", false, typeof(Flowchart), typeof(Fungus.Localization), typeof(GuideManager));
        Set(guide.GetComponent<GuideManager>(), "flowchart", guide.GetComponent<Flowchart>());
        Set(guide.GetComponent<GuideManager>(), "localization", guide.GetComponent<Fungus.Localization>());
        GameObject gameManager = BuildGameManager(canvas.transform);
        foreach (GameObject go in new[] { BuildEffectPool(), camera, canvas, guide, gameManager }) go.SetActive(true);
        return root;
    }

    /// <summary>A UI object (RectTransform) under parent with the given components.</summary>
    public static GameObject UI(Transform parent, string name, params Type[] components)
    {
        var go = Object(parent, name, true, typeof(RectTransform));
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>The effect pools, one per EffectType, each a blank sprite prefab; weapon effects are triggers on the
    /// AttackEffect layer with the WeaponExchant that tints them.</summary>
    public static GameObject BuildEffectPool()
    {
        GameObject go = Object(null, "EffectPool", false);
        var pool = go.AddComponent<EffectPool>();
        pool.pools = new List<EffectPool.Pool>();
        var material = new Material((Shader)null) { name = "Sprites-Default" };
        foreach (EffectType type in Enum.GetValues(typeof(EffectType)))
        {
            GameObject prefab = Prefab(type.ToString(), typeof(SpriteRenderer));
            prefab.GetComponent<SpriteRenderer>().sharedMaterial = material;
            if (type.ToString().StartsWith("Weapon_Effect_"))
            {
                prefab.layer = (int)LayerTag.AttackEffect;
                prefab.tag = "AttackEffect";
                prefab.AddComponent<BoxCollider2D>().isTrigger = true;
                prefab.AddComponent<WeaponExchant>();
            }
            var entry = new EffectPool.Pool();
            Set(entry, "name", type.ToString());
            Set(entry, "effectTag", type);
            Set(entry, "prefab", prefab);
            pool.pools.Add(entry);
        }
        return go;
    }

    /// <summary>The battle controller with the HUD parts its Awake and Start reach: the progress bars, the first-battle
    /// cover and guide mask, the key prompt, the minimap camera and the layers effects and enemies go into.</summary>
    public static GameObject BuildGameManager(Transform canvas)
    {
        GameObject go = Object(null, "GameManager", false);
        var gm = go.AddComponent<GameManager>();
        gm.mainCanvas = canvas;
        gm.enemyLayer = Object(go.transform, "EnemyLayer", true).transform;
        gm.damageLayer = Object(go.transform, "DamageLayer", true).transform;
        gm.effectLayer = Object(go.transform, "EffectLayer", true).transform;
        gm.miniMapCamera = Object(go.transform, "MiniMapCamera", true, typeof(Camera)).GetComponent<Camera>();

        var battle = UI(canvas, "UIBattleProgress");
        battle.SetActive(false);
        var bar = battle.AddComponent<UIBattleProgress>();
        Set(bar, "progress", UI(battle.transform, "Progress", typeof(Image)).GetComponent<Image>());
        Set(bar, "arrow", UI(battle.transform, "Arrow", typeof(Image)).transform);
        foreach (string mark in new[] { "mineCart1", "mineCart2", "mineCart3", "boss" })
            Set(bar, mark, UI(battle.transform, mark, typeof(Image)).transform);
        Sprite blank = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        Set(bar, "bossSprites", new List<Sprite> { blank, blank });
        gm.uIBattleProgress = bar;
        var gift = UI(canvas, "UIGiftProgress");
        gift.SetActive(false);
        gm.uiGiftProgress = gift.AddComponent<UIGiftProgress>();
        foreach (string text in new[] { "txtProgress", "txtLoopTimes" })
            Set(gm.uiGiftProgress, text, UI(gift.transform, text, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
        Set(gm.uiGiftProgress, "progress", UI(gift.transform, "Progress", typeof(Image)).GetComponent<Image>());
        Set(gm.uiGiftProgress, "inTip", UI(gift.transform, "InTip"));
        Set(gm.uiGiftProgress, "outTip", UI(gift.transform, "OutTip"));

        Set(gm, "btnMessage", UI(canvas, "BtnMessage", typeof(Image), typeof(Button)));
        gm.GuideMask = UI(canvas, "GuideMask", typeof(Image)).GetComponent<Image>();
        gm.GuideMask.gameObject.SetActive(false);
        var first = UI(canvas, "UIFirstSwitch", typeof(CanvasGroup));
        first.SetActive(false);
        Set(first.AddComponent<UIFirstSwitch>(), "canvasGroup", first.GetComponent<CanvasGroup>());
        var keys = UI(canvas, "UIKeyPrompt");
        keys.SetActive(false);
        gm.uiKeyPrompt = keys.AddComponent<UIKeyPrompt>();
        Set(gm.uiKeyPrompt, "keyboard", UI(keys.transform, "Keyboard", typeof(Image)));
        Set(gm.uiKeyPrompt, "handle", UI(keys.transform, "Handle", typeof(Image)));
        return go;
    }

    /// <summary>The player's bag: its cells and items go into slotContent after the layer anchors.</summary>
    public static PlayerBagGrid BuildPlayerBagGrid(Transform canvas)
    {
        GameObject slot = Prefab("BagGridSlot", typeof(RectTransform), typeof(Image), typeof(BagGridSlot));
        foreach (string mask in new[] { "itemBg", "unopenMask", "canPlaceMask", "unReplaceMask", "occupiedMask", "openMask" })
            Set(slot.GetComponent<BagGridSlot>(), mask, UI(slot.transform, mask, typeof(Image)));
        GameObject item = Prefab("BagItem", typeof(RectTransform), typeof(Image), typeof(BagItem));

        var grid = UI(canvas, "PlayerBagGrid", typeof(Image)).AddComponent<PlayerBagGrid>();
        grid.slotContent = UI(grid.transform, "SlotContent").transform;
        grid.GroundAnchor = UI(grid.slotContent, "GroundAnchor").transform;
        grid.LowestAnchor = UI(grid.slotContent, "LowestAnchor").transform;
        grid.MiddleAnchor = UI(grid.slotContent, "MiddleAnchor").transform;
        grid.TopAnchor = UI(grid.slotContent, "TopAnchor").transform;
        grid.bagGridSlotPrefab = slot;
        grid.itemPrefab = item;
        Set(grid, "bgImage", UI(grid.transform, "Bg", typeof(Image)).GetComponent<Image>());
        Set(grid, "skillIcon", UI(grid.transform, "SkillIcon", typeof(Image)).GetComponent<Image>());
        Set(grid, "txtCoin", UI(grid.transform, "TxtCoin", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
        Set(grid, "shopContent", UI(grid.transform, "ShopContent"));
        return grid;
    }

    public static void BuildAudioManager(Transform parent)
    {
        var audio = Child(parent, "AudioManager", typeof(AudioManager)).GetComponent<AudioManager>();
        audio.db = (AudioDatabase)Load(typeof(AudioDatabase));
        var mixer = new AudioMixer();
        foreach (string group in new[] { "masterGroup", "musicGroup", "sfxGroup" })
            Set(audio, group, new AudioMixerGroup(mixer));
    }

    /// <summary>The hero: PlayerManager and its body on the root, the animated character (where the weapon's attack
    /// script is mounted), the weapon sprite, the centre point and the trigger that takes enemy contact damage.</summary>
    public static GameObject BuildPlayer(Transform parent)
    {
        var player = Child(parent, "Player", typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(BagItemTimerManager), typeof(PlayerManager), typeof(PlayerCollector));
        player.layer = (int)LayerTag.Player;
        player.tag = "Player";
        Persistent(player.GetComponent<PlayerManager>());
        var character = Object(player.transform, "Character", true, typeof(SpriteRenderer), typeof(Animator), typeof(CharacterManager)).GetComponent<CharacterManager>();
        character.animator = character.GetComponent<Animator>();
        Set(character, "weaponPoint", Object(character.transform, "WeaponPoint", true).transform);
        character.dashEffect = Object(character.transform, "DashEffect", false);
        GameObject weapon = Object(player.transform, "Weapon", true, typeof(SpriteRenderer), typeof(PlayerWeapon));
        Set(weapon.GetComponent<PlayerWeapon>(), "spriteRenderer", weapon.GetComponent<SpriteRenderer>());
        player.GetComponent<PlayerManager>().center = Object(player.transform, "Center", true).transform;
        // The body is what enemy shots and skills hit (Player tag and layer); the hurt trigger only takes contact damage.
        var hurt = Object(player.transform, "HurtCollision", true, typeof(CircleCollider2D), typeof(PlayerHurtCollision));
        hurt.GetComponent<CircleCollider2D>().isTrigger = true;
        return player;
    }
}
