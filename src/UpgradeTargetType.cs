/// <summary>
/// Serializable upgrade targets: affix, main weapon, buff, spell or special.
/// </summary>
[System.Serializable]
public enum UpgradeTargetType
{
    Affix,
    MainWeapon,
    Buff,
    Spell,
    Special,
}
