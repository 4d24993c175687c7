using System;

/// <summary>
/// Upgrade choice ids that the character stats panel sums by kind; each value is the Id of an
/// UpgradeChoiceData entry. The four weapon values are the weapon upgrades 19-22, in the panel's
/// row order (damage, attack count, multi-attack, speed); 20 is the attack-count upgrade that
/// PlayerWeaponAttackBase also reads.
/// </summary>
[Serializable]
public enum UpgradeCategory
{
    FoodDrop = 13,//食物掉落
    SoulWeaponDrop = 14,//魂器宝箱掉落
    WeaponDamageUp = 19,//武器伤害
    WeaponAttackSpeedUp = 20,//武器攻击次数
    WeaponMulAttackUp = 21,//武器多重攻击
    WeaponMoveSpeedUp = 22,//武器速度
}
