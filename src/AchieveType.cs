/// <summary>
/// Achievement kinds, from boss kills and map clears to forging, revives and conditional clears.
/// </summary>
public enum AchieveType
{
    KillBoss,
    MapClear,
    CollectItem,
    TalentActive,
    AtrAdvUnlock,
    ForgeWeapon,
    GainSpell,
    ForgeFirst,
    ForgeQuality,
    Revive,
    ClearRun,
    FullHpClear,
    NoSpellClear,
    SpeedBoss
}
