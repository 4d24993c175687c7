/*
 * Shows one group of identical upgrade choices as a single row: the icon of the first choice plus
 * the size of the group. On hover it sums the group's two extra values, formats each one as either
 * an integer or a percentage, and fills the first choice's description template with them. It then
 * shows the result in the stats panel's description popup. Pointer exit, disabling and destroying
 * the row all hide that popup.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class CharaterUpgradeItem :MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private List<UpgradeChoiceDataInfo> upgradeChoices = new List<UpgradeChoiceDataInfo>();

    [SerializeField]
    private TextMeshProUGUI txtNum;
    [SerializeField]
    private UnityEngine.UI.Image icon;

    void Start()
    {

    }

    void Update()
    {

    }

    /// <summary>
    /// The caller's list itself is stored, not a copy. An empty list leaves the icon and the count
    /// unchanged.
    /// </summary>
    public void SetData(List<UpgradeChoiceDataInfo> datas)
    {
        upgradeChoices = datas;
        if(upgradeChoices.Count==0)
        {
            return;
        }
        var data = upgradeChoices[0];
        icon.sprite = data.upgradeChoiceData.Icon;

        txtNum.text = upgradeChoices.Count.ToString();
    }

    /// <summary>
    /// For example, three choices with an ExtraValue1 of 0.05 each sum to 0.15.
    /// </summary>
    public float GetValue1()
    {
        float zz = 0f;
        foreach (var item in upgradeChoices)
        {
            zz += item.ExtraValue1;
        }
        return zz;
    }

    public float GetValue2()
    {
        float zz = 0f;
        foreach (var item in upgradeChoices)
        {
            zz += item.ExtraValue2;
        }
        return zz;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (upgradeChoices.Count == 0)
        {
            return;
        }
        var data = upgradeChoices[0];
        List<string> values = new List<string>(); 


   
        
        float zz = GetValue1();
        float zz2 = GetValue2();

        // A value slot flagged as an integer is truncated. Otherwise the value is multiplied by
        // 100 and shown with up to two decimals, so 0.15 becomes "15".
        if (AppData.IsIntValue(data,1))
        {
            values.Add($"{((int)zz).ToString()}");
        }
        else
        {
            values.Add($"{(zz * 100f).ToString("0.##")}");
        }

        if (AppData.IsIntValue(data ,2))
        {
            values.Add($"{((int)zz2).ToString()}");
        }
        else
        {
            values.Add($"{(zz2 * 100f).ToString("0.##")}");
        }
        
        // The two formatted values fill placeholders {0} and {1} of the description template.
        string desc = string.Format(data.upgradeChoiceData.Desc, values.ToArray());

        if (UISingleton<CharaterStatsPanel>.Instance!=null && UISingleton<CharaterStatsPanel>.Instance.pannelUpgradeDesc != null)
        {
            UISingleton<CharaterStatsPanel>.Instance.pannelUpgradeDesc.Show(gameObject.GetComponent<RectTransform>(), data.upgradeChoiceData.Name, desc);
        }
        
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        SafeHideDesc();
    }

    private void OnDisable()
    {
        SafeHideDesc();
    }

    private void OnDestroy()
    {
        SafeHideDesc();
    }

    /// <summary>
    /// This runs on pointer exit, on disable and on destroy, so the popup closes when UpdateUpgrade
    /// destroys a hovered row.
    /// </summary>
    private void SafeHideDesc()
    {
        if (UISingleton<CharaterStatsPanel>.Instance != null && UISingleton<CharaterStatsPanel>.Instance.pannelUpgradeDesc != null)
        {
            UISingleton<CharaterStatsPanel>.Instance.pannelUpgradeDesc.HideAni();
        }
    }
}
