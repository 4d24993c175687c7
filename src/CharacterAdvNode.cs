/*
 * Serializable special advancement node: a localized description template, two bonus values that
 * are each formatted as percent or integer, and gold and fragment costs.
 */
using UnityEngine;

[System.Serializable]
public class CharacterAdvNode
{
    [Header("描述，参数用{}替代")]
    [SerializeField]
    private LocalizedText desc;
    public string Desc
    {
        get { return desc.GetText(); }
    }

    [Header("0中节点1进阶节点")]
    [SerializeField]
    private int type;
    public int Type { get { return type; } }

    [Header("参数1")]
    [SerializeField]
    private float bonus1;
    public float Bonus1 { get { return bonus1; } }

    [Header("参数1类型")]
    [SerializeField]
    private AffixesBonusType bonus1Type;
    public AffixesBonusType Bonus1Type { get { return bonus1Type; } }

    [Header("参数2")]
    [SerializeField]
    private float bonus2;
    public float Bonus2 { get { return bonus2; } }

    [Header("参数2类型")]
    [SerializeField]
    private AffixesBonusType bonus2Type;
    public AffixesBonusType Bonus2Type { get { return bonus2Type; } }

    [Header("金币花费")]
    [SerializeField]
    private float cost1;
    public float Cost1 { get { return cost1; } }

    [Header("碎片花费")]
    [SerializeField]
    private float cost2;
    public float Cost2 { get { return cost2; } }


    /// <summary>
    /// Fills the {0} and {1} placeholders of the localized description with the two bonuses, each
    /// formatted by its own bonus type. string.Format throws a FormatException if the template
    /// refers to a placeholder index above 1, because only two arguments are passed.
    /// </summary>
    public string GetDesc()
    {
        string param1 = bonus1Type == AffixesBonusType.percent ? AppData.ToPercentString(bonus1, false) : AppData.ToIntString(bonus1, false);
        string param2 = bonus2Type == AffixesBonusType.percent ? AppData.ToPercentString(bonus2, false) : AppData.ToIntString(bonus2, false);

        return string.Format(Desc, param1, param2);
    }
}
