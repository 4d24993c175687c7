/*
 * Drives a gamepad settings box that shows whether a gamepad is connected and switches between a
 * preview panel and a settings panel. On Awake it fills any unassigned serialized references by
 * looking up children by name. It then wires the two tab toggles to SelectSubTab and applies the
 * starting tab. SelectSubTab is the single path for tab changes: it updates panel visibility and
 * toggle states, raises OnSubTabChanged on a real change, and scrolls settings to the top. While
 * the object is enabled, device and language changes refresh the status label. Static helpers
 * locate the settings content and individual rows by transform path.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// 手柄设置盒。状态（连接提示）+ 子 Tab（预览 / 设置）。
/// </summary>
[DefaultExecutionOrder(-10)]
public class UISettingControllerBox : MonoBehaviour
{
    /// <summary>预览
    public const int   SubTabPreview   = 0;
    /// <summary>设置
    public const int   SubTabSettings  = 1;
    /// <summary>子 Tab 容器名（Toggle 预制体内）
    public const string SubTabBarName  = "SubTabBar";
    /// <summary>预览面板名
    public const string PreviewPanelName  = "PreviewPanel";
    /// <summary>设置面板名
    public const string SettingsPanelName = "SettingsPanel";
    /// <summary>设置内容区路径（相对本物体）
    public const string SettingsScrollPath   = "SettingsScroll";
    /// <summary>设置内容区路径（相对本物体）
    public const string SettingsContentPath  = "SettingsPanel/SettingsScroll/Viewport/Content";

    /// <summary>
    /// If this is left empty, it is looked up by the child name "StatusText". If it is still null,
    /// Refresh does nothing.
    /// </summary>
    [Header("状态（连接提示）")]
    [SerializeField] private TMP_Text StatusText;
    /// <summary>
    /// These are optional. When either is null, GetStatusText falls back to fixed strings picked by
    /// the current language.
    /// </summary>
    [SerializeField] private LocalizedText connectedStatus;
    [SerializeField] private LocalizedText disconnectedStatus;

    [Header("子 Tab（可在预制体中拖入，留空则按名称查找）")]
    [SerializeField] private Toggle tabPreview;
    [SerializeField] private Toggle tabSettings;
    [SerializeField] private GameObject previewPanel;
    [SerializeField] private GameObject settingsPanel;
    [SerializeField] private ScrollRect settingsScroll;

    private ToggleGroup _tabGroup;
    /// <summary>
    /// Awake applies this starting value, so the preview panel is shown first.
    /// </summary>
    private int _subTabIndex = SubTabPreview;

    private static readonly string[] SettingRowNames = new[]
    {
        "MoveStickSensitivity",
        "UiCursorSensitivity",
        "StickDeadzone",
        "GamepadRumble",
        "GamepadRumbleIntensity",
        "BagItemAutoSnap",
        "BagItemSnapRightStick"
    };

    /// <summary>
    /// 连接状态文字颜色
    /// </summary>
    private static readonly Color ConnectedColor = new Color(0.18f, 0.8f, 0.44f);
    /// <summary>
    /// 未连接状态文字颜色
    /// </summary>
    private static readonly Color DisconnectedColor = new Color(0.55f, 0.55f, 0.55f);

    public int CurrentSubTabIndex => _subTabIndex;

    /// <summary>
    /// 设置内容区 ScrollRect（可能为空）
    /// </summary>
    public ScrollRect SettingsScroll => settingsScroll;

    /// <summary>
    /// The handler receives the new index. This is not raised during Awake, because the index there
    /// does not change.
    /// </summary>
    public event Action<int> OnSubTabChanged;

    /// <summary>
    /// Returns null when the root is null or the nested path does not exist under it.
    /// </summary>
    public static Transform GetSettingsContent(Transform controllerRoot)
    {
        if (controllerRoot == null)
        {
            return null;
        }

        return controllerRoot.Find(SettingsContentPath);
    }

    /// <summary>
    /// 查找设置行；
    /// </summary>
    public static Transform FindSettingRow(Transform controllerRoot, string rowName)
    {
        if (controllerRoot == null)
        {
            return null;
        }

        var content = GetSettingsContent(controllerRoot);
        if (content != null)
        {
            var inContent = content.Find(rowName);
            if (inContent != null)
            {
                return inContent;
            }
        }

        // Falls back to a direct child of the root when the content area is missing or does not
        // contain the row.
        return controllerRoot.Find(rowName);
    }

    public void SelectSubTab(int index)
    {
        // Out-of-range input is pulled to the nearest tab, e.g. 5 becomes 1 and -3 becomes 0.
        index = Mathf.Clamp(index, SubTabPreview, SubTabSettings);
        bool changed = _subTabIndex != index;
        _subTabIndex = index;

        ApplySubTabVisibility();
        // Uses SetIsOnWithoutNotify so the toggle listeners do not call SelectSubTab again and
        // recurse.
        SyncSubTabToggles();

        // Visibility and toggles are refreshed every call, but the event only fires when the index
        // actually differs.
        if (changed)
        {
            OnSubTabChanged?.Invoke(_subTabIndex);
        }

        if (_subTabIndex == SubTabSettings && settingsScroll != null)
        {
            // A vertical normalized position of 1 is the top of the ScrollRect, so opening
            // Settings always starts at the first row.
            settingsScroll.verticalNormalizedPosition = 1f;
        }
    }

    private void Awake()
    {
        ResolveReferences();
        WireSubTabToggles();
        // References must be resolved before wiring, because wiring and visibility only act on
        // non-null fields.
        SelectSubTab(_subTabIndex);
    }

    private void ResolveReferences()
    {
        var bar = transform.Find(SubTabBarName);
        if (bar != null)
        {
            _tabGroup = bar.GetComponent<ToggleGroup>();
            if (tabPreview == null)
            {
                tabPreview = bar.Find("TabPreview")?.GetComponent<Toggle>();
            }

            if (tabSettings == null)
            {
                tabSettings = bar.Find("TabSettings")?.GetComponent<Toggle>();
            }
        }

        if (previewPanel == null)
        {
            previewPanel = transform.Find(PreviewPanelName)?.gameObject;
        }

        if (settingsPanel == null)
        {
            settingsPanel = transform.Find(SettingsPanelName)?.gameObject;
        }

        if (settingsScroll == null)
        {
            var scroll = transform.Find("SettingsPanel/SettingsScroll");
            if (scroll != null)
            {
                settingsScroll = scroll.GetComponent<ScrollRect>();
            }
        }

        if (StatusText == null)
        {
            // Passing true also searches inactive children; the first text named "StatusText" is
            // used.
            var texts = GetComponentsInChildren<TMP_Text>(true);
            for (int i = 0; i < texts.Length; i++)
            {
                if (texts[i].gameObject.name == "StatusText")
                {
                    StatusText = texts[i];
                    break;
                }
            }
        }
    }

    private void WireSubTabToggles()
    {
        if (tabPreview != null)
        {
            // Clears runtime listeners first so that wiring again does not stack duplicate
            // SelectSubTab calls.
            tabPreview.onValueChanged.RemoveAllListeners();
            tabPreview.onValueChanged.AddListener(on =>
            {
                // Only the switch-on acts; the matching switch-off of the other toggle is ignored.
                if (on) SelectSubTab(SubTabPreview);
            });
        }

        if (tabSettings != null)
        {
            tabSettings.onValueChanged.RemoveAllListeners();
            tabSettings.onValueChanged.AddListener(on =>
            {
                if (on) SelectSubTab(SubTabSettings);
            });
        }
    }

    private void ApplySubTabVisibility()
    {
        // Exactly one panel is active at a time: the preview panel for index 0 and the settings
        // panel otherwise.
        bool showPreview = _subTabIndex == SubTabPreview;

        if (previewPanel != null) previewPanel.SetActive(showPreview);
        if (settingsPanel != null) settingsPanel.SetActive(!showPreview);
    }

    private void SyncSubTabToggles()
    {
        if (tabPreview != null) tabPreview.SetIsOnWithoutNotify(_subTabIndex == SubTabPreview);
        if (tabSettings != null) tabSettings.SetIsOnWithoutNotify(_subTabIndex == SubTabSettings);
    }

    private void OnEnable()
    {
        // These subscriptions are paired with OnDisable, so a disabled box receives no device or
        // language callbacks.
        InputSystem.onDeviceChange += OnDeviceChange;
        EventBus.AddLanugeChangeEvent(Refresh);
        // Refreshes immediately so the label is correct as soon as the box appears, not only after
        // the next device change.
        Refresh();

        if (settingsScroll != null)
        {
            settingsScroll.verticalNormalizedPosition = 1f;
        }
    }

    private void OnDisable()
    {
        InputSystem.onDeviceChange -= OnDeviceChange;
        EventBus.RemoveLanugeChangeEvent(Refresh);
    }

    private void OnDeviceChange(InputDevice device, InputDeviceChange change)
    {
        // Ignores keyboard, mouse and other non-gamepad device changes.
        if (device is Gamepad)
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        if (StatusText == null) return;

        bool connected = IsGamepadConnected();
        StatusText.text = connected
            ? GetStatusText(connectedStatus, "Link", "Connected")
            : GetStatusText(disconnectedStatus, "Unlink", "Disconnected");
        StatusText.color = connected ? ConnectedColor : DisconnectedColor;
    }

    private static string GetStatusText(LocalizedText localized, string chineseFallback, string englishFallback)
    {
        if (localized != null)
        {
            return localized.GetText();
        }

        // Only Chinese gets the first fallback; every other language uses the English string.
        return LanguageManager.GetLanguage() == LanguageManager.Language.Chinese ? chineseFallback : englishFallback;
    }

    private static bool IsGamepadConnected()
    {
        foreach (var device in InputSystem.devices)
        {
            // A gamepad that is present but disabled counts as not connected.
            if (device is Gamepad && device.enabled) return true;
        }
        return false;
    }
}

/// <summary>
/// Plain data record pairing one setting row's transform with its type and the toggle, slider or
/// dropdown it may use.
/// </summary>
public class UISettingItem
{
    public Transform rowTransform;
    public UISettingItemType itemType;
    public Toggle toggle;
    public Slider slider;
    public TMP_Dropdown dropdown;
    /// <summary>
    /// Defaults to 0.05 per slider step unless a creator overrides it.
    /// </summary>
    public float sliderStep = 0.05f;
}
