/*
 * Fills a scrolling grid with one row per craftable item that has crafting data, one frame after
 * Start. Each row is a copy of rowPrefab, and its UISynthBlueprintRow component receives the item,
 * the props database, a label template and this panel's colors. The content's GridLayoutGroup gets
 * a fixed column count and a cell width derived from the content width. After building, the layout
 * is rebuilt immediately and the scroll view is moved to the top.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UISynthBlueprint : UISingleton<UISynthBlueprint>
{
    /// <summary>
    /// These colors are only handed on to each row's Setup; this class draws nothing with them
    /// itself.
    /// </summary>
    [SerializeField] private Color rowBorderColor = new Color(36f / 255f, 23f / 255f, 18f / 255f, 1f);
    [SerializeField] private Color rowBgColor = new Color(58f / 255f, 38f / 255f, 32f / 255f, 1f);
    [SerializeField] private Color slotBorderColor = new Color(90f / 255f, 66f / 255f, 52f / 255f, 1f);
    [SerializeField] private Color slotFillColor = new Color(36f / 255f, 23f / 255f, 18f / 255f, 1f);

    [SerializeField] private Transform content;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private GameObject rowPrefab;
    [SerializeField] private TextMeshProUGUI labelTemplate;

    [SerializeField] private int gridColumns = 2;
    [SerializeField] private float gridCellHeight = 46f;
    [SerializeField] private float gridRowSpacing = 6f;
    [SerializeField] private float gridColumnSpacing = 6f;

    /// <summary>
    /// Rows created by the last build; ClearRows destroys them before a rebuild so rows don't pile
    /// up.
    /// </summary>
    private readonly List<GameObject> rows = new List<GameObject>();

    private void Start()
    {
        StartCoroutine(BuildWhenReady());
    }

    IEnumerator BuildWhenReady()
    {
        // Waits one frame before measuring, so the content width that UpdateGridCellSize reads
        // comes from an updated layout.
        yield return null;
        Canvas.ForceUpdateCanvases();
        BuildBlueprintList();
    }

    void BuildBlueprintList()
    {
        if (!content || !rowPrefab || !labelTemplate || Singleton<DataSource>.Instance == null ||
            Singleton<DataSource>.Instance.propsDatabase == null)
        {
            return;
        }

        ClearRows();
        UpdateGridCellSize();

        PropsDatabase props = Singleton<DataSource>.Instance.propsDatabase;
        foreach (var data in props.GetCraftItems())
        {
            // Items without crafting data get no row.
            if (data.PropCraftingDatas == null || data.PropCraftingDatas.Count == 0)
                continue;

            GameObject row = Instantiate(rowPrefab, content);
            PrepareRowForGrid(row.transform as RectTransform);
            row.SetActive(true);

            var rowUI = row.GetComponent<UISynthBlueprintRow>();
            if (rowUI != null)
            {
                rowUI.Setup(data, props, labelTemplate,
                    rowBorderColor, rowBgColor, slotBorderColor, slotFillColor, gridRowSpacing);
            }

            rows.Add(row);
        }

        if (content is RectTransform rtContent)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rtContent);
        }

        if (scrollRect)
        {
            Canvas.ForceUpdateCanvases();
            scrollRect.verticalNormalizedPosition = 1f;
        }
    }

    void UpdateGridCellSize()
    {
        if (!content || !content.TryGetComponent(out GridLayoutGroup grid) || gridColumns <= 0)
        {
            return;
        }

        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        grid.constraintCount = gridColumns;
        grid.spacing = new Vector2(gridColumnSpacing, gridRowSpacing);

        float contentWidth = ((RectTransform)content).rect.width;
        if (contentWidth <= 0f)
            contentWidth = 380f; // viewport fallback

        float pad = grid.padding.horizontal;
        float spacingX = grid.spacing.x * (gridColumns - 1);
        // Example: content width 380, no padding, 2 columns, spacing 6 gives (380 - 0 - 6) / 2 =
        // 187 per cell.
        float cellW = (contentWidth - pad - spacingX) / gridColumns;

        // GridLayoutGroup ignores preferredHeight — cell size is the single source of truth.
        grid.cellSize = new Vector2(cellW, gridCellHeight);
    }

    static void PrepareRowForGrid(RectTransform rt)
    {
        if (!rt) return;

        // GridLayoutGroup sizes cells but keeps the row's current scale,
        // so reset it to avoid rows overlapping.
        rt.localScale = Vector3.one;
        rt.anchorMin = new Vector2(0f, 1f);
        rt.anchorMax = new Vector2(0f, 1f);
        rt.pivot = new Vector2(0f, 1f);
        rt.anchoredPosition = Vector2.zero;
        // With top-left anchors and zero sizeDelta, the row's final size comes from the grid's
        // cellSize.
        rt.sizeDelta = Vector2.zero;
    }

    private void ClearRows()
    {
        foreach (var go in rows)
        {
            // The Unity null check skips rows that were already destroyed elsewhere.
            if (go) Destroy(go);
        }
        rows.Clear();
    }
}
