using TMPro;
using UnityEngine;

/// <summary>
/// One row of the forge's expected-stats box: the stat name and the range the materials now in
/// the forge grid can give it, min to max, as a percentage or a number by the stat's bonus type.
/// </summary>
public class ForgeBagGridAttrRow : MonoBehaviour
{
    [Header("属性类型")]
    [SerializeField] private WeaponAffixesType type;

    [SerializeField] private TextMeshProUGUI txtName;
    [SerializeField] private TextMeshProUGUI txtValue;

    /// <summary>
    /// range.x is the lowest and range.y the highest roll; equal ends print once, e.g. "+5%" or
    /// "+2%~+5%".
    /// </summary>
    public void UpdateContent(Vector2 range)
    {
        AffixesData data = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(type);
        txtName.text = data.Name;
        string min = FormatValue(data, range.x);
        string max = FormatValue(data, range.y);
        txtValue.text = Mathf.Approximately(range.x, range.y) ? min : min + "~" + max;
    }

    private static string FormatValue(AffixesData data, float value)
    {
        if (data.BonusType == AffixesBonusType.percent)
        {
            return AppData.ToPercentString(value, true, "0%");
        }
        return AppData.ToIntString(value, true, "0");
    }
}
