/*
 * Keeps a TextMeshPro's text and font in step with the current language: it subscribes to the font
 * and language events while enabled, applies both at once on enable and unsubscribes on disable.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshPro))]
public class LocalizedTextMeshPro : MonoBehaviour
{
    private TextMeshPro tmpText;

    [Header("是否是读取的数据")]
    public bool isLoaderData;

    [Header("内容")]
    public LocalizedText content;

    void Awake()
    {
        // Awake runs before the first OnEnable, so the handlers called there already have the
        // component.
        tmpText = GetComponent<TextMeshPro>();
    }
    private void OnEnable()
    {
        EventBus.AddFontChangeEvent(OnChangeFont);
        EventBus.AddLanugeChangeEvent(UpdateText);
        OnChangeFont();
        UpdateText();
    }
    private void OnDisable()
    {
        EventBus.RemoveFontChangeEvent(OnChangeFont);
        EventBus.RemoveLanugeChangeEvent(UpdateText);
    }
    void OnChangeFont()
    {
        if (tmpText == null) return;

        var (font, tmpro) = LanguageManager.GetCurrentFont(AudioSave.Data.isPixelFont);

        if (font != null)
        {
            tmpText.font = font;
            // Materials whose name contains OutLine take the second material from GetCurrentFont;
            // all others reset to the new font's default material.
            if (tmpText.fontSharedMaterial != null && tmpText.fontSharedMaterial.name.Contains("OutLine"))
            {
                tmpText.fontSharedMaterial = tmpro;
            }else
            {
                tmpText.fontSharedMaterial = font.material;
            }

        }
    }
    public void UpdateText()
    {
        // With isLoaderData set, the text is left to other code, though font changes still apply.
        if (!isLoaderData && tmpText != null && content != null)
        {
            tmpText.text = content.GetText();
        }
    }

    /// <summary>
    /// 动态设置字体
    /// </summary>
    public void SetFont(TMP_FontAsset newFont)
    {
        if (newFont != null && tmpText != null)
        {
            tmpText.font = newFont;
        }
    }

}
