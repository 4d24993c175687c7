/*
 * Fills the hover stats panel for a bag item and lets the player toggle shop locks on it. Show
 * records the item, calls the base Show, then branches on item type: materials list their affix
 * bonuses in attrItems rows, while props show type tags, effect text and, for blueprints, a
 * weapon-shape picture. Afterwards it sets the price, syncs the icon mask, shows the price block
 * only in the shop and rebuilds layout. Update acts on the curBagItem stored by the last Show.
 */
using System.Linq;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PropStats : ItemStatsPanel
{
    [SerializeField]
    private List<PropStatsAttrItem> attrItems = new List<PropStatsAttrItem>();
    [SerializeField]
    private TextMeshProUGUI txtEffect;
    [SerializeField]
    private TextMeshProUGUI txtDesc;
    [SerializeField]
    private GameObject priceTool;
    [SerializeField]
    private TextMeshProUGUI txtPrice;

    /// <summary>
    /// 设计图专属
    /// </summary>
    [SerializeField]
    private Image blueprintLine;
    [SerializeField]
    private Image blueprintWeapon;
    [SerializeField]
    private Image blueprintWeaponShadow;

    private BagItem curBagItem;
    private int curLockNum = 0;

    /// <summary>
    /// Awake sets this, so it holds whichever instance awoke most recently.
    /// </summary>
    public static PropStats Instance { get; private set; }
    void Awake()
    {
        Instance = this;
        // Turning off raycastTarget on every child graphic, inactive ones included, stops the
        // panel from catching pointer events.
        Graphic[] components = GetComponentsInChildren<Graphic>(true); // 包含非激活的子对象
        foreach (var item in components)
        {
            item.raycastTarget = false;
        }
    }

    void Start()
    {

    }

    void Update()
    {
        //锁定状态
        if (TalentManager.talentBonus.canLockShopItem > 0)
        {
            if (Input.GetMouseButtonDown(2))
            {
                var lockTag = curBagItem.GetComponent<BagItemTag>();
                if (lockTag.isShopLock)
                {
                    lockTag.SetLock(false);
                    // Unlocking frees one slot. With an allowance of 2 and two locks held, a third
                    // lock is refused until one is released.
                    curLockNum--;
                }
                else
                {
                    if (curLockNum < TalentManager.talentBonus.canLockShopItem)
                    {
                        lockTag.SetLock(true);
                        curLockNum++;
                    }
                    else
                    {
                        var content = Singleton<DataSource>.Instance.promptsDatabase.GetData("锁定次数已达上限").Content;
                        InfoPromptManager.Instance.Show(content, 2f);
                    }
                }
            }
        }
    }

    public override void Show(BagItem bagItem)
    {   
        curBagItem = bagItem;
        base.Show(bagItem);

        BagItemType type = bagItem.BagItemBase.ItemType;

        // 默认隐藏设计图专属部分
        blueprintWeapon.gameObject.SetActive(false);

        switch (type)
        {
            case BagItemType.Materail:
                {
                    MaterialData material = bagItem.BagItemBase as MaterialData;

                    txtEffect.transform.parent.gameObject.SetActive(false);

                    txtName.text = material.Name;
                    txtDesc.text = material.Desc;
                    txtNameDesc.text = Singleton<DataSource>.Instance.promptsDatabase.GetData("材料").Content;

                    // All rows and their parents are hidden before refilling, so rows from a
                    // previously shown item cannot linger.
                    foreach (var attrItem in attrItems)
                    {
                        attrItem.gameObject.SetActive(false);
                        attrItem.transform.parent.gameObject.SetActive(false);
                    }

                    // attrItems needs at least as many entries as BonusList, because bonus i goes
                    // into row i.
                    for (int i = 0; i < material.BonusList.Count; i++)
                    {
                        MaterialBonus bonus = material.BonusList[i];

                        AffixesData data = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(bonus.Type);
                        string value = "";
                        string name = AppData.GetAffixName(bonus.Type);
                        // The affix's BonusType decides the format: percent bonuses use
                        // ToPercentString and all others use ToIntString.
                        if (data.BonusType == AffixesBonusType.percent)
                        {
                            value = AppData.ToPercentString(bonus.Bonus, false);
                        }
                        else
                        {
                            value = AppData.ToIntString(bonus.Bonus, false);
                        }
                        attrItems[i].UpdateContent(name, value);
                        attrItems[i].gameObject.SetActive(true);

                        // Only the parents of rows 0 and 2 are switched back on, so any other row
                        // appears only if it shares one of those parents.
                        if (i == 0 || i == 2)
                        {
                            attrItems[i].transform.parent.gameObject.SetActive(true);
                        }
                    }

                    icon.sprite = material.Icon;
                    // Quality is one-based against colors and bgSprites, so quality 1 reads index
                    // 0.
                    txtName.color = colors[(int)material.Quality - 1];
                    bg.sprite = bgSprites[(int)material.Quality - 1];
                }

                break;
            case BagItemType.Prop:
                {
                    PropData prop = bagItem.BagItemBase as PropData;

                    txtEffect.transform.parent.gameObject.SetActive(true);

                    foreach (var attrItem in attrItems)
                    {
                        attrItem.gameObject.SetActive(false);
                        attrItem.transform.parent.gameObject.SetActive(false);
                    }

                    txtName.text = prop.Name;
                    txtNameDesc.text = "";

                    var tags = System.Enum.GetValues(typeof(PropType))
                        .Cast<PropType>()
                        .Where(t => t != 0 && prop.PropType.HasFlag(t))
                        .ToList();

                    for (int i = 0; i < tags.Count; i++)
                    {
                        txtNameDesc.text += $"{Singleton<DataSource>.Instance.propTypesDatabase.GetData(tags[i]).Name} ";
                    }
                    txtEffect.text = prop.EffectDesc;

                    txtDesc.text = prop.Desc;
                    icon.sprite = prop.Icon;
                    txtName.color = colors[(int)prop.Quality - 1];
                    bg.sprite = bgSprites[(int)prop.Quality - 1];

                    if (prop.IsBlueprint)
                    {
                        blueprintWeapon.gameObject.SetActive(true);
                        // The first StarEffectBonus entry, cast to int, is the key into
                        // weaponShapesDatabase; the shadow reuses the same sprite.
                        blueprintWeapon.sprite = Singleton<DataSource>.Instance.weaponShapesDatabase.GetData((int)prop.StarEffectBonus[0]).Icon;

                        blueprintWeaponShadow.sprite = blueprintWeapon.sprite;

                        blueprintWeapon.SetNativeSize();

                        // The listed ids get fixed scale factors, and every other blueprint resets
                        // to one so a previous item's scale does not carry over.
                        if (prop.Id == 504)
                        {
                            blueprintWeapon.transform.localScale = Vector3.one * 2.5f;
                        }
                        else if(prop.Id==506||prop.Id==507|| prop.Id == 510)
                        {
                            blueprintWeapon.transform.localScale = Vector3.one * 1.5f;
                        }
                        else if (prop.Id == 508 )
                        {
                            blueprintWeapon.transform.localScale = Vector3.one * 0.8f;
                        }
                        else
                        {
                            blueprintWeapon.transform.localScale = Vector3.one;
                        }

                        blueprintWeaponShadow.SetNativeSize();
                    }
                }
                break;
            default:
                break;
        }

        txtPrice.text = bagItem.GetRealPrice().ToString()??"";

        icon.SetNativeSize();
        // The mask copies the final icon sprite and size, so it has to follow the branch that set
        // icon.sprite.
        iconMask.sprite = icon.sprite;
        iconMask.SetNativeSize();
        // The price block is shown only when a UIShop instance exists and UIManager's current UI
        // is the shop's GameObject.
        if (UISingleton<UIShop>.Instance && UISingleton<UIManager>.Instance.GetCurrentUI() == UISingleton<UIShop>.Instance.gameObject)
        {
            priceTool.SetActive(true);
        }
        else
        {
            priceTool.SetActive(false);
        }

        // The layout is rebuilt last so it reflects every text and visibility change made above.
        AppData.ForceRebuildLayoutDeep(this.transform);
    }

    public override void Hide()
    {
        base.Hide();
    }
}
