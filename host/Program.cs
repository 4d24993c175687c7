// The start: does the engine's part of loading the battle scene and runs the frame loop.
// Usage: dotnet run --project host -- <save folder> [frames]
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project host -- <save folder> [frames]");
            return 2;
        }
        string folder = Path.GetFullPath(args[0]);
        Directory.CreateDirectory(folder);
        int frames = args.Length > 1 ? int.Parse(args[1]) : 300;

        Application.persistentDataPath = folder;
        Debug.Log($"[host] save folder {folder}: {(Directory.GetFiles(folder, "*.sav").Length > 0 ? "a save is there" : "no save yet")}");
        BattleScene.DefineLayers();
        EngineLoop.RunRuntimeInitializeMethods(typeof(GameInitializer).Assembly);
        BattleScene.Build();
        int ran = 0;
        while (ran < frames && EngineLoop.Run(1) == 1)
        {
            ran++;
            // The first battle's guide waits on its opening dialogue (Fungus block "Chat1"), which is authored content
            // and not here: the host ends it as that block's last command does.
            if (!AppData.saveData.isGuideFinish1 && CameraManager.instance.IsStopFollow && UISingleton<GameManager>.Instance.GuideMask.gameObject.activeSelf)
                UISingleton<GuideManager>.Instance.FinishBlock(1);
        }

        // What the run left, as read from the game's own objects.
        Debug.Log($"[host] save: {AppData.saveData.levelRecords.Count} level record(s), {AppData.saveData.BagItems.Count} bag item(s)");
        foreach (BagItem item in PlayerBagGrid.Instance.itemDatas[0])
            Debug.Log($"[host] bag: {item.BagItemBase.GetType().Name} {(item.BagItemBase as WeaponData)?.Name} shape {(item.BagItemBase as WeaponData)?.ShapeId} at {item.positionInBag}");
        var attacks = PlayerManager.Instance.GetComponentsInChildren<PlayerWeaponAttackBase>().Select(a => a.GetType().Name);
        Debug.Log($"[host] player's weapon attack: {string.Join(", ", attacks)}");
        Debug.Log($"[host] enemies: {ScenePlayerData.enemies.Count} on the field, {ScenePlayerData.killEnemyNum} killed");
        Debug.Log($"[host] hero: HP {PlayerManager.Instance.CharacterStats.CurrentHp:0.#}/{PlayerManager.Instance.CharacterStats.Hp:0.#}, level {ScenePlayerData.level}; picked up {ScenePlayerData.goinNum} gold, {ScenePlayerData.totalExp:0.#} exp");
        Debug.Log($"[host] ran {ran} frames; {EngineLoop.Exceptions.Count} exception(s) in scripts");
        return EngineLoop.Exceptions.Count == 0 ? 0 : 1;
    }
}
