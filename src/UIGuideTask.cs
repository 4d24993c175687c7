/*
 * Builds the guide task list. RefreshList destroys the previous item objects, instantiates one
 * itemPrefab under container for each entry in AppData.saveData.curTasks and sets it up with that
 * task's GuideTaskData. It then rebuilds the layout and refreshes every item's display.
 * UpdateLayout forces a rebuild of every layout controller under this object, deepest first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIGuideTask : UISingleton<UIGuideTask>
{
    /// <summary>
    /// Holds the instantiated items; RefreshList destroys and clears them before building new ones.
    /// </summary>
    public List<GameObject> taskItems = new List<GameObject>();
    public Transform container;
    public GameObject itemPrefab;
    
    public void Start()
    {
        RefreshList();
    }

    // 任务刷新
    public void RefreshList()
    {
        foreach (var item in taskItems)
        {
            Destroy(item);
        }
        taskItems.Clear();
        foreach (var curTaskStatus in AppData.saveData.curTasks)
        {
           GuideTaskData curTaskData =  Singleton<DataSource>.Instance.guideTaskDatabase.GetData(curTaskStatus.taskId);
           GameObject taskItem = Instantiate(itemPrefab, container);
           UIGuideTaskItem uiGuideTaskItem = taskItem.GetComponent<UIGuideTaskItem>();
           //刷新显示
           uiGuideTaskItem.Setup(curTaskData,curTaskStatus);
           taskItems.Add(taskItem);
        }
        UpdateLayout();
        UpdateAllItemsDisplay();
    }
    
    /// <summary>
    /// 对话时的任务刷新
    /// </summary>
    public void UpdateAllItemsDisplay()
    {
        foreach (var taskItem in taskItems)
        {
            UIGuideTaskItem uiGuideTaskItem =  taskItem.GetComponent<UIGuideTaskItem>();
            uiGuideTaskItem.UpdateDisplay();
        }
    }
    
    public void UpdateLayout()
    {
        RectTransform rect = gameObject.GetComponent<RectTransform>();
        if (rect == null) return;
        Canvas.ForceUpdateCanvases();

        // GetComponentsInChildren includes this object itself, and with the smallest depth its own
        // layout is rebuilt last.
        var layouts = rect.GetComponentsInChildren<ILayoutController>();
        var rects = new List<RectTransform>();
        foreach (var l in layouts)
        {
            var c = l as Component;
            if (c != null) rects.Add(c.transform as RectTransform);
        }

        // 按层级深度从深到浅重建，确保自适应高度正确
        rects.Sort((a, b) => GetHierarchyDepth(b).CompareTo(GetHierarchyDepth(a)));

        // Child sizes are final before their parents size to them, since the list is sorted
        // deepest first.
        foreach (var r in rects)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(r);
        }
    }

    /// <summary>
    /// Counts parents up to the scene root; a root transform returns 0.
    /// </summary>
    private int GetHierarchyDepth(Transform t)
    {
        int depth = 0;
        while (t.parent != null)
        {
            depth++;
            t = t.parent;
        }
        return depth;
    }
}
