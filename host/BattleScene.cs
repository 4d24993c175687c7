// The engine's part of loading the battle scene: the objects the scene asset would hold, with blank art: the
// game's own bootstrap (GameInitializer) and what the battle's scripts reach (GameManager with its level manager,
// map, HUD and screens, the effect and enemy pools, the spell manager). The game's code does the rest.
using System;
using System.Collections.Generic;
using System.Reflection;
using Fungus;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Tilemaps;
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
        BuildBattleBags(canvas.transform);
        BuildHud(canvas.transform, gameManager.GetComponent<GameManager>());
        BuildBattleScreens(canvas.transform);
        GameObject map = BuildMap(gameManager.GetComponent<GameManager>());
        GameObject enemies = BuildEnemyPool();
        GameObject magic = Object(null, "MagicManger", false, typeof(MagicManger));
        foreach (GameObject go in new[] { BuildEffectPool(), camera, canvas, guide, gameManager, map, enemies, magic }) go.SetActive(true);
        return root;
    }

    /// <summary>The map: its obstacle tilemap, the flow field enemies walk by, its builder with the building prefabs the
    /// battle loads (the mine cart, the boss's chest, the exit), and map 0's altar that summons the boss, away from where
    /// the hero starts.</summary>
    public static GameObject BuildMap(GameManager gm)
    {
        var map = Object(null, "Map", false, typeof(MapManager), typeof(FlowFieldManager), typeof(MapCreate)).GetComponent<MapManager>();
        map.obstacleTilemap = Object(map.transform, "Obstacle", true, typeof(Tilemap)).GetComponent<Tilemap>();
        map.flowFieldManager = map.GetComponent<FlowFieldManager>();
        map.mapCreate = map.GetComponent<MapCreate>();
        gm.mapManager = map;
        Resources.Register("Prefabs/Map/Map_Tile_Building_0", Building(Prefab("Map_Tile_Building_0"), typeof(MapBuilding0)).gameObject);
        Resources.Register("Prefabs/Map/Map_Tile_Building_12", Building(Prefab("Map_Tile_Building_12"), typeof(MapBuilding12)).gameObject);
        Resources.Register("Prefabs/Map/Map_Building_Teleport_100", Building(Prefab("Map_Building_Teleport_100"), typeof(MapBuildingTeleport100)).gameObject);
        Building(Object(map.transform, "Map_Tile_Building_13", true), typeof(MapBuilding13)).transform.position = new Vector3(12, 8, 0);
        return map.gameObject;
    }

    /// <summary>A map building on go as its prefab holds it: the range marker (with its progress and finish parts) and the
    /// action prompt as children, its map tile, the trigger the hero touches, and blank parts for its serialized fields.</summary>
    public static MapBuildingBase Building(GameObject go, Type type)
    {
        var range = Object(go.transform, "Range", true, typeof(SpriteRenderer));
        foreach (string part in new[] { "Progress", "Finish" }) Object(range.transform, part, true, typeof(SpriteRenderer));
        Object(go.transform, "Icon_F", true, typeof(SpriteRenderer));
        go.AddComponent<MapTile>();
        go.AddComponent<CircleCollider2D>().isTrigger = true;
        return (MapBuildingBase)Blank(go.AddComponent(type));
    }

    /// <summary>The enemy pool: a prefab per enemy row of the data.</summary>
    public static GameObject BuildEnemyPool()
    {
        var enemies = Object(null, "EnemyPool", false, typeof(EnemyPool)).GetComponent<EnemyPool>();
        enemies.pools = new List<EnemyPool.Pool>();
        MapLevelDatabase levels = DataSource.Instance.mapLevelDatabase;
        int bossLevels = 0;
        for (int i = 0; i < levels.Count; i++) bossLevels = Math.Max(bossLevels, levels.GetDataAt(i).BossLevel + 1);
        foreach (EnemyData row in DataSource.Instance.enemiesDatabase.GetDatas())
            enemies.pools.Add(Set(Set(new EnemyPool.Pool(), "enemyId", row.Id), "prefab", EnemyPrefab(row, bossLevels)));
        return enemies.gameObject;
    }

    /// <summary>The battle's HUD parts and screens under the canvas: the dash HUD, the notices (history closed), the guide's and the level's
    /// task lists, the prompt line, the stats panel, and the screens (inactive until opened): game over and victory with
    /// their result rows, the confirm dialog, the mine cart's (with its cart grid prefab, 5x5) and the upgrade choices with
    /// their three cards and three tool buttons (reroll, memory, delete).</summary>
    public static void BuildBattleScreens(Transform canvas)
    {
        Set(Object(canvas, "Dash", true, typeof(PlayerDash)).GetComponent<PlayerDash>(), "iconPrefab", Prefab("DashIcon", typeof(RectTransform), typeof(Image)));
        var messages = Set(Screen<MessageManager>(canvas), "messageItemPrefab", Prefab("Message", typeof(RectTransform), typeof(TextMeshProUGUI)));
        messages.transform.Find("historyPanel").gameObject.SetActive(false);
        messages.gameObject.SetActive(true);
        Screen<UIGuideTask>(canvas);
        BuildStatsPanel(canvas);
        Blank(UI(canvas, "UITask").AddComponent<UITask>());
        Blank(UI(canvas, "InfoPromptManager", typeof(CanvasGroup)).AddComponent<InfoPromptManager>());
        var gameOver = Screen<UIGameOver>(canvas);
        Set(gameOver, "rows", Rows(gameOver.transform));
        Set(gameOver, "itemPrefab", Blank(Prefab("ObtainedItem", typeof(RectTransform), typeof(Image)).AddComponent<ObtainedItem>()).gameObject);
        var win = Screen<UIGameWin>(canvas);
        Set(win, "rows", Rows(win.transform));
        win.transform.Find("btnGoBack").gameObject.SetActive(false);
        Screen<ModalDialog>(canvas);
        var cart = Screen<UITempMineCart>(canvas);
        foreach (string button in new[] { "switchStorage", "switchBag" })
            Set(cart, button, Blank(UI(cart.transform, button, typeof(Image)).AddComponent<ChoicesButton>()));
        var cartGrid = Grid<TempMineCartBagGrid>(Prefab("TempMineCartBagGrid", typeof(RectTransform), typeof(Image)), 5, 5);
        cartGrid.isTempLoad = true;
        Set(cart, "tempMineCartPrefab", Blank(cartGrid).gameObject);

        var choices = Screen<UIUpgradeChoices>(canvas);
        var cards = new List<UpgradeChoicesItem>();
        for (int i = 0; i < 3; i++)
            cards.Add(Blank(UI(choices.transform, "Item" + i, typeof(Image)).AddComponent<UpgradeChoicesItem>()));
        Set(choices, "items", cards);
        var tools = new List<UpgradeChoicesButton>();
        foreach (TempFunctionType3 tool in new[] { TempFunctionType3.Reset, TempFunctionType3.Memory, TempFunctionType3.Delete })
        {
            GameObject button = UI(choices.transform, tool.ToString(), typeof(Image));
            UI(button.transform, "Lock", typeof(Image)).SetActive(false);
            tools.Add(Blank(Set(button.AddComponent<UpgradeChoicesButton>(), "functionType", tool)));
        }
        Set(choices, "choicesButtons", tools);
    }

    /// <summary>The character stats panel (inactive until shown) with its arrows, eight buff rows (chance and effect of four
    /// elements), three drop rows, and five rows each under the weapon and spell sections.</summary>
    public static CharaterStatsPanel BuildStatsPanel(Transform canvas)
    {
        var panel = Screen<CharaterStatsPanel>(canvas);
        foreach (string arrow in new[] { "btnLeft", "btnRight" })
            Set(panel, arrow, Blank(UI(panel.transform, arrow, typeof(Image)).AddComponent<CharaterStatsArrow>()));
        List<CharaterStatsItem> Rows(Transform parent, int count)
        {
            var rows = new List<CharaterStatsItem>();
            for (int i = 0; i < count; i++) rows.Add(Blank(UI(parent, "Row" + i).AddComponent<CharaterStatsItem>()));
            return rows;
        }
        Set(panel, "buffStatsItems", Rows(panel.transform, 8));
        Set(panel, "dropStatsItems", Rows(panel.transform, 3));
        foreach (string section in new[] { "weaponPannel", "magicPannel" })
            Rows(panel.transform.Find(section), 5);
        return panel;
    }

    /// <summary>The four result rows of an end screen.</summary>
    static List<GameObject> Rows(Transform screen)
    {
        var rows = new List<GameObject>();
        for (int i = 0; i < 4; i++) rows.Add(UI(screen, "Row" + i));
        return rows;
    }

    /// <summary>The battle's bags under the canvas: the quick bar (three cells), the temp bag with its drop and delete
    /// zones, the fail cart, the skill bar with its three key icons (Key1-Key3), the character screen and the HUD's bag
    /// button.</summary>
    public static void BuildBattleBags(Transform canvas)
    {
        Grid<QuickBagGrid>(UI(canvas, "QuickBagGrid", typeof(Image)), 3, 1, 32);
        var temp = Grid<TempBagGrid>(UI(canvas, "TempBagGrid", typeof(Image)));
        Set(temp, "btnDrop", Blank(UI(temp.transform, "BtnDrop", typeof(Image)).AddComponent<TempBagDrop>()).gameObject);
        Set(temp, "btnDelete", Blank(UI(temp.transform, "BtnDelete", typeof(Image)).AddComponent<TempBagDelete>()).gameObject);
        Blank(temp);
        Grid<FailCartBagGrid>(UI(canvas, "FailCartBagGrid", typeof(Image)));
        var bar = UI(canvas, "UISkillBar").AddComponent<UISkillBar>();
        var keys = new Image[3];
        for (int i = 0; i < 3; i++) keys[i] = UI(bar.transform, "Key" + (i + 1), typeof(Image)).GetComponent<Image>();
        Blank(Set(bar, "keyIcons", keys));
        Screen<UICharacter>(canvas);
        UI(canvas, "BtnBag", typeof(Image), typeof(Button), typeof(BtnBag));
    }

    /// <summary>The battle HUD under the canvas: the clock and currencies (UIGold, its timer white, then red once the
    /// time is up), the hero's health and level, the minimap, the event banner (hidden until an event) and the
    /// buildings' speech bubble.</summary>
    public static void BuildHud(Transform canvas, GameManager gm)
    {
        var gold = Screen<UIGold>(canvas);
        Set(gold, "timerColors", new List<Color> { Color.white, Color.red });
        gold.gameObject.SetActive(true);
        Blank(UI(canvas, "UIHud").AddComponent<UIHud>());
        Blank(UI(canvas, "UIMinMap").AddComponent<UIMinMap>());
        Blank(UI(canvas, "MapLevelEventTips", typeof(CanvasGroup)).AddComponent<MapLevelEventTips>()).gameObject.SetActive(false);
        gm.buildingChat = Blank(UI(canvas, "BuildingChat").AddComponent<BuildingChat>());
        gm.buildingChat.target = null;
    }

    /// <summary>A UI object (RectTransform) under parent with the given components.</summary>
    public static GameObject UI(Transform parent, string name, params Type[] components)
    {
        var go = Object(parent, name, true, typeof(RectTransform));
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>The effect pools, one per EffectType, each a blank sprite prefab; weapon effects are triggers on the
    /// AttackEffect layer with the WeaponExchant that tints them; the rest as CompleteEffect gives them.</summary>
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
            CompleteEffect(type, prefab);
            var entry = new EffectPool.Pool();
            Set(entry, "name", type.ToString());
            Set(entry, "effectTag", type);
            Set(entry, "prefab", prefab);
            pool.pools.Add(entry);
        }
        return go;
    }

    /// <summary>The battle controller with the HUD parts its Awake and Start reach: the progress bars, the first-battle
    /// cover and guide mask, the key prompt, the minimap camera and the layers effects and enemies go into; and what
    /// the battle's scripts reach through it: the enemy materials, the level manager, the indicator manager, the boss
    /// HUD and the item timers.</summary>
    public static GameObject BuildGameManager(Transform canvas)
    {
        GameObject go = Object(null, "GameManager", false);
        var gm = go.AddComponent<GameManager>();
        gm.mainCanvas = canvas;
        gm.enemyLayer = Object(go.transform, "EnemyLayer", true).transform;
        gm.damageLayer = Object(go.transform, "DamageLayer", true).transform;
        gm.effectLayer = Object(go.transform, "EffectLayer", true).transform;
        gm.miniMapCamera = Object(go.transform, "MiniMapCamera", true, typeof(Camera)).GetComponent<Camera>();
        gm.matEnemy = gm.matEnemyElite = gm.matEnemyDead = new Material((Shader)null);
        gm.mapLevelManager = Object(go.transform, "MapLevelManager", true, typeof(MapLevelManager)).GetComponent<MapLevelManager>();
        gm.targetIndicatorManager = Object(go.transform, "Indicators", true, typeof(TargetIndicatorManager)).GetComponent<TargetIndicatorManager>();
        gm.uIBossHud = Screen<UIBossHud>(canvas);
        var timers = UI(canvas, "UIItemTimerManager");
        gm.uIItemTimerManager = Blank(timers.AddComponent<UIItemTimerManager>());
        Set(gm.uIItemTimerManager, "itemPrefab", Blank(Prefab("UIItemTimer", typeof(RectTransform)).AddComponent<UIItemTimer>()).gameObject);

        var battle = UI(canvas, "UIBattleProgress");
        battle.SetActive(false);
        var bar = battle.AddComponent<UIBattleProgress>();
        Set(bar, "progress", UI(battle.transform, "Progress", typeof(Image)).GetComponent<Image>());
        Set(bar, "arrow", UI(battle.transform, "Arrow", typeof(Image)).transform);
        foreach (string mark in new[] { "mineCart1", "mineCart2", "mineCart3", "boss" })
            Set(bar, mark, UI(battle.transform, mark, typeof(Image)).transform);
        Set(bar, "bossSprites", new List<Sprite> { BlankSprite(), BlankSprite() });
        gm.uIBattleProgress = Blank(bar);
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

    /// <summary>The player's bag (see Grid).</summary>
    public static PlayerBagGrid BuildPlayerBagGrid(Transform canvas)
    {
        var grid = Grid<PlayerBagGrid>(UI(canvas, "PlayerBagGrid", typeof(Image)));
        Set(grid, "bgImage", UI(grid.transform, "Bg", typeof(Image)).GetComponent<Image>());
        Set(grid, "skillIcon", UI(grid.transform, "SkillIcon", typeof(Image)).GetComponent<Image>());
        Set(grid, "txtCoin", UI(grid.transform, "TxtCoin", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
        Set(grid, "shopContent", UI(grid.transform, "ShopContent"));
        return grid;
    }

    /// <summary>A bag grid of type T on go, columns x rows cells that InitData lays out step apart: its rect covers them,
    /// with the first cell's top-left at the rect's; cells and items go into slotContent after the layer anchors, made
    /// from blank slot and item prefabs.</summary>
    public static T Grid<T>(GameObject go, int columns = 12, int rows = 12, int step = 17) where T : BaseBagGrid
    {
        GameObject slot = Prefab("BagGridSlot", typeof(RectTransform), typeof(Image), typeof(BagGridSlot));
        foreach (string mask in new[] { "itemBg", "unopenMask", "canPlaceMask", "unReplaceMask", "occupiedMask", "openMask" })
            Set(slot.GetComponent<BagGridSlot>(), mask, UI(slot.transform, mask, typeof(Image)));
        var grid = go.AddComponent<T>();
        grid.maxSize = new Vector2Int(columns, rows);
        ((RectTransform)go.transform).sizeDelta = new Vector2(columns * step, rows * step);
        grid.slotContent = UI(grid.transform, "SlotContent").transform;
        ((RectTransform)grid.slotContent).anchoredPosition = new Vector2(8 - columns * step / 2f, rows * step / 2f - 8);
        grid.GroundAnchor = UI(grid.slotContent, "GroundAnchor").transform;
        grid.LowestAnchor = UI(grid.slotContent, "LowestAnchor").transform;
        grid.MiddleAnchor = UI(grid.slotContent, "MiddleAnchor").transform;
        grid.TopAnchor = UI(grid.slotContent, "TopAnchor").transform;
        grid.bagGridSlotPrefab = slot;
        grid.itemPrefab = Prefab("BagItem", typeof(RectTransform), typeof(Image), typeof(BagItem));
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

    /// <summary>The hero: PlayerManager (with the hero's base values) and its body on the root, the animated character (where the weapon's attack
    /// script is mounted), the weapon sprite, the centre point, the trigger that takes enemy contact damage and the key and
    /// pad prompt icons buildings show.</summary>
    public static GameObject BuildPlayer(Transform parent)
    {
        var player = Child(parent, "Player", typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(BagItemTimerManager), typeof(PlayerManager), typeof(PlayerCollector));
        player.layer = (int)LayerTag.Player;
        player.tag = "Player";
        Persistent(player.GetComponent<PlayerManager>());
        player.GetComponent<PlayerManager>().chatIconSprites.AddRange(new[] { BlankSprite(), BlankSprite() });
        JsonUtility.FromJsonOverwrite("{\"hp\":100,\"critDamage\":1.5,\"moveSpeed\":3,\"pickupRange\":1.5}", player.GetComponent<PlayerManager>().CharacterStats.characterData);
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

    /// <summary>Blank art: a 1x1 sprite.</summary>
    static Sprite BlankSprite() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));

    /// <summary>An inactive screen under the canvas with its serialized parts made blank.</summary>
    static T Screen<T>(Transform canvas) where T : Component
    {
        var go = UI(canvas, typeof(T).Name);
        go.SetActive(false);
        return Blank(go.AddComponent<T>());
    }

    /// <summary>Fills a screen's or enemy's unset serialized fields with blank parts as its prefab holds them: a child for
    /// each GameObject or Transform field, a child with the engine component (image, text, animator...) of each such
    /// field, six empty sprites (one per quality) for each sprite list.</summary>
    static T Blank<T>(T screen) where T : Component
    {
        GameObject Part(string name) => screen.transform is RectTransform ? UI(screen.transform, name) : Object(screen.transform, name, true);
        for (Type t = screen.GetType(); t != typeof(MonoBehaviour) && t != typeof(EnemyManager); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                object v = f.GetValue(screen);
                if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || v is UnityEngine.Object o && o) continue;
                Type ft = f.FieldType;
                if (ft == typeof(List<Sprite>) && (v as List<Sprite>)?.Count is null or 0) f.SetValue(screen, new List<Sprite>(new Sprite[6]));
                else if (ft == typeof(GameObject)) f.SetValue(screen, Part(f.Name));
                else if (ft == typeof(Transform) || ft == typeof(RectTransform)) f.SetValue(screen, Part(f.Name).transform);
                else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && ft.Namespace is "UnityEngine" or "UnityEngine.UI" or "TMPro")
                    f.SetValue(screen, Part(f.Name).AddComponent(ft));
            }
        return screen;
    }

    /// <summary>Gives a new pooled effect's prefab what the code looks up on it: drops their pickup script (worth 1) and a
    /// trigger on the Gold layer, the damage number its text, the minimap icon its image, spells and bullets a trigger and an animated "Effect" child
    /// whose sprite has the root sprite's material.</summary>
    static void CompleteEffect(EffectType type, GameObject prefab)
    {
        string name = type.ToString();
        if (type == EffectType.Damage_Number)
        {
            prefab.AddComponent<DamageNumber>().text = prefab.AddComponent<TextMeshPro>();
            return;
        }
        if (type == EffectType.Min_Map_Icon)
        {
            Blank(prefab.AddComponent<MinMapIcon>()).target = null;
            return;
        }
        if (name.StartsWith("Item_Drop_")) prefab.AddComponent<ItemDrop>();
        else if (type == EffectType.Magnet_Drop) prefab.AddComponent<MagnetDrop>();
        else if (name.EndsWith("_Drop") && name.StartsWith("Exp")) prefab.AddComponent<ExpDrop>().dropExp = 1;
        else if (name.EndsWith("_Drop"))
        {
            var gold = prefab.AddComponent<GoldDrop>();
            gold.dropGold = 1;
            gold.currencyType = (CurrencyType)Enum.Parse(typeof(CurrencyType), name.Substring(0, name.Length - 5));
        }
        else if (name.StartsWith("Weapon_Effect_")) return;
        // Enemy shots: the bubble is a unit circle, the burst (scaled by its radius) a circle of radius 1, the beam
        // (scaled by its length) a unit-long bar up from where it starts. The chain and lunge spells (Magic11, Magic14)
        // grow a box along their reach, the chain from its links; the freeze (Magic17) spins a tick, then bursts.
        if (type == EffectType.Enemy7_Bullet)
        {
            var beam = prefab.AddComponent<BoxCollider2D>();
            beam.isTrigger = true;
            beam.size = new Vector2(0.2f, 1);
            beam.offset = new Vector2(0, 0.5f);
        }
        else if (type == EffectType.Magic11_0 || type == EffectType.Magic14_0) prefab.AddComponent<BoxCollider2D>().isTrigger = true;
        else prefab.AddComponent<CircleCollider2D>().isTrigger = true;
        prefab.AddComponent<Animator>();
        var effect = Object(prefab.transform, "Effect", true, typeof(SpriteRenderer), typeof(Animator));
        effect.GetComponent<SpriteRenderer>().sharedMaterial = prefab.GetComponent<SpriteRenderer>().sharedMaterial;
        if (type == EffectType.Magic11_0) Blank(prefab.AddComponent<Magic11Chain>());
        if (type == EffectType.Magic17_0)
        {
            Object(effect.transform, "Tick", true, typeof(SpriteRenderer));
            Object(prefab.transform, "Ps", true, typeof(ParticleSystem));
        }
        if (name.StartsWith("Skill_Warning_"))
        {
            var warning = Set(prefab.AddComponent<BossSkillWarning>(), "spriteRenderer", effect.GetComponent<SpriteRenderer>());
            Set(warning, "skillWarningType", name.EndsWith("_0") ? SkillWarningType.Circle : name.EndsWith("_1") ? SkillWarningType.Sector : SkillWarningType.Rect);
        }
        if (type == EffectType.Enemy2_Bullet || type == EffectType.Enemy7_Bullet || type == EffectType.Enemy22_1) prefab.AddComponent<EnemyBulletCollision>();
        if (type == EffectType.Enemy22_1) prefab.GetComponent<CircleCollider2D>().radius = 1;
    }

    /// <summary>An enemy as the pool's prefab holds it: body (sprite, animator, rigidbody, collider), "HurtBox" trigger,
    /// "Shadow" and "Center", and the enemy's own script (Enemy{id}, EnemyBoss{id}, the second boss's tentacles Boss1001Cs,
    /// 1003 the locking one) with its parts; a boss also its level configs, one per bossLevel the level data names (bossLevels
    /// of them; level n:
    /// n + 1 times its data's HP and attack, a 3 s skill cooldown, every skill 10 damage over 3 s). EnemyCreate
    /// adds the EnemyManager and BuffManager to the others.</summary>
    static GameObject EnemyPrefab(EnemyData row, int bossLevels)
    {
        var enemy = Prefab("Enemy" + row.Id, typeof(SpriteRenderer), typeof(Animator), typeof(Rigidbody2D), typeof(CircleCollider2D));
        Object(enemy.transform, "HurtBox", true, typeof(CircleCollider2D)).GetComponent<CircleCollider2D>().isTrigger = true;
        Object(enemy.transform, "Shadow", true);
        Object(enemy.transform, "Center", true);
        Type script = row.Id is 1002 or 1003 ? typeof(Boss1001Cs) : typeof(EnemyManager).Assembly.GetType((row.IsBoss ? "EnemyBoss" : "Enemy") + row.Id);
        if (script == null) return enemy;
        var manager = (EnemyManager)Blank(enemy.AddComponent(script));
        if (row.Id == 1003) Set(manager, "isLock", true);
        if (manager is EnemyBoss1000 boss)
        {
            var config = enemy.AddComponent<EnemyBoss1000Config>();
            config.fullScreenThornNum = 10;
            config.circleLayers = 3;
            for (int n = 1; n <= bossLevels; n++)
            {
                var level = new Boss1000LevelConfig { hp = row.Hp * n, damage = row.Attack * n, skillCooldown = 3 };
                foreach (Boss1000Skill skill in Enum.GetValues(typeof(Boss1000Skill)))
                    level.skillLevels.Add(new Boss1000SkillConfig { tag = skill, damage = 10, duration = 3 });
                config.LevelConfigs.Add(level);
            }
            Set(boss, "levelConfig", config);
        }
        if (manager is EnemyBoss1001 octopus)
        {
            octopus.levelConfig = enemy.AddComponent<EnemyBoss1001Config>();
            for (int n = 1; n <= bossLevels; n++)
            {
                var level = new Boss1001LevelConfig { hp = row.Hp * n, damage = row.Attack * n, skillCooldown = 3 };
                foreach (Boss1001Skill skill in Enum.GetValues(typeof(Boss1001Skill)))
                    level.skillLevels.Add(new Boss1001SkillConfig { tag = skill, damage = 10, duration = 3 });
                octopus.levelConfig.LevelConfigs.Add(level);
            }
        }
        return enemy;
    }
}
