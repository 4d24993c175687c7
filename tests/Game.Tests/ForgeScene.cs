using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The village's crafting screens on top of VillageScene (bag grids, managers): each screen's own grids with their
/// hand-placed cells and rows, the forge's progress, hammer and result panel, blank art. Built under an inactive
/// root and then woken, so the grids' Awake sees their fields; one frame later their Start parks them hidden.
/// </summary>
public static class ForgeScene
{
    /// <summary>The village with the given screens; build adds each screen's own parts under root.</summary>
    public static void Village(Type[] screens, Action<Transform> build)
    {
        AppData.isInBattle = false;
        TalentManager.talentBonus = new TalentBonus();
        Transform canvas = VillageScene.Build(screens.Append(typeof(UIGuideTask)).ToArray()).transform;
        var root = BattleScene.UI(canvas, "Screens");
        root.SetActive(false);
        Add<FlashScreen>(root.transform);
        build(root.transform);
        root.SetActive(true);
        AppData.saveData.isForgePrompted = AppData.saveData.isSynthPrompted = true;
        EngineLoop.Step();
    }

    /// <summary>A component on a blank UI child of parent, its fields filled as the scene would.</summary>
    public static T Add<T>(Transform parent, params Type[] art) where T : Component
    {
        var go = BattleScene.UI(parent, typeof(T).Name, art);
        go.SetActive(false);
        T c = VillageScene.Fill(go.AddComponent<T>());
        go.SetActive(true);
        return c;
    }

    /// <summary>Hand-placed cells (forge, smelt, tailor): slots of the grid's prefab, taking the given item types.</summary>
    public static List<GameObject> Slots(BaseBagGrid grid, params BagItemType[] types) => types.Select(t =>
    {
        var slot = UnityEngine.Object.Instantiate(grid.bagGridSlotPrefab, grid.slotContent);
        slot.GetComponent<BagGridSlot>().allowedItemType = t;
        return slot;
    }).ToList();

    /// <summary>The forge screen's parts: the forge grid with five material cells, a hilt and a blueprint cell and its
    /// ForgeProgress (lights, fire prefabs), the smelt grid with its six stat rows, the reforge grid with its row
    /// prefab, the hammer cursor, the result panel; UIForge gets its eight chains.</summary>
    public static void Forge(Transform root)
    {
        var forge = VillageScene.Grid<ForgeBagGrid>(root);
        BattleScene.Set(forge, "slotPrefabs", Slots(forge, BagItemType.Materail, BagItemType.Materail, BagItemType.Materail,
            BagItemType.Materail, BagItemType.Materail, BagItemType.SwordBase, BagItemType.Prop));
        BattleScene.Set(forge, "forgeBagGridAttrRows", Enumerable.Range(0, 6).Select(i => Add<ForgeBagGridAttrRow>(forge.transform)).ToList());
        BattleScene.Set(forge, "rateItems", Enumerable.Range(0, 6).Select(i => Add<ForgeRateItem>(forge.transform).gameObject).ToList());
        var progress = forge.gameObject.AddComponent<ForgeProgress>();
        for (int i = 0; i < 7; i++) BattleScene.UI(forge.transform, "Light" + i, typeof(Image));
        foreach (string f in new[] { "swordEffect", "swordQuality", "btnForge" })
            BattleScene.Set(progress, f, BattleScene.UI(forge.transform, f, typeof(Image)).transform);
        progress.itemFirePrefabs = Enumerable.Range(0, 6).Select(i => BattleScene.Prefab("Fire", typeof(SpriteRenderer))).ToList();
        BattleScene.Set(BattleScene.Set(VillageScene.Fill(progress), "swordSprites", Sprites), "swordLightSprites", Sprites);

        var smelt = VillageScene.Grid<ForgeSmeltBagGrid>(root);
        BattleScene.Set(smelt, "slotPrefabs", Slots(smelt, BagItemType.Weapon));
        smelt.btnForge.AddComponent<Button>();
        var stats = new[] { WeaponAffixesType.Attack, WeaponAffixesType.AttackInterval, WeaponAffixesType.CritChance,
            WeaponAffixesType.CritDamage, WeaponAffixesType.Defense, WeaponAffixesType.MultiAttack };
        BattleScene.Set(smelt, "rows", stats.Select(t => BattleScene.Set(BattleScene.Set(Add<ForgeSmeltRow>(smelt.transform), "affixesType", t), "unit", 1f)).ToList());

        var reforge = VillageScene.Grid<ForgeReforgeBagGrid>(root);
        BattleScene.Set(reforge, "slotPrefabs", Slots(reforge, BagItemType.Weapon));
        reforge.btnForge.AddComponent<Button>();
        var row = BattleScene.Prefab("ForgeReforgeRow", typeof(RectTransform), typeof(Image));
        BattleScene.Set(reforge, "rowPrefab", VillageScene.Fill(row.AddComponent<ForgeReforgeRow>()).gameObject);

        Add<UIHammerCursor>(root);
        var result = BattleScene.Set(BattleScene.Set(Add<WeaponForgeStats>(root, typeof(Image)), "bgSprites", Sprites), "colors", Colors);
        BattleScene.Set(result, "lights", Enumerable.Range(0, 6).Select(i => Add<WeaponForgeLight>(result.transform)).ToList());
        BattleScene.Set(result, "affixItemPrefab", BattleScene.Set(Add<ItemStatsAffixItem>(result.transform), "colors", Colors).gameObject);
        var ui = UISingleton<UIForge>.Instance;
        ui.forgeChainSegments = Enumerable.Range(0, 8).Select(i => Add<ForgeChainSegments>(root)).ToList();
        Add<ForgeOverLimit>(ui.transform);
    }

    /// <summary>The synth screen's grid (with the animator its breath plays on) and the recipe book's list, row
    /// prefab and label template.</summary>
    public static void Synth(Transform root)
    {
        VillageScene.Grid<SynthBagGrid>(root).gameObject.AddComponent<Animator>();
        var book = UISingleton<UISynthBlueprint>.Instance;
        BattleScene.Set(book, "rowPrefab", BattleScene.Prefab("Row", typeof(RectTransform)).AddComponent<UISynthBlueprintRow>().gameObject);
    }

    /// <summary>The tailor's bench: two shard cells and the output cell, with their three effects.</summary>
    public static void Tailor(Transform root)
    {
        var bench = VillageScene.Grid<TailorBagGrid>(root);
        BattleScene.Set(bench, "slotPrefabs", Slots(bench, BagItemType.Prop, BagItemType.Prop, BagItemType.Prop));
        BattleScene.Set(bench, "slotEffects", Enumerable.Range(0, 3).Select(i => BattleScene.UI(bench.transform, "Effect" + i)).ToList());
    }

    public static void MineCart(Transform root) => VillageScene.Grid<MineCartBagGrid>(root);

    /// <summary>The converter's grid; its building is set by the map's converter when it opens the screen.</summary>
    public static void Converter(Transform root) =>
        UnityEngine.Object.DestroyImmediate(VillageScene.Grid<ConverterBagGrid>(root).mapBuilding5.gameObject);

    /// <summary>Art indexed by quality: seven blank sprites, or seven colours.</summary>
    static List<Sprite> Sprites => new(new Sprite[7]);
    static List<Color> Colors => Enumerable.Repeat(Color.white, 7).ToList();

    /// <summary>The text of a panel's private text field (the prompt's message, a gauge's label...).</summary>
    public static string Text(Component c, string field) => ((TMPro.TMP_Text)c.GetType()
        .GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(c)).text;

    /// <summary>The message the info prompt shows.</summary>
    public static string Prompt => Text(InfoPromptManager.Instance, "messageText");

    public static MaterialData Material(int id) => Singleton<DataSource>.Instance.materialsDatabase.GetData(id);
    public static PropData Prop(int id) => Singleton<DataSource>.Instance.propsDatabase.GetData(id);
}
