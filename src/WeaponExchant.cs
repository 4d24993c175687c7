using UnityEngine;

/// <summary>
/// 武器附魔
/// Sits on a weapon effect that has no elemental prefabs of its own. While the weapon carries a
/// buff, PlayerWeaponAttackBase.GetWeaponEffect turns on the effect material's enchant with value
/// and tints it with the buff's colour.
/// </summary>
public class WeaponExchant : MonoBehaviour
{
    [Header("附魔强度")]
    public float value = 1f;
    [Header("毒素颜色")]
    public Color posionColor = Color.green;
    [Header("火焰颜色")]
    public Color fireColor = Color.red;
    [Header("冰霜颜色")]
    public Color iceColor = Color.blue;
    [Header("雷电颜色")]
    public Color eleColor = Color.yellow;
}
