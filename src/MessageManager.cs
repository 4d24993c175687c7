using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Short notices for what the player just gained: an item and the grid it landed in, a new spell,
/// or an altar's stat bonus. Each notice shows as a row that disappears after showTime and is kept
/// in a history that the message button opens and closes. Rows run on unscaled time, so notices
/// raised behind a paused screen still expire.
/// </summary>
public class MessageManager : UISingleton<MessageManager>
{
    private class MessageRecord
    {
        public Sprite icon;
        public string text;
        public Color color;
    }

    [Header("消息条")]
    [SerializeField] private Transform messageContent;
    /// <summary>
    /// Row template: a TextMeshProUGUI somewhere below it and, optionally, an Image child named
    /// "Icon" and a CanvasGroup on the root for the fade.
    /// </summary>
    [SerializeField] private GameObject messageItemPrefab;
    [SerializeField] private float showTime = 3f;
    [SerializeField] private float fadeTime = 0.3f;
    [SerializeField] private int maxShowCount = 5;

    [Header("历史记录")]
    [SerializeField] private GameObject historyPanel;
    [SerializeField] private Transform historyContent;
    [SerializeField] private int maxHistoryCount = 50;

    [Header("放入位置名称（按BagGridType顺序）")]
    [SerializeField] private List<LocalizedText> gridTypeNames = new List<LocalizedText>();

    [Header("品质颜色（白、绿、蓝、紫、橙、红）")]
    [SerializeField] private List<Color> qualityColors = new List<Color>();

    private readonly List<MessageRecord> history = new List<MessageRecord>();
    private readonly List<GameObject> showingItems = new List<GameObject>();
    private readonly List<GameObject> historyItems = new List<GameObject>();

    /// <summary>
    /// An item was stored; the notice names it and the grid that took it.
    /// </summary>
    public void ShowMessage(BagItemBase item, BagGridType gridType)
    {
        string text = item.GetName();
        string gridName = GetGridTypeName(gridType);
        if (!string.IsNullOrEmpty(gridName))
        {
            text += " → " + gridName;
        }
        AddMessage(AppData.GetItemSprite(item), text, GetQualityColor(item.GetQualityType()));
    }

    /// <summary>
    /// A spell was gained. Spells are shown in the orange quality colour, as in the spell panel.
    /// </summary>
    public void ShowMessage(MagicData magic)
    {
        AddMessage(magic.Icon, magic.Name, GetQualityColor(QualityType.Orange));
    }

    /// <summary>
    /// An altar granted a stat: "building: stat +value", the value as a percentage or a number
    /// according to the stat's bonus type.
    /// </summary>
    public void ShowMessage(WeaponAffixesType type, float value, BuildingData building)
    {
        AffixesData affixesData = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(type);
        string valueText = affixesData != null && affixesData.BonusType == AffixesBonusType.percent
            ? AppData.ToPercentString(value, true, "0%")
            : AppData.ToIntString(value, true, "0");
        string affixName = affixesData != null ? affixesData.Name : type.ToString();
        string text = affixName + " " + valueText;
        Sprite icon = null;
        if (building != null)
        {
            text = building.Name + ": " + text;
            icon = building.Icon;
        }
        AddMessage(icon, text, GetQualityColor(QualityType.White));
    }

    /// <summary>
    /// Opens the history (newest first) or closes it if it is open.
    /// </summary>
    public void ToggleHistory()
    {
        if (historyPanel == null)
        {
            return;
        }
        bool show = !historyPanel.activeSelf;
        historyPanel.SetActive(show);
        if (show)
        {
            RefreshHistory();
        }
    }

    private void AddMessage(Sprite icon, string text, Color color)
    {
        MessageRecord record = new MessageRecord { icon = icon, text = text, color = color };
        history.Add(record);
        // The oldest entries go once the history is full.
        while (history.Count > maxHistoryCount)
        {
            history.RemoveAt(0);
        }

        if (historyPanel != null && historyPanel.activeSelf)
        {
            RefreshHistory();
        }
        ShowRow(record);
    }

    private void ShowRow(MessageRecord record)
    {
        if (messageItemPrefab == null || messageContent == null)
        {
            return;
        }
        GameObject row = CreateRow(record, messageContent);
        showingItems.Add(row);
        // Only the newest maxShowCount rows stay on screen.
        while (showingItems.Count > maxShowCount)
        {
            RemoveRow(showingItems[0]);
        }

        CanvasGroup canvasGroup = row.GetComponent<CanvasGroup>();
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 1f;
            canvasGroup.DOFade(0f, fadeTime).SetDelay(showTime).SetUpdate(true).SetLink(row)
                .OnComplete(() => RemoveRow(row));
        }
        else
        {
            DOVirtual.DelayedCall(showTime, () => RemoveRow(row), true).SetLink(row);
        }
    }

    private void RemoveRow(GameObject row)
    {
        showingItems.Remove(row);
        if (row != null)
        {
            Destroy(row);
        }
    }

    private void RefreshHistory()
    {
        foreach (GameObject item in historyItems)
        {
            if (item != null)
            {
                Destroy(item);
            }
        }
        historyItems.Clear();
        if (messageItemPrefab == null || historyContent == null)
        {
            return;
        }
        for (int i = history.Count - 1; i >= 0; i--)
        {
            historyItems.Add(CreateRow(history[i], historyContent));
        }
    }

    private GameObject CreateRow(MessageRecord record, Transform parent)
    {
        GameObject row = Instantiate(messageItemPrefab, parent);
        row.SetActive(true);
        TextMeshProUGUI txt = row.GetComponentInChildren<TextMeshProUGUI>(true);
        if (txt != null)
        {
            txt.text = record.text;
            txt.color = record.color;
        }
        Transform iconTransform = row.transform.Find("Icon");
        Image icon = iconTransform != null ? iconTransform.GetComponent<Image>() : null;
        if (icon != null)
        {
            icon.sprite = record.icon;
            icon.gameObject.SetActive(record.icon != null);
        }
        return row;
    }

    private string GetGridTypeName(BagGridType gridType)
    {
        int index = (int)gridType;
        if (index < 0 || index >= gridTypeNames.Count || gridTypeNames[index] == null)
        {
            return "";
        }
        return gridTypeNames[index].GetText();
    }

    /// <summary>
    /// Quality starts at 1, so White uses qualityColors[0]. White text when no colour is set.
    /// </summary>
    private Color GetQualityColor(QualityType quality)
    {
        int index = (int)quality - 1;
        if (index < 0 || index >= qualityColors.Count)
        {
            return Color.white;
        }
        return qualityColors[index];
    }
}
