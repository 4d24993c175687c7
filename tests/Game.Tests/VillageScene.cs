// The engine's part of loading the village: the game's bootstrap (GameInitializer and the children it activates, made by
// BattleScene's builders, without the battle) and a canvas with what the village scene asset holds for its screens: the
// bag grids with their slot and item prefabs, the message, prompt, stats, skill bar and dash panels, and the screens a
// test names. Each is a blank object with the real components, blank art.
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class VillageScene
{
    static readonly Type[] Grids = { typeof(PlayerBagGrid), typeof(QuickBagGrid), typeof(StorageBagGrid), typeof(ShopBuyBagGrid),
        typeof(ShopSellBagGrid), typeof(TempBagGrid), typeof(TempStorageBagGrid) };

    /// <summary>Builds the bootstrap and the village canvas with the bag grids, the panels they call and one inactive
    /// object per screen type (opened later through UIManager); the canvas is activated once everything is wired.</summary>
    public static GameObject Build(params Type[] screens)
    {
        GameObject root = BattleScene.Object(null, "GameInitializer", false);
        BattleScene.LoadDatabases(BattleScene.Persistent(BattleScene.Child(root.transform, "DataSource", typeof(DataSource)).GetComponent<DataSource>()));
        BattleScene.Persistent(BattleScene.Child(root.transform, "SkillManager", typeof(SkillManager)).GetComponent<SkillManager>());
        BattleScene.Child(root.transform, "UIManager", typeof(UIManager));
        foreach (string builder in new[] { "BuildAudioManager", "BuildPlayer" })
            typeof(BattleScene).GetMethod(builder, BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { root.transform });
        root.AddComponent<GameInitializer>();
        root.SetActive(true);
        GameObject canvas = BattleScene.UI(null, "VillageCanvas", typeof(Canvas));
        canvas.SetActive(false);
        foreach (Type t in Grids) Grid(t, canvas.transform);
        foreach (Type t in new[] { typeof(MessageManager), typeof(InfoPromptManager), typeof(UISkillBar), typeof(PlayerDash) })
            Fill(Add(canvas.transform, t));
        StatsPanel(canvas.transform);
        foreach (Type t in screens)
        {
            GameObject screen = BattleScene.UI(canvas.transform, t.Name);
            screen.SetActive(false);
            Fill(screen.AddComponent(t));
        }
        canvas.SetActive(true);
        return canvas;
    }

    /// <summary>The character stats panel with its rows (BattleScene.BuildStatsPanel), shown.</summary>
    static void StatsPanel(Transform canvas) => Fill(BattleScene.BuildStatsPanel(canvas)).gameObject.SetActive(true);

    /// <summary>The player opens a screen (an NPC or a button hands it to UIManager).</summary>
    public static T Open<T>() where T : Component
    {
        T screen = UnityEngine.Object.FindObjectOfType<T>(true);
        UISingleton<UIManager>.Instance.OpenUI(screen.gameObject);
        EngineLoop.Step();
        return screen;
    }

    /// <summary>The player left-clicks an item.</summary>
    public static void Click(BagItem item) =>
        ExecuteEvents.Execute(item.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

    /// <summary>The player presses and releases a button (held buttons act on the press).</summary>
    public static void Press(GameObject button)
    {
        var pointer = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(button, pointer, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(button, pointer, ExecuteEvents.pointerUpHandler);
        ExecuteEvents.Execute(button, pointer, ExecuteEvents.pointerClickHandler);
    }

    /// <summary>A bag grid of type T under parent as the scene holds it (BattleScene.Grid), its items tagged for the shop,
    /// and blank objects for its other fields. Inactive parents keep it from waking.</summary>
    public static T Grid<T>(Transform parent) where T : BaseBagGrid => (T)Grid(typeof(T), parent);

    static BaseBagGrid Grid(Type type, Transform parent)
    {
        var grid = (BaseBagGrid)typeof(BattleScene).GetMethod(nameof(BattleScene.Grid)).MakeGenericMethod(type)
            .Invoke(null, new object[] { BattleScene.UI(parent, type.Name, typeof(Image)), 12, 12, 17 });
        grid.itemPrefab.AddComponent<BagItemTag>();
        Fill(grid);
        return grid;
    }

    /// <summary>Gives every empty serialized reference of c a blank object, as the scene would: a child with the engine
    /// component the field names (also each empty entry of a sized array of them); for the game's own components, the one
    /// above c (a back reference) or else a new child, itself filled. Lists and assets (sprites, clips) are left to the test.</summary>
    public static T Fill<T>(T c, int depth = 0) where T : Component
    {
        for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.GetValue(c) is UnityEngine.Object o && o != null) continue;
                if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetCustomAttribute<HideInInspector>() != null) continue;
                Type ft = f.FieldType;
                if (f.GetValue(c) is Component[] entries && ft.Assembly != typeof(GameInitializer).Assembly)
                    for (int i = 0; i < entries.Length; i++) entries[i] ??= Add(c.transform, ft.GetElementType(), null, f.Name + i);
                else if (ft == typeof(GameObject)) f.SetValue(c, BattleScene.UI(c.transform, f.Name));
                else if (typeof(Transform).IsAssignableFrom(ft)) f.SetValue(c, BattleScene.UI(c.transform, f.Name).transform);
                else if (!typeof(Component).IsAssignableFrom(ft)) continue;
                else if (ft.Assembly != typeof(GameInitializer).Assembly)
                {
                    if (ft.IsAbstract) ft = ft == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : ft.Assembly.GetTypes().First(x => ft.IsAssignableFrom(x) && !x.IsAbstract);
                    f.SetValue(c, Add(c.transform, ft, null, f.Name));
                }
                else
                {
                    Component up = null;
                    for (Transform p = c.transform; p != null && up == null; p = p.parent) up = p.GetComponents<Component>().FirstOrDefault(ft.IsInstanceOfType);
                    if (up == null && depth < 3 && !ft.IsAbstract && !typeof(BaseBagGrid).IsAssignableFrom(ft)) up = Fill(Add(c.transform, ft, null, f.Name), depth + 1);
                    f.SetValue(c, up);
                }
            }
        return c;
    }

    /// <summary>A blank UI child of parent (named after the field or the type) with the given component, art first.</summary>
    static Component Add(Transform parent, Type type, Type art = null, string name = null)
    {
        GameObject go = BattleScene.UI(parent, name ?? type.Name);
        if (art != null) go.AddComponent(art);
        return go.AddComponent(type);
    }
}
