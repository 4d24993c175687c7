/*
 * Per-attribute advancement config. It holds the bonus that each ordinary node grants, whether
 * that bonus is flat or percent, the cost of an ordinary node, and an ordered list of special
 * nodes. CharactersAdvManager indexes those special nodes by position.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CharacterAdvData
{
    [Header("属性类型")]
    [SerializeField]
    private WeaponAffixesType affixesType;
    public WeaponAffixesType AffixesType { get { return affixesType; } }

    [Header("普通节点属性加成")]
    [SerializeField]
    private float baseNodebonus;
    public float BaseNodebonus { get { return baseNodebonus; } }

    [Header("普通节点属性类型")]
    [SerializeField]
    private AffixesBonusType baseNodeBonusType;
    public AffixesBonusType BaseNodeBonusType { get { return baseNodeBonusType; } }

    [Header("普通节点的花费")]
    [SerializeField]
    private float baseNodeCost;
    public float BaseNodeCost { get { return baseNodeCost; } }

    [Header("进阶节点配置")]
    [SerializeField]
    private List<CharacterAdvNode> advNodes;
    public List<CharacterAdvNode> AdvNodes
    {
        get { return advNodes; }
    }

    /// <summary>
    /// Formats the ordinary-node bonus as percent or integer text according to its bonus type. It
    /// then puts the attribute's name, looked up in the weapon affixes database, in front of that
    /// text.
    /// </summary>
    public string GetBaseNodeDesc()
    {
        string param1 = baseNodeBonusType == AffixesBonusType.percent ? AppData.ToPercentString(BaseNodebonus, true) : AppData.ToIntString(BaseNodebonus, true);

        var weaponAffixesData = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(AffixesType);

        return weaponAffixesData.Name + " " + param1;
    }
}
