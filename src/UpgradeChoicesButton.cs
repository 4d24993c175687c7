/*
 * Drives one tool button on the upgrade screen. It shows remaining uses as a subtitle and locks
 * itself when a counted function is used up. It highlights on hover or selection, and on click
 * runs its function before invoking the serialized onClick event. Reset buttons spend a use
 * through UpgradeChoicesManager and ask UIUpgradeChoices to refresh the choices; Memory and Delete
 * buttons toggle an armed selection that is exclusive across every button in the scene and
 * mirrored into UpgradeChoicesManager. Hovering a different button drops any other button's
 * selection, and isPointerHovered filters repeated enter and exit events.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UpgradeChoicesButton : MonoBehaviour, IPointerClickHandler,IPointerEnterHandler,IPointerExitHandler
{
    /// <summary>
    /// The only graphic Awake leaves as a raycast target, so it alone decides where pointer events
    /// land on this button.
    /// </summary>
    [SerializeField] private Image nomalImage;
    [SerializeField] private Image highlightImage;
    [SerializeField] private TextMeshProUGUI txtTitle;
    [SerializeField] private TextMeshProUGUI txtSubTitle;
    [SerializeField] private GameObject highlightBox;

    [SerializeField] private UnityEvent onClick;

    /// <summary>
    /// Set only through SetLock; while true, clicks show a prompt and hover and highlight calls
    /// return early.
    /// </summary>
    private bool isLock;


    [Header("功能类型")]
    [SerializeField] private TempFunctionType3 functionType = TempFunctionType3.None;
    /// <summary>
    /// When false, hovering no longer highlights, but selection still does.
    /// </summary>
    [SerializeField] private bool canHover = true;
    [SerializeField] private bool showSubTitle = true;

    // 选中状态管理
    private bool isSelected = false;
    /// <summary>
    /// Guards against repeated enter or exit events; ClearHoverVisual resets it without a pointer
    /// event.
    /// </summary>
    private bool isPointerHovered = false;

    public bool IsLocked
    {
        get { return isLock; }
    }

    public bool IsSelected
    {
        get { return isSelected; }
    }

    // 公开访问功能类型，供 UIUpgradeChoices 检查
    public TempFunctionType3 FunctionType
    {
        get { return functionType; }
    }

    //设置解锁
    public void SetLock(bool value)
    {
        if (value)
        {
            // Shows or hides the child named Lock, looked up by exact name under this transform.
            transform.Find("Lock").gameObject.SetActive(true);
        }
        else
        {
            transform.Find("Lock").gameObject.SetActive(false);
        }
        isLock = value;
    }

    /// <summary>
    /// Makes InitData run once, on the first SetHighlight call, so the pulse tween is started only
    /// once.
    /// </summary>
    bool isInit;
    public int index;
    //初始化数据
    private void InitData()
    {
        if (isInit)
            return;

        // Starts an endless pulse up to scale 1.05 and back, each half cycle 0.3 s;
        // SetUpdate(true) keeps it running while Time.timeScale is 0.
        highlightBox.transform.DOScale(1.05f, 0.3f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.OutQuad).SetUpdate(true);

        // 根据 showSubTitle 设置子标题显示状态
        if (showSubTitle)
        {
            txtSubTitle.gameObject.SetActive(true);
        }
        else
        {
            txtSubTitle.gameObject.SetActive(false);
        }

        // The highlight starts hidden; afterwards only SetHighlight shows or hides it.
        highlightImage.gameObject.SetActive(false);
        highlightBox.SetActive(false);

        isInit = true;
    }

    void Awake()
    {
        DisableDecorativeRaycasts();
    }

    private void DisableDecorativeRaycasts()
    {
        var graphics = GetComponentsInChildren<Graphic>(true);
        foreach (var graphic in graphics)
        {
            // Every graphic in the hierarchy, inactive ones included, stops catching raycasts
            // except nomalImage, so text and decorations never take hover or click.
            graphic.raycastTarget = graphic == nomalImage;
        }

        if (nomalImage != null)
        {
            nomalImage.raycastTarget = true;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Reads the manager's counters once at start, which can also lock the button if no uses
        // remain.
        UpdateSubTitle();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// 更新子标题显示（剩余次数）
    /// </summary>
    public void UpdateSubTitle()
    {
        // With the subtitle hidden the method returns before SetLock, so the lock is then not
        // driven by the counters.
        if (!showSubTitle)
            return;

        // For functionType None both stay 0, giving "0/0"; such a button is not locked by its count.
        int used = 0;
        int total = 0;

        switch (functionType)
        {
            case TempFunctionType3.Reset:
                used = UpgradeChoicesManager.GetResetUsedCount();
                total = UpgradeChoicesManager.GetResetMaxCount();
                break;
            case TempFunctionType3.Memory:
                used = UpgradeChoicesManager.GetMemoryUsedCount();
                total = UpgradeChoicesManager.GetMemoryMaxCount();
                break;
            case TempFunctionType3.Delete:
                used = UpgradeChoicesManager.GetDeleteUsedCount();
                total = UpgradeChoicesManager.GetDeleteMaxCount();
                break;
        }

        // Shows remaining over total, e.g. used 1 of 3 gives "2/3"; used 3 of 3 gives "0/3" and
        // locks the button below.
        SetSubTitle($"{total - used}/{total}");

        // 当剩余次数为0时，自动锁定按钮
        SetLock(functionType != TempFunctionType3.None && used >= total);
    }

    public void SetSubTitle(string value)
    {
        txtSubTitle.text = value;
    }


    public void SetHighlight(bool value)
    {
        InitData();
        // While locked nothing changes, so any highlight already showing stays as it is.
        if (isLock)
            return;

        // 如果按钮已被选中，始终保持高亮（不受悬停影响）
        if (isSelected)
        {
            // 选中记忆或删除按钮时，highlightBox显示且绿色
            if (functionType == TempFunctionType3.Memory || functionType == TempFunctionType3.Delete)
            {
                highlightImage.gameObject.SetActive(true);
                // An armed Memory or Delete tool tints the highlight green; every other case uses
                // white.
                highlightImage.color = Color.green;
                highlightBox.SetActive(true);
            }
            else
            {
                // 其他功能按钮：保持原有逻辑
                highlightImage.gameObject.SetActive(true);
                highlightImage.color = Color.white;
                highlightBox.SetActive(true);
            }
        }
        else if (value)
        {
            // 悬停时的高亮
            highlightImage.gameObject.SetActive(true);
            highlightImage.color = Color.white;
            highlightBox.SetActive(true);
        }
        else
        {
            // 取消高亮
            highlightImage.gameObject.SetActive(false);
            highlightBox.SetActive(false);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        PerformClick();
    }

    public void PerformClick()
    {
        // A locked button shows the prompt for 2 seconds and skips both the function logic and
        // onClick.
        if (isLock)
        {
            InfoPromptManager.Instance.Show(Singleton<DataSource>.Instance.promptsDatabase.GetData("天赋未解锁").Content, 2f);
            return;
        }

        // 如果是功能类型按钮，执行功能逻辑
        if (functionType != TempFunctionType3.None)
        {
            // Function logic runs before onClick, so listeners see the updated counters and
            // selection.
            HandleFunctionClick();
        }

        // 触发点击事件
        onClick?.Invoke();
    }

    /// <summary>
    /// 处理功能类型按钮的点击
    /// </summary>
    private void HandleFunctionClick()
    {
        switch (functionType)
        {
            case TempFunctionType3.Reset:
                HandleResetClick();
                break;

            case TempFunctionType3.Memory:
            case TempFunctionType3.Delete:
                HandleSelectionModeClick();
                break;
        }
    }

    /// <summary>
    /// 处理重置按钮点击
    /// </summary>
    private void HandleResetClick()
    {
        Debug.Log("Reset clicked");
        // The subtitle and the choice refresh happen only when the manager both allows and accepts
        // the reset.
        if (UpgradeChoicesManager.CanUseReset())
        {
            if (UpgradeChoicesManager.UseReset())
            {
                UpdateSubTitle();
                // 触发刷新事件
                if (UISingleton<UIUpgradeChoices>.Instance != null)
                {
                    UISingleton<UIUpgradeChoices>.Instance.RefreshUpgradeChoices();
                }
            }
        }
    }

    /// <summary>
    /// 处理选择模式按钮点击（记忆/删除）
    /// </summary>
    private void HandleSelectionModeClick()
    {
        Debug.Log("Selection mode clicked");
        Debug.Log($"isSelected click: {isSelected}");

        // 如果当前按钮已经选中，再次点击则取消选择（取消武装状态）
        if (isSelected)
        {
            // 取消当前按钮的选择
            SetSelected(false);
            // 清除 UpgradeChoicesManager 中的选中状态
            UpgradeChoicesManager.ClearSelectedFunction();

            // 通知 UIUpgradeChoices 取消武装，让鼠标恢复正常
            if (UISingleton<UIUpgradeChoices>.Instance != null)
            {
                UISingleton<UIUpgradeChoices>.Instance.OnToolDisarmed();
            }
        }
        else
        {
            // 取消其他所有记录/删除按钮的选择（互斥）
            UpgradeChoicesButton[] allButtons = FindObjectsOfType<UpgradeChoicesButton>();
            foreach (UpgradeChoicesButton otherButton in allButtons)
            {
                otherButton.SetSelected(false);
            }

            // 选中当前按钮（保持选中状态，不需要再次点击）
            SetSelected(true);

            // 保存当前选中的功能类型到 UpgradeChoicesManager（用于升级时判断生效时机）
            UpgradeChoicesManager.SetSelectedFunction((UpgradeChoicesManager.FunctionType)functionType);

            // 通知 UIUpgradeChoices 武装鼠标跟随
            if (UISingleton<UIUpgradeChoices>.Instance != null)
            {
                UISingleton<UIUpgradeChoices>.Instance.OnToolArmed();
            }
        }
    }


    /// <summary>
    /// 设置按钮的选中状态
    /// </summary>
    public void SetSelected(bool selected)
    {
        // Setting the flag before SetHighlight makes it take its selected branch; deselecting
        // passes false and clears the highlight even while the pointer is still over the button.
        isSelected = selected;
        // 选中状态时保持高亮，取消选中时恢复正常状态
        SetHighlight(selected);
    }

    public void ClearHoverVisual()
    {
        // Resets hover tracking so the next real enter passes its guard, and drops the hover
        // highlight unless the button is selected or hover is disabled.
        isPointerHovered = false;

        if (!isSelected && canHover)
        {
            SetHighlight(false);
        }
    }

    public void OnPointerEnterVisualOnly()
    {
        // Visual only: the hover flag, selection and manager state are left alone, unlike
        // OnPointerEnter.
        if (isLock)
            return;

        if (!isSelected && canHover)
        {
            SetHighlight(true);
        }
    }

    public void OnPointerExitVisualOnly()
    {
        if (isLock)
            return;

        if (!isSelected && canHover)
        {
            SetHighlight(false);
        }
    }

    /// <summary>
    /// 鼠标进入时的处理
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (isLock)
            return;

        // A repeated enter while already hovered is ignored.
        if (isPointerHovered)
            return;

        isPointerHovered = true;

        if (UISingleton<UIUpgradeChoices>.Instance != null)
        {
            // The owning UI is told first; then selections on other buttons are dropped.
            UISingleton<UIUpgradeChoices>.Instance.OnToolButtonMouseEnter(this);
        }

        // 取消之前所有按钮的选中状态（除了当前按钮）
        UpgradeChoicesButton[] allButtons = FindObjectsOfType<UpgradeChoicesButton>();
        foreach (UpgradeChoicesButton otherButton in allButtons)
        {
            // Hovering another button disarms any selected tool and clears the manager's
            // selection, once for each selected button found.
            if (otherButton != this && otherButton.isSelected)
            {
                otherButton.SetSelected(false);
                UpgradeChoicesManager.ClearSelectedFunction();
            }
        }

        // 如果未选中且允许悬停，显示悬停效果
        if (!isSelected && canHover)
        {
            SetHighlight(true);
        }
    }

    /// <summary>
    /// 鼠标离开时的处理
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        if (isLock)
            return;

        // An exit without a matching enter does nothing.
        if (!isPointerHovered)
            return;

        isPointerHovered = false;

        // 如果未选中且允许悬停，恢复正常状态
        if (!isSelected && canHover)
        {
            SetHighlight(false);
        }
    }
}
