/*
 * Builds one recipe row inside a crafting blueprint list: a bordered background, then a clipped
 * inner area with the result's name on top and a horizontal strip below it reading material icons
 * joined by "+" and an arrow to a larger result icon. Setup is the only entry point and must run
 * whole. It stores the colours and spacing first, because the builder methods read those fields.
 * It then creates the content root, because every label, symbol and slot is parented under
 * recipeRoot or its parent. Finally it forces layout so the strip's size fitter has a width before
 * the row itself is laid out.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISynthBlueprintRow : MonoBehaviour {
    /// <summary>
    /// Base edge of a material slot; the result slot uses SlotSize * ResultScale, so 18 * 1.2 =
    /// 21.6.
    /// </summary>
    const float SlotSize = 18f;
    const float ResultScale = 1.2f;
    const float SlotPadding = 3f;
    const float SymbolWidth = 10f;
    const float NameRowHeight = 10f;
    const float NameRecipeGap = 2f;
    const float OuterPaddingTop = 6f;
    const float OuterPaddingBottom = 3f;
    const float OuterPaddingHorizontal = 6f;
    const float RowHorizontalInset = 6f;
    const float FrameFillInset = 1f;

    TextMeshProUGUI labelTemplate;
    Color rowBorderColor;
    Color rowBgColor;
    Color slotBorderColor;
    Color slotFillColor;
    RectTransform recipeRoot;
    /// <summary>
    /// Height of the recipe strip, set in Setup to the result slot size so the largest icon fits
    /// exactly.
    /// </summary>
    float recipeRowHeight;
    float recipeSpacing;

    public void Setup(
        PropData result,
        PropsDatabase db,
        TextMeshProUGUI labelTemplate,
        Color rowBorderColor,
        Color rowBgColor,
        Color slotBorderColor,
        Color slotFillColor,
        float recipeSpacing)
    {
        // These fields must be set before EnsureContentRoot and the Add methods run, since those
        // read recipeRowHeight, recipeSpacing and the colours.
        this.labelTemplate = labelTemplate;
        this.rowBorderColor = rowBorderColor;
        this.rowBgColor = rowBgColor;
        this.slotBorderColor = slotBorderColor;
        this.slotFillColor = slotFillColor;
        this.recipeSpacing = recipeSpacing;
        recipeRowHeight = SlotSize * ResultScale;

        // Clears anything built by an earlier Setup call, so one row object can be reused for
        // another recipe.
        for (int i = transform.childCount - 1; i >= 0; i--)
            Destroy(transform.GetChild(i).gameObject);

        EnsureRowBackground();
        EnsureContentRoot();
        BuildRecipe(result, db);
        AddResultName(result);
        // The recipe strip is rebuilt first so its ContentSizeFitter has a preferred width before
        // the row's own layout is recalculated.
        LayoutRebuilder.ForceRebuildLayoutImmediate(recipeRoot);
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
    }

    /// <summary>
    /// Draws the row box as two stacked solid images. The outer "Frame" is inset 6 units left and
    /// right and painted rowBorderColor. The "Fill" inside it is inset 1 unit on every side and
    /// painted rowBgColor, so only a 1-unit border of the frame colour shows.
    /// </summary>
    void EnsureRowBackground()
    {
        var frame = new GameObject("Frame",
            typeof(RectTransform),
            typeof(CanvasRenderer),
            typeof(Image));
        frame.transform.SetParent(transform, false);
        var frameRect = frame.GetComponent<RectTransform>();
        StretchFull(frameRect);
        frameRect.offsetMin = new Vector2(RowHorizontalInset, 0);
        frameRect.offsetMax = new Vector2(-RowHorizontalInset, 0);
        ApplySolidColor(frame.GetComponent<Image>(), rowBorderColor);

        var fill = new GameObject("Fill",
            typeof(RectTransform),
            typeof(CanvasRenderer),
            typeof(Image));
        fill.transform.SetParent(frame.transform, false);
        var fillRect = fill.GetComponent<RectTransform>();
        StretchFull(fillRect);
        fillRect.offsetMin = new Vector2(FrameFillInset, FrameFillInset);
        fillRect.offsetMax = new Vector2(-FrameFillInset, -FrameFillInset);
        ApplySolidColor(fill.GetComponent<Image>(), rowBgColor);
    }

    /// <summary>
    /// Creates the padded, clipped area that holds the name and the recipe strip.
    /// </summary>
    void EnsureContentRoot()
    {
        var inner = new GameObject("Inner", typeof(RectTransform));
        inner.transform.SetParent(transform, false);
        var innerRect = inner.GetComponent<RectTransform>();
        StretchFull(innerRect);
        // Horizontal padding is doubled: 6 * 2 = 12 units in from each side, compared with the
        // frame's 6-unit inset. Bottom padding is 3 and top padding is 6.
        innerRect.offsetMin = new Vector2(OuterPaddingHorizontal * 2f, OuterPaddingBottom);
        innerRect.offsetMax = new Vector2(-OuterPaddingHorizontal * 2f, -OuterPaddingTop);
        // RectMask2D clips the name and the icons to the padded area, so an over-long recipe is
        // cut off instead of spilling out of the row.
        inner.AddComponent<RectMask2D>();

        var go = new GameObject("Recipe", typeof(RectTransform));
        go.transform.SetParent(inner.transform, false);
        recipeRoot = go.GetComponent<RectTransform>();
        // The strip is anchored and pivoted top-left, then pushed down 10 + 2 = 12 units, leaving
        // room for the 10-unit name label and a 2-unit gap above it.
        recipeRoot.anchorMin = new Vector2(0f, 1f);
        recipeRoot.anchorMax = new Vector2(0f, 1f);
        recipeRoot.pivot = new Vector2(0f, 1f);
        recipeRoot.anchoredPosition = new Vector2(0f, -(NameRowHeight + NameRecipeGap));
        recipeRoot.sizeDelta = new Vector2(0f, recipeRowHeight);
        var row = go.AddComponent<HorizontalLayoutGroup>();
        row.padding = new RectOffset(0, 0, 0, 0);
        row.spacing = recipeSpacing;
        row.childAlignment = TextAnchor.MiddleLeft;
        // Children keep the sizes they set themselves; the group only positions them left to
        // right, vertically centred, recipeSpacing apart.
        row.childControlWidth = false;
        row.childControlHeight = false;
        row.childForceExpandWidth = false;
        row.childForceExpandHeight = false;
        var fitter = go.AddComponent<ContentSizeFitter>();
        // Only the width follows the children. The height stays at recipeRowHeight, set through
        // sizeDelta above.
        fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        fitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
    }

    /// <summary>
    /// Walks the result's crafting materials in order and emits icon, "+", icon, … then "-&gt;" and
    /// the result icon. For example, two materials give [mat0] + [mat1] -&gt; [result]. If a
    /// material id has no database entry, its icon is skipped but its "+" separator is still added.
    /// With no materials the strip is just "-&gt;" and the result.
    /// </summary>
    void BuildRecipe(PropData result, PropsDatabase db)
    {
        List<PropCraftingData> mats = result.PropCraftingDatas;
        for (int i = 0; i < mats.Count; i++)
        {
            if (i > 0)
                AddSymbol("+");
            var mat = mats[i];
            var matData = db.GetData(mat.MaterailId);
            if (matData != null)
                AddIcon(AppData.GetItemSprite(matData), mat.Num);
        }
        AddSymbol("->");
        // Count 0 keeps the result slot free of a quantity badge.
        AddIcon(AppData.GetItemSprite(result), 0, true);
    }

    /// <summary>
    /// Adds the result's display name across the top of the inner area. It is parented to the
    /// strip's parent, not to the strip, so the horizontal layout does not treat it as a recipe
    /// element. It does nothing without a label template or a localized name.
    /// </summary>
    void AddResultName(PropData result)
    {
        if (!labelTemplate || result?.LocalizedName == null)
            return;

        var parent = recipeRoot.parent;
        var nameText = Instantiate(labelTemplate, parent);
        nameText.gameObject.SetActive(true);
        nameText.fontSize = 5f;
        nameText.alignment = TextAlignmentOptions.TopLeft;
        nameText.enableWordWrapping = false;
        nameText.overflowMode = TextOverflowModes.Ellipsis;
        nameText.color = new Color(0.86f, 0.92f, 0.93f, 1f);

        var rect = nameText.rectTransform;
        rect.anchorMin = new Vector2(0f, 1f);
        // Anchors span the full width at the top edge, so the label is as wide as the inner area
        // and 10 units tall; a longer name ends in an ellipsis.
        rect.anchorMax = new Vector2(1f, 1f);
        rect.pivot = new Vector2(0f, 1f);
        rect.anchoredPosition = Vector2.zero;
        rect.sizeDelta = new Vector2(0f, NameRowHeight);

        // The text comes from a LocalizedTextMeshProGui given the localized name and refreshed
        // once here, rather than from a plain text assignment.
        var loc = nameText.gameObject.AddComponent<LocalizedTextMeshProGui>();
        loc.isLoaderData = false;
        loc.content = result.LocalizedName;
        loc.UpdateText();
    }

    /// <summary>
    /// Adds a "+" or "-&gt;" glyph to the strip. It sets a LayoutElement of 10 wide and the strip
    /// height.
    /// </summary>
    void AddSymbol(string text)
    {
        if (!labelTemplate || !recipeRoot)
            return;

        var part = CreateLabel(text, 6f);
        var le = part.gameObject.AddComponent<LayoutElement>();
        le.minWidth = SymbolWidth;
        le.preferredWidth = SymbolWidth;
        le.minHeight = recipeRowHeight;
        le.preferredHeight = recipeRowHeight;
    }

    /// <summary>
    /// Clones the label template into the strip and styles it as a small centred glyph. The rect is
    /// zero-sized, and overflow mode Overflow lets the text draw beyond it.
    /// </summary>
    TextMeshProUGUI CreateLabel(string text, float fontSize)
    {
        var part = Instantiate(labelTemplate, recipeRoot);
        part.gameObject.SetActive(true);
        part.text = text;
        part.alignment = TextAlignmentOptions.Center;
        part.fontSize = fontSize;
        part.enableWordWrapping = false;
        part.overflowMode = TextOverflowModes.Overflow;
        part.color = new Color(0.56f, 0.7f, 0.73f, 1f);
        part.rectTransform.sizeDelta = Vector2.zero;
        return part;
    }

    /// <summary>
    /// Half-transparent black used behind the quantity text.
    /// </summary>
    static readonly Color CountBadgeBgColor = new Color(0f, 0f, 0f, 0.6f);

    /// <summary>
    /// Adds one square slot to the strip: a bordered frame, the sprite inset 3 units on every side,
    /// and a quantity badge when count exceeds 1. A material slot is 18 units, leaving a 12-unit
    /// icon area. The result slot is 21.6 units, leaving 15.6.
    /// </summary>
    void AddIcon(Sprite sprite, int count, bool isResult = false)
    {
        if (!recipeRoot)
            return;

        float size = isResult ? SlotSize * ResultScale : SlotSize;
        float contentW = size;
        var slot = new GameObject(isResult ? "ResultSlot" : "Slot",
            typeof(RectTransform));
        slot.transform.SetParent(recipeRoot, false);
        var slotRect = slot.GetComponent<RectTransform>();
        slotRect.sizeDelta = new Vector2(size, size);

        AddColorFrame(slot.transform, slotBorderColor, slotFillColor);

        var icon = new GameObject("Icon",
            typeof(RectTransform),
            typeof(CanvasRenderer),
            typeof(Image));
        icon.transform.SetParent(slot.transform, false);
        var img = icon.GetComponent<Image>();
        img.sprite = sprite;
        // preserveAspect keeps non-square sprites undistorted inside the square inset.
        img.preserveAspect = true;
        img.raycastTarget = false;
        var iconRect = icon.GetComponent<RectTransform>();
        iconRect.anchorMin = Vector2.zero;
        iconRect.anchorMax = Vector2.one;
        iconRect.offsetMin = new Vector2(SlotPadding, SlotPadding);
        iconRect.offsetMax = new Vector2(-SlotPadding, -SlotPadding);

        // A count of 1 shows no badge; only quantities of 2 or more are labelled.
        if (count > 1)
            AddSlotCount(slot.transform, count);

        var le = slot.AddComponent<LayoutElement>();
        le.minWidth = contentW;
        le.preferredWidth = contentW;
        le.minHeight = size;
        le.preferredHeight = size;
    }

    /// <summary>
    /// Same border-plus-fill construction as the row background, but with no horizontal inset: the
    /// frame fills its parent and the fill sits 1 unit inside it.
    /// </summary>
    static void AddColorFrame(Transform parent, Color borderColor, Color fillColor)
    {
        var frame = new GameObject("Frame",
            typeof(RectTransform),
            typeof(CanvasRenderer),
            typeof(Image));
        frame.transform.SetParent(parent, false);
        ApplySolidColor(frame.GetComponent<Image>(), borderColor);
        StretchFull(frame.GetComponent<RectTransform>());

        var fill = new GameObject("Fill",
            typeof(RectTransform),
            typeof(CanvasRenderer),
            typeof(Image));
        fill.transform.SetParent(frame.transform, false);
        var fillRect = fill.GetComponent<RectTransform>();
        StretchFull(fillRect);
        fillRect.offsetMin = new Vector2(FrameFillInset, FrameFillInset);
        fillRect.offsetMax = new Vector2(-FrameFillInset, -FrameFillInset);
        ApplySolidColor(fill.GetComponent<Image>(), fillColor);
    }

    /// <summary>
    /// Adds an 8×5 dark badge pinned to the slot's bottom-right corner, with "x{count}" stretched
    /// over it, for example "x3". It does nothing without a label template.
    /// </summary>
    void AddSlotCount(Transform slot, int count)
    {
        if (!labelTemplate)
            return;

        var badgeGo = new GameObject("CountBadge", typeof(RectTransform));
        badgeGo.transform.SetParent(slot, false);
        var badgeRect = badgeGo.GetComponent<RectTransform>();
        badgeRect.anchorMin = badgeRect.anchorMax = new Vector2(1f, 0f);
        badgeRect.pivot = new Vector2(1f, 0f);
        badgeRect.anchoredPosition = Vector2.zero;
        badgeRect.sizeDelta = new Vector2(8f, 5f);
        ApplySolidColor(badgeGo.AddComponent<Image>(), CountBadgeBgColor);

        var text = Instantiate(labelTemplate, badgeGo.transform);
        text.gameObject.SetActive(true);
        text.text = $"x{count}";
        text.fontSize = 3f;
        text.alignment = TextAlignmentOptions.Center;
        text.color = new Color(0.95f, 0.97f, 0.98f, 1f);
        text.enableWordWrapping = false;
        text.overflowMode = TextOverflowModes.Overflow;
        StretchFull(text.rectTransform);
    }

    /// <summary>
    /// Turns an Image into a flat rectangle of one colour by clearing its sprite. Raycasts are
    /// disabled, so decorative graphics never take pointer clicks.
    /// </summary>
    static void ApplySolidColor(Image image, Color color)
    {
        image.sprite = null;
        image.type = Image.Type.Simple;
        image.color = color;
        image.raycastTarget = false;
        image.preserveAspect = false;
    }

    static void StretchFull(RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }
}
