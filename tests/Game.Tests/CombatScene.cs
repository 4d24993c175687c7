// The fight side of the battle scene for the player, weapon, spell, loot and enemy tests: the host's battle scene
// (BattleScene) with the first-battle guide already done, and the level's own spawning held off so that a test
// places the enemies it fights.
using System;
using UnityEngine;

public static class CombatScene
{
    /// <summary>Builds the scene (first-battle guide already done, the level manager off) and runs its first frame:
    /// GameManager.Start mounts the starting weapon (or, unarmed, the bag is empty) and the run is in battle. Returns
    /// the hero at full health.</summary>
    public static PlayerManager Build(bool armed = true)
    {
        BattleScene.Build();
        AppData.saveData.isGuideFinish1 = true;
        UISingleton<GameManager>.Instance.mapLevelManager.gameObject.SetActive(false);
        if (!armed) PlayerBagGrid.Instance.ClearBag();
        EngineLoop.Step();
        return PlayerManager.Instance;
    }

    /// <summary>An enemy of the shipped data, made by the game's own spawn call at pos (the hero starts at the origin).</summary>
    public static EnemyManager Enemy(int id, Vector2 pos) => EnemyCreate.CreateEnemy(id, pos);

    /// <summary>Runs frames until the condition holds or the seconds (real time) are up; returns the condition.</summary>
    public static bool Until(Func<bool> done, float seconds)
    {
        for (int n = (int)(seconds * 60); n > 0 && !done(); n--) EngineLoop.Step();
        return done();
    }
}
