/*
 * Turns gamepad input into actions on the level select page, but only while the input mode is
 * gamepad and this page is the current UI. Each frame, Update runs six handlers in a fixed order.
 * UI left/right pages levels and the shoulder buttons step the mode. Vertical navigation moves a
 * highlight over the active parameter rows, and a held d-pad left/right edits the highlighted row.
 * South starts the game and east closes the page. Level and mode changes rebuild the row list
 * through RefreshParamRows, so the row handlers later in the same frame work on the new rows.
 * Highlights are a code-built Image behind a row plus an optional scale, animated with unscaled
 * DOTween tweens.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

/// <summary>
/// 选关界面游戏手柄导航：
///   左右方向 = 切换关卡（上一关 / 下一关）
///   LB / RB = 切换模式
///   上下方向 = 在参数行之间切换，方向键左右 = 调整参数值
///   A = 进入游戏    B = 返回
///
/// 依赖 GameInput + New Input System，高亮动画使用 DOTween。
/// 需要挂在 SelectLevelPage 根节点上，并已挂 UseDirectionalNav（参与 Z 序）。
/// </summary>
[RequireComponent(typeof(UseDirectionalNav))]
public sealed class UISelectLevelGamepadNav : MonoBehaviour
{
    // ───────── 引用 ─────────
    [Header("关联组件")]
    [SerializeField] private UISelectLevel selectLevel;

    [Tooltip("右侧参数行（顺序即导航顺序）。留空则运行时从激活子节点自动收集")]
    [SerializeField] private List<UISelectLevelParams> paramRows = new();

    [Tooltip("选中参数行时的缩放比例；0 = 不缩放")]
    [SerializeField] private float highlightScale;

    [Header("选中高亮")]
    [SerializeField] private Color highlightColor = new(1f, 0.85f, 0.2f, 1f);
    [SerializeField] private float highlightBorderWidth = 3f;

    // ───────── 内部状态 ─────────
    private int _selectedParamIndex = -1;
    /// <summary>
    /// Set to true once paramRows has been filled from children. After that, RefreshParamRows
    /// rebuilds the list on every call instead of keeping it.
    /// </summary>
    private bool _rowsAutoCollected;
    /// <summary>
    /// The cooldowns hold Time.unscaledTime deadlines, not durations, so they keep working while
    /// timeScale is 0. An input is ignored until the clock passes the stored value.
    /// </summary>
    private float _hNavCooldown;
    private float _vNavCooldown;
    private float _editCooldown;
    /// <summary>
    /// Holds the direction seen on the previous edit frame (-1, 0 or 1). A change in it fires one
    /// edit at once and restarts the hold delay.
    /// </summary>
    private int _editHoldDir;
    /// <summary>
    /// Holding a direction edits once on press, again after 0.35 s, then every 0.08 s. Holding for
    /// 0.6 s gives edits at about 0, 0.35, 0.43, 0.51 and 0.59 s, five in all.
    /// </summary>
    private const float EditHoldDelay = 0.35f;
    private const float EditHoldInterval = 0.08f;

    // 纯代码高亮背景的名字
    private const string HighlightBgName = "__NavHighlight__";

    // ──────────── 生命周期 ────────────

    private void Awake()
    {
        // Falls back to a UISelectLevel on the same GameObject when none was assigned. The
        // handlers that use it return early while it is still null.
        if (selectLevel == null) selectLevel = GetComponent<UISelectLevel>();
    }

    /// <summary>
    /// Starts each opening from a clean state: cleared cooldowns, a fresh row list and no
    /// selection. It then selects the first row only if a gamepad is the active input and rows
    /// exist.
    /// </summary>
    private void OnEnable()
    {
        _hNavCooldown = 0f;
        _vNavCooldown = 0f;
        _editCooldown = 0f;
        _editHoldDir = 0;

        RefreshParamRows();
        _selectedParamIndex = -1;

        if (InputModeState.IsGamepad && paramRows.Count > 0)
            SetSelectedParam(0);
    }

    private void OnDisable()
    {
        // Fades out every highlight and resets the selection to -1, so the next OnEnable has no
        // earlier index to carry over.
        ClearAllHighlights();
    }

    private void Update()
    {
        // ★ 非手柄模式完全不接管：避免和 SelectLevelPageFramework 的鼠标/键盘逻辑打架
        if (!InputModeState.IsGamepad) return;

        // ★ 只有当前激活的 UI 才响应（防止 UISelectLevelObj 后台）
        GameObject cur = UISingleton<UIManager>.Instance != null
            ? UISingleton<UIManager>.Instance.GetCurrentUI() : null;
        // A missing UIManager or a null current UI does not block input; only another page being
        // current does.
        if (cur != null && cur != gameObject) return;

        HandlePageNav();
        HandleCardNav();
        HandleParamNav();
        HandleParamEdit();
        HandleConfirm();
        HandleCancel();
    }

    // ──────────── 输入处理 ────────────

    /// <summary>
    /// ★ 按 L/R 逻辑关卡翻页（currentLevelId ± 1，碰边界自动停），不改 mode
    /// </summary>
    private void HandlePageNav()
    {
        // Paging has no cooldown of its own. After each step the rows are re-collected, so the
        // list matches the rows active under this page after the change.
        if (selectLevel == null) return;
        if (GameInput.UILeftPressed())
        {
            selectLevel.PreviousLevel();
            RefreshParamRows();
        }
        if (GameInput.UIRightPressed())
        {
            selectLevel.NextLevel();
            RefreshParamRows();
        }
    }

    /// <summary>
    /// ★ 按 LB/RB 切换卡片模式（currentMode ± 1），只在模式索引真正变化时生效
    /// </summary>
    private void HandleCardNav()
    {
        if (selectLevel == null) return;
        if (Time.unscaledTime < _hNavCooldown) return;

        var gamepad = GameInput.GetEffectiveGamepad();
        if (gamepad == null) return;

        bool l = gamepad.leftShoulder.wasPressedThisFrame;
        bool r = gamepad.rightShoulder.wasPressedThisFrame;
        if (!l && !r) return;

        // If both shoulders go down in the same frame, the right one wins and the mode steps up.
        int dir = r ? 1 : -1;
        // Modes are clamped to 0..2. At mode 2, RB gives Clamp(3, 0, 2) = 2, which equals the
        // current mode, so nothing changes and no cooldown starts.
        int newMode = Mathf.Clamp(selectLevel.currentMode + dir, 0, 2);
        if (newMode == selectLevel.currentMode) return;

        _hNavCooldown = Time.unscaledTime + 0.15f;
        selectLevel.SetMode(newMode);
        RefreshParamRows();
    }

    /// <summary>
    /// Moves the selection up or down the rows with wrap-around, at most once every 0.18 s of
    /// unscaled time.
    /// </summary>
    private void HandleParamNav()
    {
        if (paramRows == null || paramRows.Count == 0) return;
        if (Time.unscaledTime < _vNavCooldown) return;

        Vector2Int nav = GameInput.NavigateDirPressedThisFrame();
        if (nav.y == 0) return;

        int count = paramRows.Count;
        // With 3 rows, up from 0 or from no selection (-1) goes to 2. Down from 2 gives (2+1) % 3
        // = 0, and down from -1 gives 0.
        int newIdx;
        if (nav.y > 0)
            newIdx = _selectedParamIndex <= 0 ? count - 1 : _selectedParamIndex - 1;
        else
            newIdx = (_selectedParamIndex + 1) % count;

        _vNavCooldown = Time.unscaledTime + 0.18f;
        SetSelectedParam(newIdx);
    }

    /// <summary>
    /// Edits the highlighted row with press-then-repeat timing. It reads the held state every frame
    /// rather than presses, so holding keeps repeating.
    /// </summary>
    private void HandleParamEdit()
    {
        if (_selectedParamIndex < 0) return;
        if (paramRows == null || paramRows.Count == 0) return;

        // ★ 每帧读实时按键状态
        int dir = GetEditXHeld();

        // Releasing the d-pad clears the remembered direction, so the next press fires at once
        // instead of waiting for the repeat timer.
        if (dir == 0) { _editHoldDir = 0; return; }

        var row = paramRows[_selectedParamIndex];
        if (row == null) return;

        // 方向发生变化 → 立刻触发一次，进入长按延迟
        if (dir != _editHoldDir)
        {
            _editHoldDir = dir;
            if (dir < 0) row.MinusValue();
            else row.PlusValue();
            _editCooldown = Time.unscaledTime + EditHoldDelay;
            return;
        }

        // 方向不变且还在冷却中 → 跳过；冷却到期后连发
        if (Time.unscaledTime < _editCooldown) return;

        if (dir < 0) row.MinusValue();
        else row.PlusValue();
        _editCooldown = Time.unscaledTime + EditHoldInterval;
    }

    /// <summary>
    /// Returns 1 for right, -1 for left, and 0 when neither side, both sides or no gamepad is
    /// present. Only the d-pad counts here, not the stick.
    /// </summary>
    private static int GetEditXHeld()
    {
        var gamepad = GameInput.GetEffectiveGamepad();
        if (gamepad == null) return 0;

        bool left = gamepad.dpad.left.isPressed;
        bool right = gamepad.dpad.right.isPressed;

        if (left == right) return 0;
        return right ? 1 : -1;
    }

    private void HandleConfirm()
    {
        if (selectLevel == null) return;

        // The press check comes first, so the guard is only asked to consume the south press on a
        // frame where one actually happened.
        if (!GameInput.ButtonSouthPressedThisFrame()) return;
        if (!UINavInputGuard.TryConsumeSouth()) return;   // ★ 先验票
        selectLevel.GameStart();
    }

    private void HandleCancel()
    {
        if (selectLevel == null) return;

        if (!GameInput.ButtonEastPressedThisFrame()) return;
        if (!UINavInputGuard.TryConsumeEast()) return;
        selectLevel.Close();
    }

    // ──────────── 高亮（纯代码创建边框） ────────────

    private void SetSelectedParam(int index)
    {
        // The old row is cleared before the index changes. An index out of range, -1 included,
        // simply leaves nothing highlighted.
        if (_selectedParamIndex >= 0 && _selectedParamIndex < paramRows.Count)
            ClearHighlight(paramRows[_selectedParamIndex]);

        _selectedParamIndex = index;

        if (_selectedParamIndex >= 0 && _selectedParamIndex < paramRows.Count)
            ApplyHighlight(paramRows[_selectedParamIndex]);
    }

    /// <summary>
    /// Finds the row's border child by name or builds it the first time, then fades it in and, if
    /// configured, scales the row up.
    /// </summary>
    private void ApplyHighlight(UISelectLevelParams row)
    {
        if (row == null) return;

        // 查找或创建纯代码 Image 边框
        Transform bgT = row.transform.Find(HighlightBgName);
        Image bg;
        if (bgT != null)
        {
            bg = bgT.GetComponent<Image>();
            bg.gameObject.SetActive(true);
        }
        else
        {
            // 纯代码创建：RectTransform + CanvasRenderer + Image
            var go = new GameObject(HighlightBgName,
                typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            go.transform.SetParent(row.transform, false);
            // As first sibling, the border is drawn behind the row's other children.
            go.transform.SetAsFirstSibling();
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            // The border stretches to the row's rect and grows by 2 units on each side.
            // ignoreLayout keeps a layout group on the row from moving or resizing it.
            rt.offsetMin = new Vector2(-2f, -2f);
            rt.offsetMax = new Vector2(2f, 2f);
            go.AddComponent<LayoutElement>().ignoreLayout = true;

            bg = go.GetComponent<Image>();
            // Starts fully transparent so the fade below animates in from 0. A reused border keeps
            // the colour it was given here.
            bg.color = new Color(highlightColor.r, highlightColor.g, highlightColor.b, 0f);
        }

        // Alpha 渐显（DOTween）
        bg.DOKill();
        // Killing first stops a pending fade-out from ClearHighlight, whose OnComplete would
        // otherwise switch the border off after this fade-in. SetUpdate(true) lets it run while
        // timeScale is 0.
        bg.DOFade(0.28f, 0.12f).SetUpdate(true);

        // Scale（纯 DOTween）
        if (highlightScale > 0)
        {
            // Kills any running scale tween before scaling to highlightScale. OutBack overshoots
            // the target slightly before settling.
            row.transform.DOKill();
            row.transform.DOScale(Vector3.one * highlightScale, 0.1f)
                         .SetEase(Ease.OutBack)
                         .SetUpdate(true);
        }
    }

    /// <summary>
    /// Fades the border out over 0.08 s and deactivates it when the fade ends. The null check in
    /// the callback covers a row destroyed before then. The row's scale goes back to one even when
    /// highlightScale is 0.
    /// </summary>
    private static void ClearHighlight(UISelectLevelParams row)
    {
        if (row == null) return;

        Transform bgT = row.transform.Find(HighlightBgName);
        if (bgT != null)
        {
            var bg = bgT.GetComponent<Image>();
            if (bg != null)
            {
                bg.DOKill();
                bg.DOFade(0f, EditHoldInterval)
                  .SetUpdate(true)
                  .OnComplete(() => { if (bg != null) bg.gameObject.SetActive(false); });
            }
        }

        row.transform.DOKill();
        row.transform.DOScale(Vector3.one, EditHoldInterval).SetUpdate(true);
    }

    private void ClearAllHighlights()
    {
        if (paramRows == null) return;
        foreach (var row in paramRows) ClearHighlight(row);
        _selectedParamIndex = -1;
    }

    // ──────────── 运行时参数行自动收集 ────────────

    /// <summary>
    /// 选关界面在运行时动态构建参数行（每次打开都是新实例），
    /// 所以无法在 Inspector 里预先拖引用。
    /// 列表为空时从激活的子节点中收集。
    /// </summary>
    private void RefreshParamRows()
    {
        // A list set in the Inspector is kept; a list collected at runtime is rebuilt on every call,
        // so a level or mode change or a new opening picks up the current rows.
        if (!_rowsAutoCollected && paramRows != null && paramRows.Count > 0) return;   // 已有手动配置则跳过
        // The index is read before ClearAllHighlights resets it to -1, so the selection can carry
        // over to the rebuilt list.
        int prevIndex = _selectedParamIndex;
        ClearAllHighlights();
        // ★ 只收激活的 Params：当前选中的 mode 次级界面是激活的，其余次级界面的 Params 都是未激活的
        paramRows = new List<UISelectLevelParams>(
            GetComponentsInChildren<UISelectLevelParams>(false));
        _rowsAutoCollected = true;
        // The old index is clamped to the new count: with index 4 and 3 new rows, row 2 is
        // selected.
        if (prevIndex >= 0 && paramRows.Count > 0)
            SetSelectedParam(Mathf.Min(prevIndex, paramRows.Count - 1));
    }
}
