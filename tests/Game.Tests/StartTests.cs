using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Job 1, start the game: the battle scene's bootstrap loads the save, puts the starting weapon in the bag and
/// mounts its attack on the player.</summary>
public class StartTests : GameTest
{
    [Fact]
    public void StartLoadsTheSaveAndMountsTheStartingWeapon()
    {
        BattleScene.Build();
        Step(120);

        Assert.NotEmpty(AppData.saveData.levelRecords);
        WeaponData weapon = Assert.Single(AppData.saveData.BagItems.Select(i => i.GetItemData()).OfType<WeaponData>());
        BagItem inBag = Assert.Single(PlayerBagGrid.Instance.itemDatas[0]);
        Assert.Equal(weapon.ShapeId, ((WeaponData)inBag.BagItemBase).ShapeId);
        Assert.Same(inBag, AppData.GetPrimaryWeaponItem());
        PlayerWeaponAttackBase attack = PlayerManager.Instance.GetComponentInChildren<PlayerWeaponAttackBase>();
        Assert.Equal($"Weapon{weapon.ShapeId}Attack", attack.GetType().Name);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
