using TMPro;
using UnityEngine;

/// <summary>
/// One row of the character stats panel. The row's type says which stat it shows; the panel writes
/// the title from that type, the base value, and the bonus on top of it (green when positive, red
/// when negative).
/// </summary>
public class CharaterStatsItem : MonoBehaviour
{
    [Header("属性类型")]
    public WeaponAffixesType type;

    [Header("属性名")]
    public TextMeshProUGUI txtTitle;
    [Header("基础值")]
    public TextMeshProUGUI txtValue;
    [Header("加成值")]
    public TextMeshProUGUI txtValueAdd;
}
