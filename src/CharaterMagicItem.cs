using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One spell slot of the character stats panel. A locked slot (beyond the spell limit) shows its
/// lock; an open slot shows the icon of the spell placed in it. Hovering a filled slot shows the
/// spell's details in the panel's shared spell popup.
/// </summary>
public class CharaterMagicItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private Image icon;
    [SerializeField] private GameObject lockObj;

    private MagicData magicData;
    private bool isLocked;

    public void SetLock(bool value)
    {
        isLocked = value;
        lockObj.SetActive(value);
        RefreshIcon();
    }

    public void SetMagicData(MagicData data)
    {
        magicData = data;
        icon.sprite = data.Icon;
        RefreshIcon();
    }

    private void RefreshIcon()
    {
        icon.gameObject.SetActive(!isLocked && magicData != null);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (isLocked || magicData == null)
        {
            return;
        }
        CharaterStatsPanel panel = UISingleton<CharaterStatsPanel>.Instance;
        if (panel != null && panel.pannelUpgradeMagic != null)
        {
            panel.pannelUpgradeMagic.Show(GetComponent<RectTransform>(), magicData);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HideDesc();
    }

    /// <summary>
    /// A slot hidden or removed mid-hover must not leave the popup on screen.
    /// </summary>
    private void OnDisable()
    {
        HideDesc();
    }

    private void HideDesc()
    {
        CharaterStatsPanel panel = UISingleton<CharaterStatsPanel>.Instance;
        if (panel != null && panel.pannelUpgradeMagic != null)
        {
            panel.pannelUpgradeMagic.HideAni();
        }
    }
}
