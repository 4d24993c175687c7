using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// One affix row of a weapon's stats panel: the affix name and its signed bonus, written as a
/// percentage or a number by the affix's compute type, in the colour of the affix's quality.
/// </summary>
public class ItemStatsAffixItem : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI txtName;
    [SerializeField] private TextMeshProUGUI txtValue;

    [Header("品质颜色（白、绿、蓝、紫、橙、红）")]
    [SerializeField] private List<Color> colors = new List<Color>();

    public void UpdateContent(WeaponAffixes affixes)
    {
        AffixesData data = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(affixes.Type);
        txtName.text = data.Name ?? "";
        if (data.ComputeType == AffixesBonusType.percent)
        {
            txtValue.text = AppData.ToPercentString(affixes.Bonus, true, "0%");
        }
        else
        {
            txtValue.text = AppData.ToIntString(affixes.Bonus, true, "0");
        }
        int qualityIndex = (int)affixes.Quality - 1;
        if (qualityIndex >= 0 && qualityIndex < colors.Count)
        {
            txtName.color = colors[qualityIndex];
            txtValue.color = colors[qualityIndex];
        }
    }
}
