/*
 * Keeps a TextMeshProUGUI in step with the current language and font. On enable it subscribes to
 * the EventBus font and language events and applies both at once; on disable it unsubscribes. Text
 * comes from the LocalizedText content unless isLoaderData marks it as set by other code.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// 所有文本组件添加这个组件实现实时多语言
/// </summary>
[RequireComponent(typeof(TextMeshProUGUI))]
public class LocalizedTextMeshProGui : MonoBehaviour
{
    TextMeshProUGUI tmpText;

    [Header("是否是读取的数据")]
    public bool isLoaderData = false;

    [Header("内容")]
    public LocalizedText content;

    [Header("配置")] 
    [SerializeField]
    private bool forcePixelFont;
    void Awake()
    {
        tmpText = GetComponent<TextMeshProUGUI>();
    }

    void OnEnable()
    {
        EventBus.AddFontChangeEvent(OnChangeFont);
        EventBus.AddLanugeChangeEvent(UpdateText);
        OnChangeFont();
        UpdateText();
    }

    void OnDisable()
    {
        EventBus.RemoveFontChangeEvent(OnChangeFont);
        EventBus.RemoveLanugeChangeEvent(UpdateText);
    }

    void OnChangeFont()
    {
        if (tmpText == null)
        {
            return;
        }
        // The pixel font is used when this component forces it or when the global pixel-font
        // setting is on.
        var current = LanguageManager.GetCurrentFont(forcePixelFont || AudioSave.Data.isPixelFont);
        var newFont = current.Item1;
        if (newFont != null)
        {
            tmpText.font = newFont;
            // An outline material is recognised by name: a material named, for example,
            // DefaultFontOutLine is swapped for the language's outline material, and any other
            // material for the new font's default material.
            if (tmpText.fontSharedMaterial != null && tmpText.fontSharedMaterial.name.Contains("OutLine"))
            {
                tmpText.fontSharedMaterial = current.Item2;
            }
            else
            {
                tmpText.fontSharedMaterial = newFont.material;
            }
        }
    }

    /// <summary>
    /// 更新文本内容
    /// </summary>
    public void UpdateText()
    {
        if (!tmpText || content == null)
        {
            return;
        }


        if (isLoaderData)
        {
            return;

        }

        tmpText.text = content.GetText();
    }
    
    /// <summary>
    /// 动态修改字体
    /// </summary>
    /// <param name="newFont"></param>
    public void SetFont(TMP_FontAsset newFont)
    {
        if (newFont != null && tmpText != null)
        {
            // Only the font changes, not the material, and the next font event replaces it with
            // the language font.
            tmpText.font = newFont;
        }
    }
    
    
    
}
