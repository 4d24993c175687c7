/*
 * Loads the shipped databases into a DataSource, forges a weapon from a hilt and material ids 0 to
 * 4, and checks its affixes, price and shape.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The shipped data loaded into DataSource, read by the forge's weapon factory.</summary>
public class DataTests : GameTest
{
    [Fact]
    public void StartingWeaponForgedFromShippedDataHasAffixesAndAPrice()
    {
        var go = new GameObject("DataSource");
        // Unity defers Awake on an inactive object until it is activated, so the databases are
        // loaded before it runs.
        go.SetActive(false);
        BattleScene.LoadDatabases(go.AddComponent<DataSource>());
        go.SetActive(true);

        WeaponData weapon = WeaponFactory.CreateWeapon(WeaponFactory.CreateSwordHilt(-1), new List<int> { 0, 1, 2, 3, 4 });

        Assert.NotEmpty(weapon.Affixes);
        Assert.True(weapon.Price > 0);
        Assert.NotNull(DataSource.Instance.weaponShapesDatabase.GetData(weapon.ShapeId));
    }
}
