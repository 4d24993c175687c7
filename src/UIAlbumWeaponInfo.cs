/*
 * Fills an album panel for one weapon shape id. UpdateData either shows a masked view, with the
 * attributes as "?" and the description cut after its colon, or the full text plus a material
 * recipe built at runtime under bluePrint. BuildBluePrint clears the old children and then lays
 * the materials out three per row through CreateRow, AddSymbolToRow and AddIconToRow.
 * AddColorFrame and AddSlotCount build each slot's frame and quantity badge. After text or
 * children change, layouts are rebuilt at once and the scroll views are reset to the top, so sizes
 * are correct in the same frame.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIAlbumWeaponInfo : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI txtAttr;
    [SerializeField]
    private TextMeshProUGUI txtDesc;
    [SerializeField]
    private Image imgSkillIcon;
    [SerializeField]
    private TextMeshProUGUI txtSkillDesc;
    [SerializeField]
    private Transform bluePrint;
    /// <summary>
    /// Active only for the masked view or for a weapon without blueprints; it is hidden whenever
    /// the blueprint area is shown.
    /// </summary>
    [SerializeField]
    private ScrollRect sv;
    /// <summary>
    /// SymbolWidth sets the width of each "+" cell; slots are 18 square and their icons are inset 3
    /// on each side.
    /// </summary>
    private const float SlotSize = 18f;
    private const float SlotPadding = 3f;
    private const float SymbolWidth = 10f;
    /// <summary>
    /// Colors for the generated recipe: a border around a darker, slightly transparent fill, a
    /// translucent black badge back, and SymbolColor for the "+" signs.
    /// </summary>
    private static readonly Color SlotBorderColor = new Color(0.4f, 0.5f, 0.55f);
    private static readonly Color SlotFillColor = new Color(0.2f, 0.25f, 0.28f, 0.8f);
    /// <summary>
    /// Matches the 1-unit inset of each slot's Fill, which leaves a 1-unit ring of SlotBorderColor
    /// visible.
    /// </summary>
    private const float FrameFillInset = 1f;
    private static readonly Color CountBadgeBgColor = new Color(0f, 0f, 0f, 0.6f);
    private static readonly Color SymbolColor = new Color(0.56f, 0.7f, 0.73f);

    private void Start()
    {
    }

    private void Update()
    {
    }

    /// <summary>
    /// A weapon gets the masked view when it has an item id but its note is not in the save data's
    /// obtained list. Every other weapon, including one with no item id, gets the full details.
    /// </summary>
    public void UpdateData(int id)
    {
        // Scrolls the ScrollRect three levels above txtDesc back to the top before any text
        // changes; a value of 1 means the top.
        txtDesc.transform.parent.parent.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
        WeaponShapeData data = Singleton<DataSource>.Instance.weaponShapesDatabase.GetData(id);
        bool hasItemId = AppData.GetItemIdByWeaponId(id) > 0;
        bool noteObtained = AppData.saveData.obtainedWeaponNoteIds.Contains(id);
        if (hasItemId && !noteObtained)
        {
            txtAttr.text = "?";
            txtDesc.text = GetMaskedDesc(data.DetailDesc);
            // Old blueprint children are removed and the area is hidden, so only the masked text
            // view shows.
            ClearBluePrint();
            bluePrint.gameObject.SetActive(false);
            sv.gameObject.SetActive(true);
            // ForceMeshUpdate makes TextMeshPro measure the new text now, so the immediate rebuild
            // sizes sv.content for it before the scroll resets.
            txtDesc.ForceMeshUpdate();
            LayoutRebuilder.ForceRebuildLayoutImmediate(sv.content);
            sv.verticalNormalizedPosition = 1f;
        }
        else
        {
            txtAttr.text = AppData.GetWeaponDesc(data.Id, true);
            txtDesc.text = data.DetailDesc;
            txtDesc.ForceMeshUpdate();
            // Rebuilds txtDesc's parent first and then the enclosing ScrollRect's content,
            // innermost first, so the outer layout sees the new text height.
            LayoutRebuilder.ForceRebuildLayoutImmediate(txtDesc.transform.parent as RectTransform);
            ScrollRect componentInParent = txtDesc.GetComponentInParent<ScrollRect>();
            if (componentInParent != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(componentInParent.content);
                componentInParent.verticalNormalizedPosition = 1f;
            }
            // Exactly one of the blueprint area and sv ends up active. With blueprints the recipe
            // shows and sv hides; without them the blueprint children are cleared and sv shows the
            // text.
            bool hasBluePrints = data.BluePrints != null && data.BluePrints.Count > 0;
            if (hasBluePrints)
            {
                bluePrint.gameObject.SetActive(true);
                BuildBluePrint(data);
                LayoutRebuilder.ForceRebuildLayoutImmediate(bluePrint as RectTransform);
                Canvas.ForceUpdateCanvases();
            }
            else
            {
                ClearBluePrint();
                bluePrint.gameObject.SetActive(false);
            }
            sv.gameObject.SetActive(!hasBluePrints);
            if (!hasBluePrints)
            {
                txtDesc.ForceMeshUpdate();
                LayoutRebuilder.ForceRebuildLayoutImmediate(sv.content);
                sv.verticalNormalizedPosition = 1f;
            }
        }
    }

    /// <summary>
    /// Keeps the text up to the first full-width colon, or failing that the first ASCII colon, and
    /// appends "?". For example, "Power: 12" becomes "Power:?". Null, empty or colon-free text
    /// becomes just "?". A full-width colon wins even when an ASCII colon comes before it.
    /// </summary>
    private string GetMaskedDesc(string original)
    {
        if (string.IsNullOrEmpty(original))
        {
            return "?";
        }
        int colon = original.IndexOf('：');
        if (colon < 0)
        {
            colon = original.IndexOf(':');
        }
        if (colon >= 0)
        {
            return original.Substring(0, colon + 1) + "?";
        }
        return "?";
    }

    /// <summary>
    /// Destroys each child of bluePrint, walking from the last index down. It does nothing when
    /// bluePrint is unassigned or destroyed.
    /// </summary>
    private void ClearBluePrint()
    {
        if (!bluePrint)
        {
            return;
        }
        for (int i = bluePrint.childCount - 1; i >= 0; i--)
        {
            Destroy(bluePrint.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Returns false without building anything when bluePrint is missing. When the list is null or
    /// empty, it clears the old children first and then returns false; otherwise it returns true
    /// after building the rows.
    /// </summary>
    private bool BuildBluePrint(WeaponShapeData shape)
    {
        if (!bluePrint)
        {
            return false;
        }
        for (int i = bluePrint.childCount - 1; i >= 0; i--)
        {
            Destroy(bluePrint.GetChild(i).gameObject);
        }
        List<WeaponBluePrint> blueprints = shape.BluePrints;
        if (blueprints == null || blueprints.Count == 0)
        {
            return false;
        }
        // The layout components are added only on first use and are reused afterwards. They stack
        // rows at the top-left 1 unit apart, give each row the height its LayoutElement asks for,
        // and shrink the block to its preferred size.
        if (!bluePrint.GetComponent<VerticalLayoutGroup>())
        {
            VerticalLayoutGroup verticalLayoutGroup = bluePrint.gameObject.AddComponent<VerticalLayoutGroup>();
            verticalLayoutGroup.spacing = 1f;
            verticalLayoutGroup.childAlignment = TextAnchor.UpperLeft;
            verticalLayoutGroup.childControlWidth = false;
            verticalLayoutGroup.childControlHeight = true;
            verticalLayoutGroup.childForceExpandWidth = false;
            verticalLayoutGroup.childForceExpandHeight = false;
        }
        if (!bluePrint.GetComponent<ContentSizeFitter>())
        {
            ContentSizeFitter contentSizeFitter = bluePrint.gameObject.AddComponent<ContentSizeFitter>();
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
        MaterialsDatabase materialsDatabase = Singleton<DataSource>.Instance.materialsDatabase;
        RectTransform rectTransform = null;
        // Entries 0, 3, 6 and so on each start a new row, and every entry after the first is
        // preceded by "+", even at the start of a row. Five entries give "A + B + C" and then "+ D
        // + E". With spacing 4, the first row is 3×18 + 2×10 + 4×4 = 90 wide.
        for (int i = 0; i < blueprints.Count; i++)
        {
            if (i % 3 == 0)
            {
                rectTransform = CreateRow(bluePrint);
                rectTransform.GetComponent<HorizontalLayoutGroup>();
            }
            if (i > 0)
            {
                AddSymbolToRow(rectTransform, "+");
            }
            WeaponBluePrint weaponBluePrint = blueprints[i];
            // Takes the first material whose type and grade both match. With no match the icon is
            // null, and the slot shows only its frame and any count badge.
            MaterialData materialData = FindMaterialByTypeAndGrade(materialsDatabase, weaponBluePrint.type, weaponBluePrint.grade);
            Sprite icon = materialData?.Icon;
            AddIconToRow(rectTransform, icon, weaponBluePrint.count);
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(bluePrint as RectTransform);
        return true;
    }

    /// <summary>
    /// Creates a row pinned to the parent's top-left corner. It lays its children left to right, 4
    /// apart and vertically centred, fits its width to them, and keeps its height at 25 through the
    /// LayoutElement.
    /// </summary>
    private RectTransform CreateRow(Transform parent)
    {
        GameObject gameObject = new GameObject("Row", new Type[]
        {
            typeof(RectTransform)
        });
        gameObject.transform.SetParent(parent, false);
        RectTransform component = gameObject.GetComponent<RectTransform>();
        component.anchorMin = new Vector2(0f, 1f);
        component.anchorMax = new Vector2(0f, 1f);
        component.pivot = new Vector2(0f, 1f);
        component.sizeDelta = new Vector2(0f, 25f);
        HorizontalLayoutGroup horizontalLayoutGroup = gameObject.AddComponent<HorizontalLayoutGroup>();
        horizontalLayoutGroup.spacing = 4f;
        horizontalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
        horizontalLayoutGroup.childControlWidth = false;
        horizontalLayoutGroup.childControlHeight = false;
        horizontalLayoutGroup.childForceExpandWidth = false;
        horizontalLayoutGroup.childForceExpandHeight = false;
        ContentSizeFitter contentSizeFitter = gameObject.AddComponent<ContentSizeFitter>();
        contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
        LayoutElement layoutElement = gameObject.AddComponent<LayoutElement>();
        layoutElement.minHeight = 25f;
        layoutElement.preferredHeight = 25f;
        return component;
    }

    private MaterialData FindMaterialByTypeAndGrade(MaterialsDatabase db, MaterialType type, int grade)
    {
        foreach (MaterialData materialData in db.GetDatas())
        {
            if (materialData.Type == type && materialData.Grade == grade)
            {
                return materialData;
            }
        }
        return null;
    }

    /// <summary>
    /// Adds a cell 10 wide and 18 high holding small centred text that overflows rather than wraps.
    /// The cell's Image is fully transparent and does not catch input.
    /// </summary>
    private void AddSymbolToRow(Transform parent, string text)
    {
        GameObject gameObject = new GameObject("Symbol", new Type[]
        {
            typeof(RectTransform)
        });
        gameObject.transform.SetParent(parent, false);
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(SymbolWidth, 18f);
        LayoutElement layoutElement = gameObject.AddComponent<LayoutElement>();
        layoutElement.minWidth = SymbolWidth;
        layoutElement.preferredWidth = SymbolWidth;
        layoutElement.minHeight = 18f;
        layoutElement.preferredHeight = 18f;
        Image image = gameObject.AddComponent<Image>();
        image.color = Color.clear;
        image.raycastTarget = false;
        GameObject gameObject2 = new GameObject("Text", new Type[]
        {
            typeof(RectTransform)
        });
        gameObject2.transform.SetParent(gameObject.transform, false);
        StretchFull(gameObject2.GetComponent<RectTransform>());
        TextMeshProUGUI textMeshProUGUI = gameObject2.AddComponent<TextMeshProUGUI>();
        textMeshProUGUI.text = text;
        textMeshProUGUI.fontSize = 6f;
        textMeshProUGUI.alignment = TextAlignmentOptions.Center;
        textMeshProUGUI.enableWordWrapping = false;
        textMeshProUGUI.overflowMode = TextOverflowModes.Overflow;
        textMeshProUGUI.color = SymbolColor;
        textMeshProUGUI.raycastTarget = false;
    }

    /// <summary>
    /// Builds one 18 by 18 slot: the frame first, then the icon, then the badge, so each later
    /// sibling draws on top of the earlier ones.
    /// </summary>
    private void AddIconToRow(Transform parent, Sprite sprite, int count)
    {
        GameObject gameObject = new GameObject("Slot", new Type[]
        {
            typeof(RectTransform)
        });
        gameObject.transform.SetParent(parent, false);
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(18f, 18f);
        AddColorFrame(gameObject.transform);
        if (sprite)
        {
            GameObject gameObject2 = new GameObject("Icon", new Type[]
            {
                typeof(RectTransform),
                typeof(CanvasRenderer),
                typeof(Image)
            });
            gameObject2.transform.SetParent(gameObject.transform, false);
            Image component = gameObject2.GetComponent<Image>();
            component.sprite = sprite;
            component.preserveAspect = true;
            component.raycastTarget = false;
            RectTransform component2 = gameObject2.GetComponent<RectTransform>();
            component2.anchorMin = Vector2.zero;
            component2.anchorMax = Vector2.one;
            // Insets the icon by 3 on every side, leaving 12 by 12 inside the slot, with its
            // aspect ratio kept.
            component2.offsetMin = new Vector2(3f, 3f);
            component2.offsetMax = new Vector2(-3f, -3f);
        }
        // A count of 1 or less shows no badge; a count of 4 shows "x4".
        if (count > 1)
        {
            AddSlotCount(gameObject.transform, count);
        }
        LayoutElement layoutElement = gameObject.AddComponent<LayoutElement>();
        layoutElement.minWidth = 18f;
        layoutElement.preferredWidth = 18f;
        layoutElement.minHeight = 18f;
        layoutElement.preferredHeight = 18f;
    }

    /// <summary>
    /// Frame fills the parent in SlotBorderColor, and its child Fill is inset 1 on every side in
    /// SlotFillColor, so only a thin ring of the border color shows.
    /// </summary>
    private void AddColorFrame(Transform parent)
    {
        GameObject gameObject = new GameObject("Frame", new Type[]
        {
            typeof(RectTransform),
            typeof(CanvasRenderer),
            typeof(Image)
        });
        gameObject.transform.SetParent(parent, false);
        ApplySolidColor(gameObject.GetComponent<Image>(), SlotBorderColor);
        StretchFull(gameObject.GetComponent<RectTransform>());
        GameObject gameObject2 = new GameObject("Fill", new Type[]
        {
            typeof(RectTransform),
            typeof(CanvasRenderer),
            typeof(Image)
        });
        gameObject2.transform.SetParent(gameObject.transform, false);
        RectTransform component = gameObject2.GetComponent<RectTransform>();
        StretchFull(component);
        component.offsetMin = new Vector2(1f, 1f);
        component.offsetMax = new Vector2(-1f, -1f);
        ApplySolidColor(gameObject2.GetComponent<Image>(), SlotFillColor);
    }

    /// <summary>
    /// Adds an 8 by 5 badge pinned to the slot's bottom-right corner, with "x" and the count in
    /// tiny centred text over a translucent black back.
    /// </summary>
    private void AddSlotCount(Transform slot, int count)
    {
        GameObject gameObject = new GameObject("CountBadge", new Type[]
        {
            typeof(RectTransform)
        });
        gameObject.transform.SetParent(slot, false);
        RectTransform component = gameObject.GetComponent<RectTransform>();
        Vector2 vector = new Vector2(1f, 0f);
        component.anchorMax = vector;
        component.anchorMin = vector;
        component.pivot = new Vector2(1f, 0f);
        component.anchoredPosition = Vector2.zero;
        component.sizeDelta = new Vector2(8f, 5f);
        ApplySolidColor(gameObject.AddComponent<Image>(), CountBadgeBgColor);
        GameObject gameObject2 = new GameObject("Text", new Type[]
        {
            typeof(RectTransform)
        });
        gameObject2.transform.SetParent(gameObject.transform, false);
        TextMeshProUGUI textMeshProUGUI = gameObject2.AddComponent<TextMeshProUGUI>();
        textMeshProUGUI.text = $"x{count}";
        textMeshProUGUI.fontSize = 3f;
        textMeshProUGUI.alignment = TextAlignmentOptions.Center;
        textMeshProUGUI.color = new Color(0.95f, 0.97f, 0.98f);
        textMeshProUGUI.enableWordWrapping = false;
        textMeshProUGUI.overflowMode = TextOverflowModes.Overflow;
        textMeshProUGUI.raycastTarget = false;
        StretchFull(gameObject2.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Clears the sprite so the Image draws a flat colored rectangle, and turns off raycasts so the
    /// generated pieces never catch input.
    /// </summary>
    private static void ApplySolidColor(Image image, Color color)
    {
        image.sprite = null;
        image.type = Image.Type.Simple;
        image.color = color;
        image.raycastTarget = false;
        image.preserveAspect = false;
    }

    /// <summary>
    /// Makes rect fill its parent exactly, with zero offsets on all sides.
    /// </summary>
    private static void StretchFull(RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }
}
