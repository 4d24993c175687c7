/*
 * Keeps the TextMeshPro fonts on this settings panel in step with the pixel-font flag in
 * AudioSave.Data. Awake loads both font assets from Resources. OnEnable subscribes to the EventBus
 * font event and applies the font at once. Update reapplies whenever the flag differs from the
 * last value seen. Applying either updates every TMP_Text under this object, or only this object's
 * own text and dropdown.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// 挂到“设置界面”的总物体上，监听字体设置变化并统一切换该界面文本字体。
/// </summary>
public class UISettingFontChange : MonoBehaviour
{
    private const string PixelFontPath = "Fonts/PixelFont Setting";
    private const string DefaultFontPath = "Fonts/DefaultFont Setting";

    [SerializeField] private bool includeChildren = true;

    private TMP_FontAsset _pixelFont;
    private TMP_FontAsset _defaultFont;
    private bool _lastIsPixelFont;

    private void Awake()
    {
        _pixelFont = Resources.Load<TMP_FontAsset>(PixelFontPath);
        _defaultFont = Resources.Load<TMP_FontAsset>(DefaultFontPath);
        _lastIsPixelFont = AudioSave.Data.isPixelFont;
    }

    private void OnEnable()
    {
        EventBus.AddFontChangeEvent(RefreshFontBySetting);
        RefreshFontBySetting();
    }

    private void OnDisable()
    {
        EventBus.RemoveFontChangeEvent(RefreshFontBySetting);
    }

    private void Update()
    {
        // 兜底：即使某些路径未广播事件，也能在运行时检测变化并刷新。
        if (AudioSave.Data.isPixelFont != _lastIsPixelFont)
        {
            RefreshFontBySetting();
        }
    }

    private void RefreshFontBySetting()
    {
        var isPixel = AudioSave.Data.isPixelFont;
        // Recorded before the null check, so a missing asset does not make Update retry every
        // frame.
        _lastIsPixelFont = isPixel;
        var targetFont = isPixel ? _pixelFont : _defaultFont;
        // If the chosen asset failed to load, texts keep their current font.
        if (targetFont == null)
            return;

        if (includeChildren)
        {
            // Passing true includes inactive children, so hidden panels switch too.
            var allTexts = GetComponentsInChildren<TMP_Text>(true);
            for (int i = 0; i < allTexts.Length; i++)
            {
                if (allTexts[i] != null)
                    allTexts[i].font = targetFont;
            }
            // This return skips the dropdown step; dropdown texts change only if they sit under
            // this object.
            return;
        }

        var selfText = GetComponent<TMP_Text>();
        if (selfText != null)
            selfText.font = targetFont;
        
        var selfDropdown = GetComponent<TMP_Dropdown>();
        if (selfDropdown != null)
            ApplyDropdownFont(selfDropdown, targetFont);
    }

    /// <summary>
    /// Sets only the caption and item template texts, either of which may be unassigned.
    /// </summary>
    private static void ApplyDropdownFont(TMP_Dropdown dropdown, TMP_FontAsset font)
    {
        if (dropdown == null || font == null)
            return;
        if (dropdown.captionText != null)
            dropdown.captionText.font = font;
        if (dropdown.itemText != null)
            dropdown.itemText.font = font;
    }
}
