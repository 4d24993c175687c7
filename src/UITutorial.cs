/*
 * Runs a tabbed tutorial panel in which each tab in tabItems is paired by index with a text page
 * in txtContents. Selecting a tab hides the previous page, shows the new one, refreshes its
 * localized text and slides the horizontal tab strip toward it. Awake hooks up every tab and
 * selects the first one. Update maps left and right UI input to the neighbouring tab while this
 * panel is the current UI or no UI is current. The tab at index 3 also shows a crafting recipe
 * list, which is rebuilt from the props database each time that tab is entered.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UITutorial : UISingleton<UITutorial>
{
    [SerializeField]
    private ScrollRect scrollRect;
    /// <summary>内容区 ScrollRect</summary>
    public ScrollRect ContentScrollRect => contentScrollRect;
    [SerializeField]
    private ScrollRect contentScrollRect;

    [SerializeField]
    private Transform synthContent;

    [SerializeField] 
    private GameObject itemPrefab;

    /// <summary>
    /// Holds the rows created by UpdateSynthContent so the next rebuild can destroy them before
    /// adding new ones.
    /// </summary>
    private List<GameObject> synthItems = new List<GameObject>();
    [SerializeField]
    private List<UIAlbumTabBar> tabItems = new List<UIAlbumTabBar>();
    [SerializeField]
    private List<GameObject> txtContents = new List<GameObject>();
    /// <summary>
    /// -1 means nothing is selected yet, which lets the first OnTabClicked skip hiding a previous
    /// page.
    /// </summary>
    private int curSelectTabIndex = -1;

    protected override void Awake()
    {
        LoadTabData();
        // At least one tab must be assigned, because the first selection indexes tabItems[0].
        OnTabClicked(tabItems[0]);
    }

    private void OnEnable()
    {
    }

    private void UpdateSynthContent()
    {
        // Destroying the old rows first keeps re-entering the crafting tab from piling up
        // duplicate lines.
        foreach(var v in synthItems)
        {
            Destroy(v);
        }
        synthItems.Clear();
        PropsDatabase propsDatabase = Singleton<DataSource>.Instance.propsDatabase;
        var datas = propsDatabase.GetCraftItems();
        foreach(var o in datas)
        {
            var craftDatas = o.PropCraftingDatas;
            string techtStr = "";
            // The clone is activated explicitly because it copies itemPrefab's active state and
            // would stay hidden if the template is inactive.
            var go = Instantiate(itemPrefab, synthContent);
            go.SetActive(true);
            foreach (var v in craftDatas)
            {
                var data = propsDatabase.GetData(v.MaterailId);
                // Each ingredient appends "Name*Num + ", so a recipe with two materials reads "A*2
                // + B*1 + " before trimming.
                techtStr += $"<color=#00FF7F>{data.Name}*{v.Num}</color> + ";
            }

            // Cuts the trailing " + " (three characters), so "A*2 + B*1 + " becomes "A*2 + B*1"
            // and then gets " = Result" appended.
            techtStr = techtStr.Substring(0, techtStr.Length - 3);

            techtStr += $" = {o.Name}";
            var label = go.transform.GetComponent<TextMeshProUGUI>();
            label.text = techtStr;

            synthItems.Add(go);
        }
    }

    private void Update()
    {
        var activeUI = UISingleton<UIManager>.Instance != null
            ? UISingleton<UIManager>.Instance.GetCurrentUI()
            : null;
        // Blocks tab switching while another UI is on top; a missing manager or a null current UI
        // still lets input through.
        if (activeUI != null && activeUI != gameObject) return;

        if (GameInput.UILeftPressed())
        {
            OnClickLeft();
            // Returning here means at most one tab change happens per frame, even if both
            // directions register.
            return;
        }

        if (GameInput.UIRightPressed())
        {
            OnClcikRight();
        }
    }

    public void OnClickLeft()
    {
        // Stops at the first tab instead of wrapping around; OnClcikRight likewise stops at the
        // last.
        if(curSelectTabIndex <= 0)
        {
            return;
        }
        OnTabClicked(tabItems[curSelectTabIndex - 1]);
    }

    public void OnClcikRight()
    {
        if (curSelectTabIndex >= tabItems.Count-1)
        {
            return;
        }

        OnTabClicked(tabItems[curSelectTabIndex + 1]);
    }

    private void LoadTabData()
    {
        for(var i = 0;i< tabItems.Count;i++)
        {
            var tab = tabItems[i];
            // Each tab reports clicks back through OnTabClicked, and its index is what this class
            // uses to look up the matching page in txtContents.
            tab.onSelected = OnTabClicked;
            tab.IsSelect = false;
            tab.index = i;
        }
    }
    public void LoadGridData(int index)
    {}

    private void OnTabClicked(UIAlbumTabBar clickedItem)
    {
        // Reselecting the current tab does nothing, so the crafting list is not rebuilt and the
        // scroll position is kept.
        if (curSelectTabIndex == clickedItem.index)
        {
            return;
        }

        // 取消之前选中的
        if (curSelectTabIndex != -1)
        {
            var curItem = tabItems[curSelectTabIndex];
            curItem.IsSelect = false;
            txtContents[curSelectTabIndex].SetActive(false);
            // Index 3 is the crafting page, so leaving it also hides synthContent.
            if(curSelectTabIndex == 3)
            {
                synthContent.gameObject.SetActive(false);
            }
        }

        // 选中新的
        curSelectTabIndex = clickedItem.index;
        clickedItem.IsSelect = true;
        txtContents[curSelectTabIndex].SetActive(true);
        if (curSelectTabIndex == 3)
        {
            synthContent.gameObject.SetActive(true);
            UpdateSynthContent();
        }
        // 显式刷新激活态的翻译文本
        var localizedText = txtContents[curSelectTabIndex].GetComponent<LocalizedTextMeshProGui>()
            ?? txtContents[curSelectTabIndex].GetComponentInChildren<LocalizedTextMeshProGui>(true);
        // The component is looked for on the page root first, then in its children including
        // inactive ones, and the refresh is skipped if neither has one.
        localizedText?.UpdateText();

        // 更新横向滚动视图的位置
        float targetValue = (float)curSelectTabIndex / (float)(tabItems.Count - 1);
        // The target is index / (count - 1), so tab 2 of 5 gives 0.5. SetUpdate(true) runs the
        // tween on unscaled time, so it still moves while the game is paused.
        scrollRect.DOHorizontalNormalizedPos(targetValue, 0.2f).SetUpdate(true);
        // Every newly selected page starts scrolled to the top, and the gamepad helper is reset
        // the same way if it is attached.
        contentScrollRect.verticalNormalizedPosition = 1f;
        GetComponent<UITutorialGamepadNav>()?.ResetScroll();
    }
	public void SetTabIndex(int index)
    {
        // Nothing checks the range here, so index must be a valid position in tabItems.
        OnTabClicked(tabItems[index]);
    }
}
