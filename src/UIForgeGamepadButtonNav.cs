/*
 * Drives selection and activation of a list of ChoicesButton with a gamepad, keeping one selected
 * index in sync with each button's highlight. Update runs only while UIManager allows key input, a
 * gamepad exists and the list is non-empty. Each frame it applies the shoulder step first, then a
 * directional move, then the south-button click, so a click lands on whatever is selected by then.
 * SelectIndex is the only method that sets a new index; SetButtons only resets it to -1 before
 * choosing again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// 锻造界面手柄按钮导航：方向键/左摇杆按界面位置移动选中格子，左右肩键按列表顺序切换选中格子，
/// 选中状态通过 <see cref="ChoicesButton.SetSelected"/> 显示；A（南侧主按钮）向选中按钮发送点击事件。
///
/// 数据：调用 <see cref="SetButtons"/> 传入当前可交互的 <see cref="ChoicesButton"/> 列表。
/// </summary>
public sealed class UIForgeGamepadButtonNav : MonoBehaviour
{
    /// <summary>
    /// Replaced wholesale by SetButtons; an Inspector-filled list may still hold nulls, which the
    /// methods below skip.
    /// </summary>
    [SerializeField] private List<ChoicesButton> buttons = new List<ChoicesButton>();
    [SerializeField] private bool selectFirstOnEnable = true;
    /// <summary>
    /// Stick magnitude below this counts as released and re-arms the stick for another step.
    /// </summary>
    [SerializeField] private float stickDeadzone = 0.6f;

    /// <summary>
    /// -1 means nothing is selected; GetSelected returns null for it or any out-of-range value.
    /// </summary>
    private int selectedIndex = -1;
    /// <summary>
    /// Direction already reported while the stick stays outside the deadzone, so holding it
    /// produces one step, not one per frame.
    /// </summary>
    private Vector2Int lastStickDir = Vector2Int.zero;

    public void SetButtons(IEnumerable<ChoicesButton> list)
    {
        // Nulls and duplicates are dropped so each entry is a distinct live button; a null list
        // becomes an empty list. The selected index is kept: the old button loses its highlight and
        // the button now at that index is highlighted.
        int keepIndex = selectedIndex;
        // Read before the list is swapped so the old button can still be unhighlighted.
        ChoicesButton oldSelected = GetSelected();
        if (oldSelected != null)
        {
            oldSelected.SetSelected(false);
        }

        buttons = list?.Where(b => b != null).Distinct().ToList() ?? new List<ChoicesButton>();
        // Resetting to -1 stops SelectIndex's same-index early return, so the button now at
        // keepIndex really gets highlighted. Example: keepIndex 5 with 3 new buttons fails the
        // range check and, if enabled, falls through to index 0.
        selectedIndex = -1;
        if (keepIndex >= 0 && keepIndex < buttons.Count)
        {
            SelectIndex(keepIndex);
        }
        // When the object is inactive, OnEnable makes this first selection instead.
        if (isActiveAndEnabled && selectFirstOnEnable && selectedIndex < 0 && buttons.Count > 0)
        {
            SelectIndex(0);
        }
    }

    private void OnEnable()
    {
        // selectedIndex survives disable and enable, so an earlier choice is kept rather than
        // reset to the first button.
        if (selectFirstOnEnable && selectedIndex < 0 && buttons.Count > 0)
        {
            SelectIndex(0);
        }
    }

    private void Update()
    {
        if (UISingleton<UIManager>.Instance != null && UISingleton<UIManager>.Instance.disableKeydown)
        {
            return;
        }

        Gamepad gamepad = GameInput.GetEffectiveGamepad();
        if (gamepad == null)
        {
            return;
        }

        if (buttons == null || buttons.Count == 0)
        {
            return;
        }

        // 肩键：按列表顺序切换选中格子，并先取消正在拖放的背包物品
        bool lb = gamepad.leftShoulder.wasPressedThisFrame;
        bool rb = gamepad.rightShoulder.wasPressedThisFrame;

        if (lb)
        {
            CancelCurrentBagSelection();
            StepHorizontal(-1);
        }
        else if (rb)
        {
            CancelCurrentBagSelection();
            StepHorizontal(1);
        }

        // The stick is only polled when the D-pad gave nothing, so lastStickDir is not updated on
        // D-pad frames.
        Vector2Int dp = GameInput.NavigateDirPressedThisFrame();
        if (dp == Vector2Int.zero)
        {
            dp = StickDirPressedThisFrame();
        }

        if (dp != Vector2Int.zero)
        {
            MoveSelection(dp);
        }

        if (GameInput.ButtonSouthPressedThisFrame())
        {
            ChoicesButton cur = GetSelected();
            if (cur != null)
            {
                PointerEventData data = new PointerEventData(EventSystem.current);
                ExecuteEvents.Execute(cur.gameObject, data, ExecuteEvents.pointerClickHandler);
            }
        }
    }

    /// <summary>
    /// Cyclic step through list order, called with -1 or 1. Example: 4 buttons, index 0, step -1
    /// gives (0 - 1 + 4) % 4 = 3. Null entries are skipped for up to n passes; with no selection it
    /// selects index 0 whatever the direction.
    /// </summary>
    private void StepHorizontal(int step)
    {
        if (buttons == null || buttons.Count == 0)
        {
            return;
        }

        if (selectedIndex < 0)
        {
            SelectIndex(0);
            return;
        }

        int n = buttons.Count;
        int idx = selectedIndex;
        for (int pass = 0; pass < n; pass++)
        {
            idx = (idx + step + n) % n;
            if (buttons[idx] != null)
            {
                SelectIndex(idx);
                return;
            }
        }
    }

    // 结束当前正在拖放的背包物品
    private static void CancelCurrentBagSelection()
    {
        if (AppData.curDropingBagItem != null)
        {
            // Ends the shared drag state and clears it, so a later shoulder press finds nothing to
            // cancel.
            AppData.curDropingBagItem.OnEndDrag(true);
            AppData.curDropingBagItem = null;
        }
    }

    /// <summary>
    /// Edge-triggered stick reading. The larger axis wins, ties go horizontal, and a zero component
    /// counts as right or up. Example: (0.5, -0.7) has magnitude about 0.86, at least 0.6, and |y|
    /// is larger, so it gives down. Swinging from right to down without re-entering the deadzone
    /// reports the new direction.
    /// </summary>
    private Vector2Int StickDirPressedThisFrame()
    {
        Gamepad gamepad = GameInput.GetEffectiveGamepad();
        if (gamepad == null)
        {
            return Vector2Int.zero;
        }

        Vector2 v = GameInput.GetLeftStickValue(gamepad);
        if (v.magnitude < stickDeadzone)
        {
            lastStickDir = Vector2Int.zero;
            return Vector2Int.zero;
        }

        Vector2Int dir;
        if (Mathf.Abs(v.x) >= Mathf.Abs(v.y))
        {
            dir = v.x >= 0f ? Vector2Int.right : Vector2Int.left;
        }
        else
        {
            dir = v.y >= 0f ? Vector2Int.up : Vector2Int.down;
        }

        if (dir == lastStickDir)
        {
            return Vector2Int.zero;
        }

        lastStickDir = dir;
        return dir;
    }

    private ChoicesButton GetSelected()
    {
        if (selectedIndex < 0 || selectedIndex >= buttons.Count)
        {
            return null;
        }

        return buttons[selectedIndex];
    }

    /// <summary>
    /// A no-op for out-of-range or already-selected indices, so repeated calls never toggle a
    /// highlight off.
    /// </summary>
    private void SelectIndex(int index)
    {
        if (index < 0 || index >= buttons.Count)
        {
            return;
        }

        if (selectedIndex == index)
        {
            return;
        }

        if (selectedIndex >= 0 && selectedIndex < buttons.Count && buttons[selectedIndex] != null)
        {
            buttons[selectedIndex].SetSelected(false);
        }

        selectedIndex = index;
        if (buttons[selectedIndex] != null)
        {
            buttons[selectedIndex].SetSelected(true);
        }
    }

    /// <summary>
    /// 按界面位置寻找目标格子：左右移动时以横向距离为主、纵向距离为次；上下移动时以纵向距离为主、横向距离为次。
    /// </summary>
    private void MoveSelection(Vector2Int dir)
    {
        // Falls back to index 0 when there is no selection, the entry is null or it has no
        // RectTransform.
        if (selectedIndex < 0)
        {
            SelectIndex(0);
            return;
        }

        ChoicesButton cur = GetSelected();
        if (cur == null)
        {
            SelectIndex(0);
            return;
        }

        RectTransform curRt = cur.GetComponent<RectTransform>();
        if (curRt == null)
        {
            SelectIndex(0);
            return;
        }

        // Positions are world-space rect centers, so buttons under different parents compare
        // correctly.
        Vector2 curPos = curRt.TransformPoint(curRt.rect.center);
        ChoicesButton best = null;
        float bestScore = float.PositiveInfinity;

        foreach (ChoicesButton b in buttons)
        {
            if (b == null || b == cur)
            {
                continue;
            }

            RectTransform rt = b.GetComponent<RectTransform>();
            if (rt == null)
            {
                continue;
            }

            Vector2 delta = (Vector2)rt.TransformPoint(rt.rect.center) - curPos;
            if (dir.x != 0)
            {
                // Mathf.Sign returns 1 for zero, so the 0.001 check is what excludes buttons in
                // the same column.
                if (Mathf.Sign(delta.x) != dir.x || Mathf.Abs(delta.x) < 0.001f)
                {
                    continue;
                }

                // The main-axis distance dominates. Moving right, a button at (100, 300) scores
                // 100300 and one at (200, 0) scores 200000, so the nearer column wins despite its
                // row offset. On equal scores the earlier list entry wins.
                float score = Mathf.Abs(delta.x) * 1000f + Mathf.Abs(delta.y);
                if (score < bestScore)
                {
                    bestScore = score;
                    best = b;
                }
            }
            else
            {
                if (Mathf.Sign(delta.y) != dir.y || Mathf.Abs(delta.y) < 0.001f)
                {
                    continue;
                }

                float score = Mathf.Abs(delta.y) * 1000f + Mathf.Abs(delta.x);
                if (score < bestScore)
                {
                    bestScore = score;
                    best = b;
                }
            }
        }

        // Nothing lies in that direction: the selection stays and nothing wraps.
        if (best == null)
        {
            return;
        }

        int newIndex = buttons.IndexOf(best);
        if (newIndex >= 0)
        {
            SelectIndex(newIndex);
        }
    }
}
