/*
 * Lets a gamepad or the arrow keys move a highlight across a list of UI buttons and fire them. The
 * buttons come from the inspector, from SetButtons, or from a name search over children and then
 * over the parent Canvas. While the list is empty, Update retries that search every frame.
 * Highlighting saves each button's Image enabled flag and colour in a dictionary, and restores
 * them when the selection moves or is cleared. With navigation on, OnEnable turns off a
 * DialogInput on the same object, appends key-hint suffixes to button texts and registers with
 * UIManager; OnDisable undoes each step only if it was actually done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using TMPro;
using Fungus;

/// <summary>
/// 挂在 SayDialog / 带按钮的 Prefab 上，提供手柄/键盘在按钮之间方向选择。
/// 注意：开启 gamepadNavEnabled 时会禁用 DialogInput，否则 Fungus 会拦截手柄输入。
/// </summary>
[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(UseDirectionalNav))]
public sealed class SayDialogButtonGamepadNav : MonoBehaviour
{
    // ---------- Inspector 配置 ----------
    [SerializeField]
    private List<Button> buttons = new List<Button>();

    /// <summary>
    /// Names matched case-insensitively when the list is empty; found buttons keep this array's
    /// order, and hint suffixes are matched by position in the resulting list, so a name that is
    /// not found shifts the later suffixes.
    /// </summary>
    [SerializeField]
    [Tooltip("按名字查找按钮（如 Cancle, Enter），为空时生效")]
    private string[] buttonNames = { "Cancle", "Enter" };

    /// <summary>
    /// When empty, or when no button in the list has this name, index 0 is selected.
    /// </summary>
    [SerializeField]
    [Tooltip("启用时默认选中的按钮名（如 Enter）；为空则选列表第一项")]
    private string defaultSelectedButtonName = "";

    /// <summary>
    /// Minimum stick magnitude that counts as a step; the stick must also satisfy |x| &gt;= |y|, so
    /// (0.5, 0.4) has magnitude about 0.64 and steps right, while (0.3, 0.5) is treated as vertical
    /// and ignored.
    /// </summary>
    [SerializeField]
    private float stickDeadzone = 0.6f;

    /// <summary>
    /// Applied to the Image on highlight; the previous colour and enabled flag are kept in
    /// _imageStates and put back on clear.
    /// </summary>
    [Header("选中效果")]
    [SerializeField]
    [Tooltip("选中时 Image 变为该颜色（即使 Image 原本 disabled 也会强制显示）")]
    private Color selectedColor = new Color(1f, 0.85f, 0.2f, 1f);

    /// <summary>
    /// A suffix is appended only when it is non-empty and the text does not already end with it, so
    /// enabling again does not double it.
    /// </summary>
    [Header("按键提示文字")]
    [SerializeField]
    [Tooltip("在按钮文字后追加对应提示，与 buttonNames 顺序一致。留空字符串则不追加。")]
    private string[] buttonHintSuffixes = { " (B)", " (A)" };

    /// <summary>
    /// When false, Update returns at once and OnEnable skips the DialogInput, hint and UIManager
    /// steps; only clearing borders and the name search still run.
    /// </summary>
    [SerializeField]
    [Tooltip("仅 GuideSayDialogGift 等需要手柄双选的弹窗开启；普通对话保持关闭")]
    private bool gamepadNavEnabled = false;

    /// <summary>
    /// Gates every automatic default selection; with it off, the first navigation step picks index
    /// 0 when moving right and the last index when moving left.
    /// </summary>
    [SerializeField]
    [Tooltip("开启 gamepadNav 时是否在显示时自动高亮默认按钮")]
    private bool selectFirstOnEnable = false;

    /// <summary>
    /// Uniform localScale for the highlighted button; clearing always resets the scale to one,
    /// whatever it was before.
    /// </summary>
    [SerializeField]
    [Tooltip("选中时缩放，0=不缩放")]
    private float selectedScale = 0f;

    // ---------- 内部状态 ----------
    private int selectedIndex = -1;
    /// <summary>
    /// Cached on the first enable with navigation on; looked up on this GameObject only.
    /// </summary>
    private DialogInput _dialogInput;
    /// <summary>
    /// Unscaled time before which confirm and cancel are ignored; set 0.4 s ahead after each invoke
    /// so one press cannot fire twice.
    /// </summary>
    private float _clickBlockUntil;
    /// <summary>
    /// Unscaled time before which another horizontal step is ignored.
    /// </summary>
    private float _navBlockUntil;
    /// <summary>
    /// Tracks whether this component registered with UIManager, so OnDisable unregisters only in
    /// that case.
    /// </summary>
    private bool _registeredInUIManager;
    /// <summary>
    /// Tracks whether this component turned DialogInput off, so OnDisable re-enables it only in
    /// that case.
    /// </summary>
    private bool _disabledDialogInput;
    /// <summary>
    /// The Image's enabled flag and colour as they were before the highlight.
    /// </summary>
    private struct ImageState { public bool enabled; public Color color; }
    /// <summary>
    /// An entry exists only while its button is highlighted; it is removed when the state is
    /// restored.
    /// </summary>
    private Dictionary<Button, ImageState> _imageStates = new Dictionary<Button, ImageState>();

    // 运行时动态加载后设置按钮列表
    public void SetButtons(IEnumerable<Button> list)
    {
        // Runs on the old list before it is replaced, so none of the old buttons keeps its
        // highlight.
        ClearAllBorders();
        selectedIndex = -1;
        // Null entries are dropped and duplicates removed; a null argument gives an empty list.
        buttons = list?.Where(b => b != null).Distinct().ToList() ?? new List<Button>();
        // Auto-selects only when active, with navigation on and a gamepad present; otherwise
        // selection waits for the first step.
        if (isActiveAndEnabled && gamepadNavEnabled && HasConnectedGamepad())
            SelectDefaultOnEnable();
    }

    /// <summary>
    /// True when GameInput reports an effective gamepad.
    /// </summary>
    private static bool HasConnectedGamepad()
    {
        return GameInput.GetEffectiveGamepad() != null;
    }
    private void OnEnable()
    {
        // Reset on every enable, so a selection never carries over from an earlier showing.
        selectedIndex = -1;
        _clickBlockUntil = 0f;
        _navBlockUntil = 0f;
        _disabledDialogInput = false;

        // 触发按钮查找（若 buttons 为空）
        if (buttons == null || buttons.Count == 0)
            TryFindButtonsByName();

        // 无论后续逻辑如何，先保证默认选项没有边框
        ClearAllBorders();

        if (!gamepadNavEnabled)
            return;

        // 禁用 DialogInput 避免 Fungus 拦截手柄 Submit/Cancel，否则会抢先执行完整流程
        if (_dialogInput == null)
            _dialogInput = GetComponent<DialogInput>();
        // DialogInput is turned off only if it is currently on, and that is recorded so
        // re-enabling restores only this component's own change.
        if (_dialogInput != null && _dialogInput.enabled)
        {
            _dialogInput.enabled = false;
            _disabledDialogInput = true;
        }

        SelectDefaultOnEnable();
        ApplyButtonHints();

        // Reset first, so a failed registration is not undone later.
        _registeredInUIManager = false;
        if (UIManager.Instance != null)
        {
            UIManager.Instance.RegisterUI(gameObject);
            _registeredInUIManager = true;
        }
    }

    private void OnDisable()
    {
        ClearAllBorders();
        RestoreButtonHints();

        if (_disabledDialogInput && _dialogInput != null) _dialogInput.enabled = true;
        _disabledDialogInput = false;

        // Unregisters only when this object is the current top UI, so a UI opened above it is not
        // popped by mistake.
        if (_registeredInUIManager && UIManager.Instance != null &&
            UIManager.Instance.GetCurrentUI() == gameObject)
            UIManager.Instance.UnregisterTopUI();
        _registeredInUIManager = false;
    }

    private void ClearAllBorders()
    {
        if (buttons == null) return;
        foreach (var b in buttons)
        {
            if (b == null) continue;
            ClearButtonSelection(b);
        }
    }

    /// <summary>
    /// The Image is restored only if a saved state exists; the scale is reset to one in every case.
    /// </summary>
    private void ClearButtonSelection(Button btn)
    {
        if (btn == null) return;
        if (_imageStates.TryGetValue(btn, out var state))
        {
            var img = btn.GetComponent<Image>();
            if (img != null) { img.color = state.color; img.enabled = state.enabled; }
            _imageStates.Remove(btn);
        }
        if (btn.transform is RectTransform rect) rect.localScale = Vector3.one;
    }

    /// <summary>
    /// Searches in three stages, each run only if the earlier ones found nothing: child buttons
    /// (including inactive) by name, then fixed relative paths and a depth-first search, then every
    /// button under the parent Canvas. The list is replaced even when nothing is found.
    /// </summary>
    private void TryFindButtonsByName()
    {
        if (buttonNames == null || buttonNames.Length == 0)
            return;
        buttons = new List<Button>();
        var all = GetComponentsInChildren<Button>(true);
        foreach (var name in buttonNames)
        {
            var btn = Array.Find(all, b => b != null && string.Equals(b.name, name, StringComparison.OrdinalIgnoreCase));
            if (btn != null && !buttons.Contains(btn)) buttons.Add(btn);
        }
        if (buttons.Count == 0)
        {
            foreach (var name in buttonNames)
            {
                // Fixed paths are tried in this order before falling back to the recursive search.
                var go = transform.Find($"Panel/StoryText/{name}") ?? transform.Find($"StoryText/{name}")
                    ?? transform.Find($"Panel/{name}") ?? transform.Find(name) ?? FindInChildren(transform, name);
                var btn = go?.GetComponent<Button>();
                if (btn != null && !buttons.Contains(btn)) buttons.Add(btn);
            }
        }
        if (buttons.Count == 0)
        {
            var c = GetComponentInParent<Canvas>();
            // Skipped when the Canvas is this object, since the first stage already searched it.
            if (c != null && c.transform != transform)
            {
                all = c.GetComponentsInChildren<Button>(true);
                foreach (var name in buttonNames)
                {
                    var btn = Array.Find(all, b => b != null && string.Equals(b.name, name, StringComparison.OrdinalIgnoreCase));
                    if (btn != null && !buttons.Contains(btn)) buttons.Add(btn);
                }
            }
        }
    }

    /// <summary>
    /// Depth-first, case-insensitive; returns root itself if it matches, otherwise the first match
    /// in child order.
    /// </summary>
    private static Transform FindInChildren(Transform root, string name)
    {
        if (root == null || string.IsNullOrEmpty(name)) return null;
        if (string.Equals(root.name, name, StringComparison.OrdinalIgnoreCase)) return root;
        for (int i = 0; i < root.childCount; i++)
        {
            var found = FindInChildren(root.GetChild(i), name);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// Each frame runs, in order: lazy button discovery, a horizontal step, confirm, then cancel.
    /// </summary>
    private void Update()
    {
        if (!gamepadNavEnabled) return;

        // Picks up buttons created after enable, then selects and applies hints once they exist.
        if (buttons == null || buttons.Count == 0)
        {
            TryFindButtonsByName();
            if (buttons == null || buttons.Count == 0) return;
            if (selectFirstOnEnable && selectedIndex < 0 && HasConnectedGamepad())
                SelectDefaultOnEnable();
            ApplyButtonHints();
        }

        Gamepad pad = GameInput.GetEffectiveGamepad();
        bool hasPad = pad != null;

        int horizontalStep = 0;

        if (hasPad)
        {
            // A navigate press takes precedence; the stick is read only when it gives no x this
            // frame.
            var navDir = GameInput.NavigateDirPressedThisFrame();
            if (navDir.x != 0)
            {
                horizontalStep = navDir.x;
            }
            else
            {
                var stick = GameInput.GetLeftStickValue(pad);
                if (stick.magnitude >= stickDeadzone && Mathf.Abs(stick.x) >= Mathf.Abs(stick.y))
                    horizontalStep = stick.x >= 0 ? 1 : -1;
            }
        }

        // Arrow keys are the fallback when the pad gives no step, and they also work with no pad
        // at all.
        if (horizontalStep == 0)
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow)) horizontalStep = -1;
            else if (Input.GetKeyDown(KeyCode.RightArrow)) horizontalStep = 1;
        }

        // 导航防抖：冷却时间内不重复切换
        if (horizontalStep != 0 && Time.unscaledTime >= _navBlockUntil)
        {
            // A held stick yields a step every frame, so this cooldown repeats the move about five
            // times a second.
            _navBlockUntil = Time.unscaledTime + 0.2f; // 0.2s 防抖缓冲期
            StepHorizontal(horizontalStep);
        }

        // 同样添加防重入冷却
        if (Time.unscaledTime < _clickBlockUntil) return;

        // 物理按键兜底测试 (Editor/PC)
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space) || (hasPad && GameInput.ButtonSouthPressedThisFrame()))
        {
            // A missing or non-interactable selection falls through to the cancel check.
            var btn = GetSelected();
            if (btn != null && btn.interactable)
            {
                UINavInputGuard.TryConsumeSouth();
                _clickBlockUntil = Time.unscaledTime + 0.4f;
                // Returns so the same frame cannot also trigger cancel.
                btn.onClick.Invoke();
                return;
            }
        }

        // Cancel always targets the list button named "Cancle", whatever is selected.
        if (Input.GetKeyDown(KeyCode.Escape) || (hasPad && GameInput.ButtonEastPressedThisFrame()))
        {
            var cancel = FindButtonByNameInList("Cancle");
            if (cancel != null && cancel.interactable)
            {
                _clickBlockUntil = Time.unscaledTime + 0.4f;
                cancel.onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Returns the first button in the list whose name matches case-insensitively, or null.
    /// </summary>
    private Button FindButtonByNameInList(string btnName)
    {
        if (buttons == null) return null;
        foreach (var b in buttons)
        {
            if (b != null && string.Equals(b.name, btnName, StringComparison.OrdinalIgnoreCase))
                return b;
        }
        return null;
    }

    // ---------- 按键提示 ----------
    /// <summary>
    /// 在每个按钮的文本末尾追加提示字符，便于玩家通过 UI 看到「哪个键对应哪个功能」。
    /// 内部保存原始文本，关闭时还原，避免污染游戏数据。
    /// </summary>
    private TMP_Text[] _btnTmpTexts;
    /// <summary>
    /// Parallel arrays indexed like buttons at the time ApplyButtonHints ran; RestoreButtonHints
    /// uses them to put the texts back.
    /// </summary>
    private string[] _btnOriginalTexts;

    private void ApplyButtonHints()
    {
        if (buttonHintSuffixes == null || buttonHintSuffixes.Length == 0) return;
        if (buttons == null || buttons.Count == 0) return;

        int count = buttons.Count;
        // Rebuilt on each call, sized to the current list.
        _btnTmpTexts = new TMP_Text[count];
        _btnOriginalTexts = new string[count];

        for (int i = 0; i < count; i++)
        {
            var btn = buttons[i];
            if (btn == null) continue;

            var tmp = btn.GetComponentInChildren<TMP_Text>(true);
            _btnTmpTexts[i] = tmp;
            if (tmp == null) continue;

            _btnOriginalTexts[i] = tmp.text;
            // Suffixes are matched by index; with three buttons and two suffixes, the third text
            // is left unchanged.
            string suffix = i < buttonHintSuffixes.Length ? buttonHintSuffixes[i] : string.Empty;
            if (!string.IsNullOrEmpty(suffix) && !tmp.text.EndsWith(suffix))
                tmp.text += suffix;
        }
    }

    /// <summary>
    /// Restores only entries that saved text, then drops both arrays so a second call does nothing.
    /// </summary>
    private void RestoreButtonHints()
    {
        if (_btnTmpTexts == null) return;
        for (int i = 0; i < _btnTmpTexts.Length; i++)
        {
            var tmp = _btnTmpTexts[i];
            if (tmp == null) continue;
            if (_btnOriginalTexts != null && i < _btnOriginalTexts.Length && _btnOriginalTexts[i] != null)
                tmp.text = _btnOriginalTexts[i];
        }
        _btnTmpTexts = null;
        _btnOriginalTexts = null;
    }

    /// <summary>
    /// Selects nothing unless auto-selection is on, the list is non-empty, nothing is selected yet
    /// and a gamepad is present.
    /// </summary>
    private void SelectDefaultOnEnable()
    {
        if (!selectFirstOnEnable || buttons == null || buttons.Count == 0) return;
        if (selectedIndex >= 0) return; // OnEnable 会重置为 -1，这里为防止误用
        // 没接手柄时不先选第一项，等真正有手柄/摇杆再在 Update 里选，避免左下角出现边框
        if (!HasConnectedGamepad()) return;
        // Case-insensitive name match; falls back to index 0.
        if (!string.IsNullOrEmpty(defaultSelectedButtonName))
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                var b = buttons[i];
                if (b != null && string.Equals(b.name, defaultSelectedButtonName, StringComparison.OrdinalIgnoreCase))
                {
                    SelectIndex(i);
                    return;
                }
            }
        }
        SelectIndex(0);
    }

    /// <summary>
    /// Moves the selection with wrap-around, e.g. n = 2, selected 0, step -1: (0 - 1 + 2) % 2 = 1.
    /// Adding n keeps the left operand non-negative, since C# % can return a negative result.
    /// </summary>
    private void StepHorizontal(int step)
    {
        if (buttons == null || buttons.Count == 0) return;
        // With no selection, the default is tried first; if that selects nothing, right picks the
        // first button and left picks the last.
        if (selectedIndex < 0)
        {
            SelectDefaultOnEnable();
            if (selectedIndex < 0)
                SelectIndex(step > 0 ? 0 : buttons.Count - 1);
            return;
        }
        int n = buttons.Count;
        int next = (selectedIndex + step + n) % n;
        SelectIndex(next);
    }

    private Button GetSelected()
    {
        // Null when nothing is selected.
        if (selectedIndex < 0 || selectedIndex >= buttons.Count) return null;
        return buttons[selectedIndex];
    }

    private void SelectIndex(int index)
    {
        // Out-of-range indexes and re-selecting the current index are ignored.
        if (index < 0 || index >= buttons.Count) return;
        if (selectedIndex == index) return;

        if (selectedIndex >= 0 && selectedIndex < buttons.Count && buttons[selectedIndex] != null)
            ClearButtonSelection(buttons[selectedIndex]);

        // The index updates even if the new button is null or inactive; in that case no visual or
        // EventSystem change follows.
        selectedIndex = index;
        var newBtn = buttons[selectedIndex];
        if (newBtn == null) return;

        // 只对可见对象做视觉与 EventSystem 更新，避免 disabled 物体触发 Unity 内部错误
        if (!newBtn.gameObject.activeInHierarchy) return;

        if (newBtn.transform is RectTransform rect && selectedScale > 0f)
            rect.localScale = Vector3.one * selectedScale;

        // 选中效果：Image 设为配置颜色（强制启用 Image 否则 disabled 下看不见颜色变化）
        var nImg = newBtn.GetComponent<Image>();
        if (nImg != null)
        {
            // The state is saved before it is overridden so ClearButtonSelection can restore it;
            // the Image is enabled so the colour shows.
            _imageStates[newBtn] = new ImageState { enabled = nImg.enabled, color = nImg.color };
            nImg.enabled = true;
            nImg.color = selectedColor;
        }

        // Moves the EventSystem selection too, so Unity's own selection follows the highlight.
        if (EventSystem.current != null)
            EventSystem.current.SetSelectedGameObject(newBtn.gameObject);
    }
}
