// The fight side of the battle scene, on top of BattleScene (GameInitializer, Player, PlayerBagGrid, GameManager,
// EffectPool): what the player, weapon, spell, loot and enemy tests need that it does not hold yet, with blank art:
// the hero's base values (set on PlayerManager in the scene), the progress bar's boss sprites, GameManager's enemy
// materials, map (obstacle tilemap and flow field), level manager, indicator manager and boss HUD, the pickup and
// hurt scripts on the pooled effect prefabs, the enemy pool (a prefab per enemy row), the spell manager, the dash
// HUD, the notices, the task list, the stats panel and the game-over and upgrade-choice screens.
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using static BattleScene;

public static class CombatScene
{
    /// <summary>Builds the scene (first-battle guide already done) and runs its first frame: GameManager.Start mounts
    /// the starting weapon (or, unarmed, the bag is empty) and the run is in battle. Returns the hero at full health.</summary>
    public static PlayerManager Build(bool armed = true)
    {
        BattleScene.Build();
        AppData.saveData.isGuideFinish1 = true;
        PlayerManager player = PlayerManager.Instance;
        JsonUtility.FromJsonOverwrite("{\"hp\":100,\"critDamage\":1.5,\"moveSpeed\":3,\"pickupRange\":1.5}", player.CharacterStats.characterData);

        GameManager gm = UISingleton<GameManager>.Instance;
        Blank(gm.uIBattleProgress);
        if (!gm.matEnemy) gm.matEnemy = gm.matEnemyElite = gm.matEnemyDead = new Material((Shader)null);
        if (!gm.mapLevelManager) gm.mapLevelManager = Object(gm.transform, "MapLevelManager", false, typeof(MapLevelManager)).GetComponent<MapLevelManager>();
        if (!gm.targetIndicatorManager) gm.targetIndicatorManager = Object(gm.transform, "Indicators", true, typeof(TargetIndicatorManager)).GetComponent<TargetIndicatorManager>();
        if (!gm.uIBossHud) gm.uIBossHud = Screen<UIBossHud>(gm.mainCanvas);
        if (!gm.mapManager)
        {
            var map = Object(null, "Map", false, typeof(MapManager), typeof(FlowFieldManager)).GetComponent<MapManager>();
            map.obstacleTilemap = Object(map.transform, "Obstacle", true, typeof(Tilemap)).GetComponent<Tilemap>();
            map.flowFieldManager = map.GetComponent<FlowFieldManager>();
            map.gameObject.SetActive(true);
            gm.mapManager = map;
        }
        foreach (EffectPool.Pool pool in UISingleton<EffectPool>.Instance.pools) CompleteEffect(pool.EffectTag, pool.Prefab);

        if (!UISingleton<EnemyPool>.Instance)
        {
            var enemies = Object(null, "EnemyPool", false, typeof(EnemyPool)).GetComponent<EnemyPool>();
            enemies.pools = new List<EnemyPool.Pool>();
            var rows = (List<EnemyData>)typeof(EnemiesDatabase).GetField("datas", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(DataSource.Instance.enemiesDatabase);
            foreach (EnemyData row in rows)
                enemies.pools.Add(Set(Set(new EnemyPool.Pool(), "enemyId", row.Id), "prefab", EnemyPrefab(row)));
            enemies.gameObject.SetActive(true);
        }
        if (!UISingleton<MagicManger>.Instance) Object(null, "MagicManger", true, typeof(MagicManger));
        if (!UnityEngine.Object.FindObjectOfType<PlayerDash>(true))
            Set(Object(gm.mainCanvas, "Dash", false, typeof(PlayerDash)).GetComponent<PlayerDash>(), "iconPrefab",
                Prefab("DashIcon", typeof(RectTransform), typeof(Image))).gameObject.SetActive(true);
        if (!UISingleton<UIGameOver>.Instance) Screen<UIGameOver>(gm.mainCanvas);
        if (!UISingleton<UIGuideTask>.Instance) Screen<UIGuideTask>(gm.mainCanvas);
        if (!UISingleton<CharaterStatsPanel>.Instance) Screen<CharaterStatsPanel>(gm.mainCanvas);
        if (!UISingleton<MessageManager>.Instance)
            Set(Screen<MessageManager>(gm.mainCanvas), "messageItemPrefab", Prefab("Message", typeof(RectTransform), typeof(TextMeshProUGUI))).gameObject.SetActive(true);
        if (!UISingleton<UIUpgradeChoices>.Instance)
        {
            var choices = Screen<UIUpgradeChoices>(gm.mainCanvas);
            var cards = new List<UpgradeChoicesItem>();
            for (int i = 0; i < 3; i++)
                cards.Add(Blank(UI(choices.transform, "Item" + i, typeof(Image)).AddComponent<UpgradeChoicesItem>()));
            Set(choices, "items", cards);
        }
        if (!armed) PlayerBagGrid.Instance.ClearBag();
        EngineLoop.Step();

        ScenePlayerData.InitData();
        player.InitData();
        return player;
    }

    /// <summary>An enemy of the shipped data, made by the game's own spawn call at pos (the hero starts at the origin).</summary>
    public static EnemyManager Enemy(int id, Vector2 pos) => EnemyCreate.CreateEnemy(id, pos);

    /// <summary>Runs frames until the condition holds or the seconds (real time) are up; returns the condition.</summary>
    public static bool Until(Func<bool> done, float seconds)
    {
        for (int n = (int)(seconds * 60); n > 0 && !done(); n--) EngineLoop.Step();
        return done();
    }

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

    /// <summary>Gives a pooled effect's prefab what the code looks up on it: drops their pickup script (worth 1) and a
    /// trigger on the Gold layer, the damage number its text, spells and bullets a trigger and an animated "Effect" child.</summary>
    static void CompleteEffect(EffectType type, GameObject prefab)
    {
        string name = type.ToString();
        if (type == EffectType.Damage_Number)
        {
            var number = prefab.GetOrAddComponent<DamageNumber>();
            if (!number.text) number.text = prefab.GetOrAddComponent<TextMeshPro>();
            return;
        }
        if (name.EndsWith("_Drop") || name.StartsWith("Item_Drop_"))
        {
            if (name.StartsWith("Item_Drop_")) prefab.GetOrAddComponent<ItemDrop>();
            else if (type == EffectType.Magnet_Drop) prefab.GetOrAddComponent<MagnetDrop>();
            else if (name.StartsWith("Exp")) prefab.GetOrAddComponent<ExpDrop>().dropExp = 1;
            else if (prefab.GetOrAddComponent<GoldDrop>() is GoldDrop gold && gold.dropGold == 0)
            {
                gold.dropGold = 1;
                gold.currencyType = (CurrencyType)Enum.Parse(typeof(CurrencyType), name.Substring(0, name.Length - 5));
            }
        }
        else if (name.StartsWith("Weapon_Effect_")) return;
        if (!prefab.GetComponent<Collider2D>()) prefab.AddComponent<CircleCollider2D>().isTrigger = true;
        if (!prefab.GetComponent<Animator>()) prefab.AddComponent<Animator>();
        if (!prefab.transform.Find("Effect")) Object(prefab.transform, "Effect", true, typeof(SpriteRenderer), typeof(Animator));
        if (name.StartsWith("Skill_Warning_") && !prefab.GetComponent<BossSkillWarning>())
        {
            var warning = Set(prefab.AddComponent<BossSkillWarning>(), "spriteRenderer", prefab.transform.Find("Effect").GetComponent<SpriteRenderer>());
            Set(warning, "skillWarningType", name.EndsWith("_0") ? SkillWarningType.Circle : name.EndsWith("_1") ? SkillWarningType.Sector : SkillWarningType.Rect);
        }
        // Enemy shots: the bubble is a unit circle, the burst (scaled by its radius) a circle of radius 1, the beam
        // (scaled by its length) a unit-long bar up from where it starts.
        if (type == EffectType.Enemy2_Bullet || type == EffectType.Enemy22_1) prefab.GetOrAddComponent<EnemyBulletCollision>();
        if (type == EffectType.Enemy22_1) prefab.GetComponent<CircleCollider2D>().radius = 1;
        if (type == EffectType.Enemy7_Bullet && !prefab.GetComponent<EnemyBulletCollision>())
        {
            UnityEngine.Object.DestroyImmediate(prefab.GetComponent<Collider2D>());
            var beam = prefab.AddComponent<BoxCollider2D>();
            beam.isTrigger = true;
            beam.size = new Vector2(0.2f, 1);
            beam.offset = new Vector2(0, 0.5f);
            prefab.AddComponent<EnemyBulletCollision>();
        }
    }

    /// <summary>An enemy as the pool's prefab holds it: body (sprite, animator, rigidbody, collider), "HurtBox" trigger,
    /// "Shadow" and "Center", and the enemy's own script (Enemy{id}, EnemyBoss{id}, the second boss's tentacles Boss1001Cs,
    /// 1003 the locking one) with its parts; a boss also its level config (one level: its data's HP and attack, a 3 s
    /// skill cooldown, every skill 10 damage over 3 s). EnemyCreate
    /// adds the EnemyManager and BuffManager to the others.</summary>
    static GameObject EnemyPrefab(EnemyData row)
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
            var level = new Boss1000LevelConfig { hp = row.Hp, damage = row.Attack, skillCooldown = 3 };
            foreach (Boss1000Skill skill in Enum.GetValues(typeof(Boss1000Skill)))
                level.skillLevels.Add(new Boss1000SkillConfig { tag = skill, damage = 10, duration = 3 });
            config.LevelConfigs.Add(level);
            Set(boss, "levelConfig", config);
        }
        if (manager is EnemyBoss1001 octopus)
        {
            var level = new Boss1001LevelConfig { hp = row.Hp, damage = row.Attack, skillCooldown = 3 };
            foreach (Boss1001Skill skill in Enum.GetValues(typeof(Boss1001Skill)))
                level.skillLevels.Add(new Boss1001SkillConfig { tag = skill, damage = 10, duration = 3 });
            (octopus.levelConfig = enemy.AddComponent<EnemyBoss1001Config>()).LevelConfigs.Add(level);
        }
        return enemy;
    }
}
