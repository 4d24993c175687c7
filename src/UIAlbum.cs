/*
 * Drives a four-tab album panel for materials, weapons, props and buildings. Opening the panel
 * resets both selections and selects tab 0. The Left and Right inputs then step between tabs.
 * Selecting a tab shows that tab's info panel and rebuilds the grid from the matching database
 * list. It then selects the first grid item. Selecting an item updates the shared name and icon
 * preview and passes the item's database Id to the active info panel. OnTabClicked must set
 * curSelectTabIndex before building the grid, because LoadGridData and OnItemClicked both branch
 * on it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIAlbum : UISingleton<UIAlbum>
{
    /// <summary>选项卡项（场景中序列化，顺序即为 Tab 顺序）</summary>
    [SerializeField] private List<UIAlbumTabBar> tabItems = new List<UIAlbumTabBar>();
    /// <summary>
    /// Rebuilt on every tab change. Each item's index equals its position here and in the database
    /// list it was built from, and OnItemClicked depends on that match to look up the record.
    /// </summary>
    private List<UIAlbumGridItem> gridItems = new List<UIAlbumGridItem>();
    [SerializeField] private ScrollRect contentScrollRect;
    /// <summary>
    /// Placeholder sprite for weapons that are obtained but have no note recorded, used both in the
    /// grid and in the preview.
    /// </summary>
    [SerializeField] private Sprite weaponQuestion1;
    [SerializeField] private Sprite weaponQuestion2;
    // 当前选中的 Tab 与 Grid 项
    private int curSelectTabIndex = -1;
    /// <summary>
    /// A value of -1 means no grid item is selected, so the next OnItemClicked never returns early
    /// and never deselects a stale entry.
    /// </summary>
    private int curSelectGridIndex = -1;

    // 当前Tab的ScrollRect
    [SerializeField] private ScrollRect curSubScrollRect;

    [SerializeField] private TextMeshProUGUI txtName;
    [SerializeField] private GameObject thrun;
    [SerializeField] private GameObject gridRoot;
    [SerializeField] private Image itemIcon;
    [SerializeField] private Image itemIconShadow;
    [SerializeField] private Image imgQ;
    [SerializeField] private Image imgE;
    [SerializeField] private UIAlbumMaterialInfo materialInfo;
    [SerializeField] private UIAlbumWeaponInfo weaponInfo;
    [SerializeField] private UIAlbumPropInfo propInfo;
    [SerializeField] private UIAlbumBuildingInfo buildingInfo;
    [SerializeField] private GameObject gridItemPrefab;

    /// <summary>
    /// Read-only view used by the gamepad navigation component to count items and find the grid's
    /// parent.
    /// </summary>
    public IReadOnlyList<UIAlbumGridItem> GridItems => gridItems;

    public int CurSelectTabIndex => curSelectTabIndex;

    /// <summary>
    /// 从手柄导航组件内部选中第 N 个格子（走单击同款逻辑）。
    /// 仅在当前 Tab 已加载 Grid 时有意义。
    /// </summary>
    public void SelectGridItemAt(int index)
    {
        // Out-of-range indices are ignored, so a value of -1, or any value on an empty grid, does
        // nothing.
        if (index < 0 || index >= gridItems.Count) return;
        OnItemClicked(gridItems[index]);
    }


    private void Start()
    {
    }

    private void OnEnable()
    {
        // Resetting to -1 makes OnTabClicked(tabItems[0]) take effect again when the panel reopens
        // on tab 0. Without it, the early return would skip rebuilding. At least one tab must be
        // serialized.
        curSelectTabIndex = -1;
        curSelectGridIndex = -1;
        // 初始化选项卡数据
        LoadTabData();

        // 默认选中第一个
        OnTabClicked(tabItems[0]);
    }

    private void Update()
    {
       
        // If both inputs register in the same frame, left wins.
        if (GameInput.UILeftPressed())
        {
            OnClickLeft();
        }
        else if (GameInput.UIRightPressed())
        {
            OnClcikRight();
        }
    }


    public void OnClickLeft()
    {
        // Also covers -1, so nothing happens before any tab is selected.
        if (curSelectTabIndex <= 0)
        {
            return;
        }

        OnTabClicked(tabItems[curSelectTabIndex - 1]);
    }

    public void OnClcikRight()
    {
        // Counts unlocked tabs and stops stepping at index unlockCount - 1. For example, with four
        // tabs and only the last one locked, unlockCount is 3 and Right stops at index 2.
        int unlockCount = 0;
        foreach (var tabBar in tabItems)
        {
            if (tabBar.IsLock) continue;
            unlockCount++;
        }

        if (curSelectTabIndex >= unlockCount - 1)
        {
            return;
        }

        OnTabClicked(tabItems[curSelectTabIndex + 1]);
    }

    /// <summary>
    /// 加载选项卡数据
    /// </summary>
    private void LoadTabData()
    {
        for (int i = 0; i < tabItems.Count; i++)
        {
            var item = tabItems[i];
            // Each tab reports clicks back to OnTabClicked, and its list position becomes the
            // index that selects the content branch (0 to 3).
            item.onSelected = OnTabClicked;
            item.IsSelect = false;
            item.index = i;
        }
    }


    public void LoadGridData(int index)
    {
        foreach (var item in gridItems)
        {
            // Destroy is deferred by Unity, but the list is cleared immediately, so gridItems
            // holds only the new items from here on.
            Destroy(item.gameObject);
        }

        gridItems.Clear();

        // Tab indices map to 0 materials, 1 weapons, 2 props and 3 buildings. Any other index
        // leaves the grid empty.
        if (index == 0) //材料
        {
            List<MaterialData> materials = Singleton<DataSource>.Instance.materialsDatabase.GetDatas();
            int tempIndex = 0;
            foreach (var data in materials)
            {
                var go = Instantiate(gridItemPrefab, gridRoot.transform);
                go.SetActive(true);
                var gridItem = go.GetComponent<UIAlbumGridItem>();
                gridItem.IsSelect = false;
                gridItem.index = tempIndex++;
                gridItem.onSelected = OnItemClicked;
                gridItem.InitData(data.Icon, data.Name);
                gridItem.UpdateSize();
                gridItems.Add(gridItem);
            }
        }
        else if (index == 1) //武器
        {
            List<WeaponShapeData> weapons = Singleton<DataSource>.Instance.weaponShapesDatabase.GetDatas();
            int tempIndex = 0;
            foreach (var data in weapons)
            {
                var go = Instantiate(gridItemPrefab, gridRoot.transform);
                go.SetActive(true);
                var gridItem = go.GetComponent<UIAlbumGridItem>();
                gridItem.IsSelect = false;
                gridItem.index = tempIndex++;
                gridItem.onSelected = OnItemClicked;
                gridItem.iconLock.gameObject.SetActive(false);

                //是否已经获得过此武器
                bool hasObtain = AppData.GetItemIdByWeaponId(data.Id) > 0;
                bool hasNote = AppData.saveData.obtainedWeaponNoteIds.Contains(data.Id);

                // The question mark appears only for a weapon that is obtained but has no note.
                // Weapons that are not obtained show their real icon and name.
                if (hasObtain && !hasNote)
                {
                    gridItem.InitData(weaponQuestion1, "?");
                }
                else
                {
                    gridItem.InitData(data.Icon, data.Name);
                }
                gridItem.UpdateSize();
                gridItems.Add(gridItem);
            }
        }
        else if (index == 2) //道具
        {
            List<PropData> props = Singleton<DataSource>.Instance.propsDatabase.GetDatas();
            int tempIndex = 0;
            foreach (var data in props)
            {
                var go = Instantiate(gridItemPrefab, gridRoot.transform);
                go.SetActive(true);
                var gridItem = go.GetComponent<UIAlbumGridItem>();
                gridItem.IsSelect = false;
                gridItem.index = tempIndex++;
                gridItem.onSelected = OnItemClicked;
                gridItem.InitData(data.Icon, data.Name);

                gridItem.iconLock.gameObject.SetActive(false);
                // The lock icon is shown only for book props whose note has not been obtained.
                // Every other prop keeps it hidden.
                if (AppData.IsBookId(data.Id))
                {

                    if (AppData.IsNoteObtained(data.Id))
                    {
                        gridItem.iconLock.gameObject.SetActive(false);
                    }
                    else
                    {
                        gridItem.iconLock.gameObject.SetActive(true);
                    }

                    
                }
                gridItem.UpdateSize();
                gridItems.Add(gridItem);
            }
        }
        else if (index == 3) //建筑
        {
            // Uses GetShowDatas, the same call OnItemClicked uses for this tab, so grid positions
            // and record positions line up.
            List<BuildingData> buildings = Singleton<DataSource>.Instance.buildingsDatabase.GetShowDatas();
            int tempIndex = 0;
            foreach (var data in buildings)
            {
                var go = Instantiate(gridItemPrefab, gridRoot.transform);
                go.SetActive(true);
                var gridItem = go.GetComponent<UIAlbumGridItem>();
                gridItem.IsSelect = false;
                gridItem.index = tempIndex++;
                gridItem.onSelected = OnItemClicked;
                gridItem.InitData(data.Icon, data.Name);
                gridItem.UpdateSize();
                gridItems.Add(gridItem);
            }
        }

        // Selects the first item while curSelectGridIndex is still -1. The grid must have at least
        // one entry for this indexing to succeed.
        OnItemClicked(gridItems[0]);
    }

    // 点击格子
    private void OnItemClicked(UIAlbumGridItem clickedItem)
    {
        // Clicking the already selected item does nothing.
        if (curSelectGridIndex == clickedItem.index)
        {
            return;
        }

        if (curSelectGridIndex != -1)
        {
            // Deselects the previous item through the index it was stored under.
            gridItems[curSelectGridIndex].IsSelect = false;
        }

        curSelectGridIndex = clickedItem.index;
        clickedItem.IsSelect = true;
        txtName.text = clickedItem.locName;
        itemIcon.sprite = clickedItem.icon.sprite;
        itemIconShadow.sprite = itemIcon.sprite;
        
        // 材料
        if (curSelectTabIndex == 0)
        {
            // Finds the record by grid position rather than by Id, which depends on the list order
            // matching the grid built in LoadGridData.
            var m = Singleton<DataSource>.Instance.materialsDatabase.GetDatas()[curSelectGridIndex];
            materialInfo.UpdateData(m.Id);
        }
        // 武器
        else if (curSelectTabIndex == 1)
        {
            var m = Singleton<DataSource>.Instance.weaponShapesDatabase.GetDatas()[curSelectGridIndex];

            //需要有图纸（weaponNote）的武器
            bool hasObtain = AppData.GetItemIdByWeaponId(m.Id) > 0;
            bool hasNote = AppData.saveData.obtainedWeaponNoteIds.Contains(m.Id);

            // Repeats the grid's placeholder rule in the preview, overriding the name and icon
            // copied from the clicked item above.
            if (hasObtain && !hasNote)
            {
                txtName.text = "?";
                itemIcon.sprite = weaponQuestion1;
                itemIconShadow.sprite = weaponQuestion1;
            }
            else
            {
                txtName.text = clickedItem.locName;
                itemIcon.sprite = clickedItem.icon.sprite;
                itemIconShadow.sprite = itemIcon.sprite;
            }
            
                
            weaponInfo.UpdateData(m.Id);
        }
        // 道具
        else if (curSelectTabIndex == 2)
        {
            var m = Singleton<DataSource>.Instance.propsDatabase.GetDatas()[curSelectGridIndex];
            propInfo.UpdateData(m.Id);


        }
        // 建筑
        else if (curSelectTabIndex == 3)
        {
            var m = Singleton<DataSource>.Instance.buildingsDatabase.GetShowDatas()[curSelectGridIndex];
            buildingInfo.UpdateData(m.Id);
         }
        
    }

    private void OnTabClicked(UIAlbumTabBar clickedItem)
    {
        // Re-clicking the active tab keeps the current grid and selection.
        if (curSelectTabIndex == clickedItem.index)
        {
            return;
        }

        if (curSelectTabIndex != -1)
        {
            tabItems[curSelectTabIndex].IsSelect = false;
        }

        curSelectTabIndex = clickedItem.index;
        clickedItem.IsSelect = true;

        // All four panels are hidden first so exactly one is visible. Its scroll view is then
        // found through a child named "SV".
        materialInfo.gameObject.SetActive(false);
        weaponInfo.gameObject.SetActive(false);
        propInfo.gameObject.SetActive(false);
        buildingInfo.gameObject.SetActive(false);
        curSubScrollRect = null;

        // 材料
        if (curSelectTabIndex == 0)
        {
            materialInfo.gameObject.SetActive(true);
            curSubScrollRect = materialInfo.transform.Find("SV").GetComponent<ScrollRect>();
        }
        // 武器
        else if (curSelectTabIndex == 1)
        {
            weaponInfo.gameObject.SetActive(true);
            curSubScrollRect = weaponInfo.transform.Find("SV").GetComponent<ScrollRect>();
        }
        // 道具
        else if (curSelectTabIndex == 2)
        {
            propInfo.gameObject.SetActive(true);
            curSubScrollRect = propInfo.transform.Find("SV").GetComponent<ScrollRect>();
        }
        // 建筑
        else if (curSelectTabIndex == 3)
        {
            buildingInfo.gameObject.SetActive(true);
            curSubScrollRect = buildingInfo.transform.Find("SV").GetComponent<ScrollRect>();
        }

        // 加载grid数据
        // 仅当切换到不同 Tab 时重置并选中第一项
        curSelectGridIndex = -1;
        LoadGridData(curSelectTabIndex);
        OnItemClicked(gridItems[0]);
        
        // In a ScrollRect, 1 is the top, so each tab switch shows the grid from its first row.
        contentScrollRect.verticalNormalizedPosition = 1f;
    }

    public void UpdateSize()
    {
        // Uses a 78-pixel threshold. For example, a 64×64 sprite is shown at native size, while a
        // 100×50 sprite keeps its aspect ratio inside the existing rect instead.
        if (itemIcon == null || itemIcon.sprite == null)
        {
            return;
        }
        float spriteWidth = itemIcon.sprite.rect.width;
        float spriteHeight = itemIcon.sprite.rect.height;
        // 设置目标显示尺寸
        float targetDisplayWidth = 78;
        float targetDisplayHeight = 78;
        // 如果原图尺寸大于目标尺寸，设置 preserveAspect 为 true 并返回
        if (spriteWidth > targetDisplayWidth || spriteHeight > targetDisplayHeight)
        {
            itemIcon.preserveAspect = true;
            itemIconShadow.preserveAspect = true;
            return;
        }

        itemIcon.preserveAspect = false;
        itemIconShadow.preserveAspect = false;
        
        itemIcon.SetNativeSize();
        itemIconShadow.SetNativeSize();
    }

    public void OnClickScrollDown()
    {
        // Does nothing until a tab has assigned a panel scroll view.
        if (curSubScrollRect == null)
        {
            return;
        }
        
        Vector2 pos = curSubScrollRect.content.anchoredPosition;
        // Raising anchored y by 40 moves the content up, showing lower text.
        pos.y += 40;
        curSubScrollRect.content.anchoredPosition = ClampContentPosition(pos);
    }


    Vector2 ClampContentPosition(Vector2 pos)
    {
        float minPos = 0;
        // The upper bound is content height minus viewport height, never below 0. For example,
        // content 500 and viewport 300 give a maximum of 200, so y = 180 + 40 becomes 200.
        float maxPos = Mathf.Max(0,
            curSubScrollRect.content.sizeDelta.y - curSubScrollRect.viewport.rect.height);

        pos.y = Mathf.Clamp(pos.y, minPos, maxPos);


        return pos;
    }
}
