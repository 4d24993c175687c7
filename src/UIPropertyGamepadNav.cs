/*
 * Drives the property panel with a gamepad: up and down move a highlight between the active
 * property rows, and left and right lower or raise the selected row's level, repeating while held.
 * Each frame it does nothing unless input is in gamepad mode, key input isn't disabled, the panel
 * is active and no other UI is current. The highlight is a tinted Image child created on a row the
 * first time that row is selected; after that it is shown or hidden, and the row can optionally be
 * scaled. Navigation responds to presses and to the stick crossing the deadzone, while editing
 * responds to the held state with a delay then repeat.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// 属性面板手柄导航：
/// 上下 = 在属性行之间切换高亮；左右 = 对当前行 减1 / 加1。
/// 选中行用一个加在该行 RectTransform 上的半透明背景高亮表示，运行时动态创建。
/// </summary>
[RequireComponent(typeof(UseDirectionalNav))]
public sealed class UIPropertyGamepadNav : MonoBehaviour
{
    [SerializeField] private UIProperty uiProperty;
    /// <summary>
    /// At zero or below, selected rows keep their scale; only the background shows.
    /// </summary>
    [SerializeField] private float highlightScale;
    [SerializeField] private Color highlightColor = new Color(1f, 0.85f, 0.2f, 0.22f);
    /// <summary>
    /// Minimum stick magnitude, shared by navigation and editing.
    /// </summary>
    [SerializeField] private float stickDeadzone = 0.55f;

    private readonly List<UIPropertyItem> rows = new List<UIPropertyItem>();
    /// <summary>
    /// -1 means no row is highlighted; Update selects row 0 on the next active gamepad frame.
    /// </summary>
    private int selectedIndex = -1;
    /// <summary>
    /// Both cooldowns are Time.unscaledTime deadlines, so they keep working while timeScale is 0.
    /// </summary>
    private float navCooldown;
    private float editCooldown;

    /// <summary>
    /// Edit direction seen last frame: -1, 0 or 1. A change triggers an immediate edit.
    /// </summary>
    private int editHoldDir;

    /// <summary>
    /// Last stick direction reported. It resets when the stick returns inside the deadzone, so a
    /// held stick moves only once.
    /// </summary>
    private Vector2Int _lastStickDir;

    /// <summary>
    /// Holding an edit direction applies one step at once, a second after 0.35 s, then one every
    /// 0.08 s (about 12 per second).
    /// </summary>
    private const float EditHoldDelay = 0.35f;
    private const float EditHoldInterval = 0.08f;
    private const string HighlightBgName = "__PropertyNavHL__";

    private void OnEnable()
    {
        navCooldown = 0f;
        editCooldown = 0f;
        editHoldDir = 0;
        selectedIndex = -1;
        _lastStickDir = Vector2Int.zero;
        RefreshRows();
        // Outside gamepad mode nothing is highlighted on enable; Update selects a row once gamepad
        // mode is active.
        if (InputModeState.IsGamepad && rows.Count > 0)
        {
            SetSelected(0);
        }
    }

    private void OnDisable()
    {
        ClearAllHighlights();
        rows.Clear();
        selectedIndex = -1;
    }

    private void Update()
    {
        if (!InputModeState.IsGamepad)
        {
            if (selectedIndex >= 0)
            {
                // Clearing only when a row was selected avoids rescanning highlights every frame
                // in non-gamepad mode.
                ClearAllHighlights();
            }
            selectedIndex = -1;
            return;
        }

        if (UISingleton<UIManager>.Instance != null && UISingleton<UIManager>.Instance.disableKeydown)
        {
            return;
        }

        // When there is no UIProperty singleton, this object's own GameObject is treated as the
        // panel.
        GameObject panelRoot = UISingleton<UIProperty>.Instance != null
            ? UISingleton<UIProperty>.Instance.gameObject
            : gameObject;
        if (!panelRoot.activeInHierarchy)
        {
            return;
        }

        GameObject current = UISingleton<UIManager>.Instance != null
            ? UISingleton<UIManager>.Instance.GetCurrentUI()
            : null;
        // A null current UI counts as this panel, so input is blocked only when another UI is on
        // top.
        if (current != null && current != panelRoot)
        {
            return;
        }

        // Rows are collected again whenever the list is empty, for example when the items became
        // active after OnEnable.
        if (rows.Count == 0)
        {
            RefreshRows();
        }
        if (rows.Count == 0)
        {
            return;
        }

        if (selectedIndex < 0)
        {
            SetSelected(0);
        }

        Vector2Int navDir = ReadNavDirPressedThisFrame();
        HandleVerticalNav(navDir);
        HandleEdit();
    }

    /// <summary>本帧检测方向键/摇杆。</summary>
    private Vector2Int ReadNavDirPressedThisFrame()
    {
        // D-pad and button presses from GameInput come first; the stick is used only when none is
        // pressed this frame.
        Vector2Int nav = GameInput.NavigateDirPressedThisFrame();
        if (nav != Vector2Int.zero)
        {
            return nav;
        }

        Gamepad gp = GameInput.GetEffectiveGamepad();
        if (gp == null)
        {
            return Vector2Int.zero;
        }

        Vector2 stick = GameInput.GetLeftStickValue(gp);
        if (stick.magnitude < stickDeadzone)
        {
            _lastStickDir = Vector2Int.zero;
            return Vector2Int.zero;
        }

        Vector2Int dir;
        // The dominant axis decides the direction. Example: stick (0.4, -0.6) has magnitude 0.72,
        // above the 0.55 default, and |y| is greater, so it reads as down.
        if (Mathf.Abs(stick.x) >= Mathf.Abs(stick.y))
        {
            dir = stick.x >= 0f ? Vector2Int.right : Vector2Int.left;
        }
        else
        {
            dir = stick.y >= 0f ? Vector2Int.up : Vector2Int.down;
        }

        if (dir == _lastStickDir)
        {
            return Vector2Int.zero;
        }

        _lastStickDir = dir;
        return dir;
    }

    #region Rows

    private void RefreshRows()
    {
        rows.Clear();
        if (uiProperty == null)
        {
            uiProperty = GetComponent<UIProperty>();
        }

        // The panel's own ordered list is preferred; otherwise active child items are used in
        // hierarchy order. Inactive rows are skipped either way.
        List<UIPropertyItem> items = uiProperty != null ? uiProperty.GetPropertyItemsForNav() : null;

        if (items != null && items.Count > 0)
        {
            for (int i = 0; i < items.Count; i++)
            {
                UIPropertyItem item = items[i];
                if (item == null || !item.gameObject.activeInHierarchy)
                {
                    continue;
                }
                rows.Add(item);
            }
        }
        else
        {
            UIPropertyItem[] found = GetComponentsInChildren<UIPropertyItem>(false);
            for (int i = 0; i < found.Length; i++)
            {
                UIPropertyItem item = found[i];
                if (item == null || !item.gameObject.activeInHierarchy)
                {
                    continue;
                }
                rows.Add(item);
            }
        }

        if (rows.Count == 0)
        {
            selectedIndex = -1;
            return;
        }

        // Keeps a previous selection within range when the row count shrinks.
        if (selectedIndex >= rows.Count)
        {
            selectedIndex = rows.Count - 1;
        }
    }

    #endregion

    #region Navigation

    private void HandleVerticalNav(Vector2Int navDir)
    {
        if (Time.unscaledTime < navCooldown)
        {
            return;
        }
        if (rows.Count == 0)
        {
            return;
        }

        int dir = navDir.y;
        if (dir == 0)
        {
            return;
        }

        // Up (positive y) moves to the previous row and down to the next, wrapping at both ends.
        // With 4 rows, up from 0 gives 3 and down from 3 gives 0.
        int baseIndex = selectedIndex < 0 ? 0 : selectedIndex;
        int next;
        if (dir > 0)
        {
            next = baseIndex <= 0 ? rows.Count - 1 : baseIndex - 1;
        }
        else
        {
            next = rows.Count <= 1 ? 0 : (baseIndex + 1) % rows.Count;
        }

        // A 0.18 s unscaled cooldown limits how fast presses can move the highlight.
        navCooldown = Time.unscaledTime + 0.18f;
        SetSelected(next);
    }

    private void HandleEdit()
    {
        if (selectedIndex < 0 || selectedIndex >= rows.Count)
        {
            return;
        }

        // Reads the current held state rather than a press this frame, so holding keeps editing.
        int held = GetEditXHeld();
        if (held == 0)
        {
            editHoldDir = 0;
            return;
        }

        UIPropertyItem item = rows[selectedIndex];
        if (item == null)
        {
            return;
        }

        if (held != editHoldDir)
        {
            editHoldDir = held;
            ApplyEdit(item, held);
            editCooldown = Time.unscaledTime + EditHoldDelay;
            return;
        }

        if (Time.unscaledTime < editCooldown)
        {
            return;
        }

        ApplyEdit(item, held);
        editCooldown = Time.unscaledTime + EditHoldInterval;
    }

    /// <summary>
    /// The item's Can checks gate each step, so edits at the level limits do nothing.
    /// </summary>
    private static void ApplyEdit(UIPropertyItem item, int dirX)
    {
        if (dirX > 0)
        {
            if (item.CanAddLevel())
            {
                item.AddLevel();
            }
        }
        else
        {
            if (item.CanMinusLevel())
            {
                item.MinusLevel();
            }
        }
    }

    /// <summary>左肩/左十字=减1；右肩/右十字=加1；左摇杆左右=减1/加1。</summary>
    private int GetEditXHeld()
    {
        Gamepad gp = GameInput.GetEffectiveGamepad();
        if (gp != null)
        {
            // Pressing both sides cancels the buttons and falls through to the stick, which counts
            // only when its horizontal part dominates.
            bool minus = gp.dpad.left.isPressed || gp.leftShoulder.isPressed;
            bool plus = gp.dpad.right.isPressed || gp.rightShoulder.isPressed;
            if (minus && !plus)
            {
                return -1;
            }
            if (plus && !minus)
            {
                return 1;
            }

            Vector2 stick = GameInput.GetLeftStickValue(gp);
            if (stick.magnitude >= stickDeadzone && Mathf.Abs(stick.x) >= Mathf.Abs(stick.y))
            {
                return stick.x < 0f ? -1 : 1;
            }
        }
        return 0;
    }

    #endregion

    #region Highlight

    private void SetSelected(int index)
    {
        // Reselecting the current row does nothing. An out-of-range index is ignored and keeps the
        // old highlight.
        if (index == selectedIndex)
        {
            return;
        }
        if (index < 0 || index >= rows.Count)
        {
            return;
        }

        if (selectedIndex >= 0 && selectedIndex < rows.Count)
        {
            ClearHighlight(rows[selectedIndex]);
        }

        selectedIndex = index;
        ApplyHighlight(rows[selectedIndex]);
    }

    private void ApplyHighlight(UIPropertyItem item)
    {
        if (item == null)
        {
            return;
        }

        Transform root = item.transform;
        // Reuses the background child from an earlier selection instead of adding another one.
        Transform bgTr = root.Find(HighlightBgName);
        Image bgImg;
        if (bgTr != null)
        {
            bgImg = bgTr.GetComponent<Image>();
            if (bgImg != null)
            {
                bgImg.gameObject.SetActive(true);
            }
        }
        else
        {
            GameObject bgGo = new GameObject(
                HighlightBgName,
                typeof(RectTransform),
                typeof(CanvasRenderer),
                typeof(Image),
                typeof(LayoutElement));
            bgGo.transform.SetParent(root, false);
            // As the first sibling it is drawn before the row's other graphics, so it sits behind
            // them.
            bgGo.transform.SetAsFirstSibling();

            RectTransform bgRT = bgGo.GetComponent<RectTransform>();
            bgRT.anchorMin = Vector2.zero;
            bgRT.anchorMax = Vector2.one;
            // Stretches over the whole row and extends 4 units past each side and 2 units above
            // and below.
            bgRT.offsetMin = new Vector2(-4f, -2f);
            bgRT.offsetMax = new Vector2(4f, 2f);

            LayoutElement le = bgGo.GetComponent<LayoutElement>();
            // Keeps a layout group on the row from sizing or positioning the background.
            le.ignoreLayout = true;

            bgImg = bgGo.GetComponent<Image>();
        }

        if (bgImg != null)
        {
            bgImg.color = highlightColor;
        }

        if (highlightScale > 0f)
        {
            root.localScale = Vector3.one * highlightScale;
        }
    }

    private static void ClearHighlight(UIPropertyItem item)
    {
        if (item == null)
        {
            return;
        }

        Transform root = item.transform;
        // Resets the scale to one and only hides the background, which ApplyHighlight shows again
        // next time.
        root.localScale = Vector3.one;

        Transform bgTr = root.Find(HighlightBgName);
        if (bgTr != null)
        {
            bgTr.gameObject.SetActive(false);
        }
    }

    private void ClearAllHighlights()
    {
        for (int i = 0; i < rows.Count; i++)
        {
            ClearHighlight(rows[i]);
        }
    }

    #endregion
}
