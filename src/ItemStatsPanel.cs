using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared part of the item stats panels (PropStats for materials and props, WeaponForgeStats for a
/// forged weapon): the icon, the quality background and name colour, and the name and attack
/// texts that the subclasses fill. Show places the panel beside the item it describes; a subclass
/// that needs another position sets it after base.Show.
/// </summary>
public class ItemStatsPanel : MonoBehaviour
{
    [Header("图标")]
    [SerializeField] protected Image icon;
    [SerializeField] protected Image iconMask;

    [Header("品质底图")]
    [SerializeField] protected Image bg;
    /// <summary>
    /// Indexed by quality - 1, like colors: White uses entry 0.
    /// </summary>
    [SerializeField] protected List<Sprite> bgSprites = new List<Sprite>();
    [Header("品质颜色")]
    [SerializeField] protected List<Color> colors = new List<Color>();

    [Header("名称")]
    [SerializeField] protected TextMeshProUGUI txtName;
    [SerializeField] protected TextMeshProUGUI txtNameDesc;

    [Header("攻击力")]
    [SerializeField] protected TextMeshProUGUI txtAttack;
    [SerializeField] protected TextMeshProUGUI txtAttackDesc;

    [Header("相对物品的偏移")]
    [SerializeField] protected Vector3 offset = Vector3.zero;

    /// <summary>
    /// Activates the panel next to the item.
    /// </summary>
    public virtual void Show(BagItem item)
    {
        gameObject.SetActive(true);
        transform.position = item.transform.position + offset;
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }
}
