/*
 * Does the same syncing as the TextMeshPro variant, but for a legacy UI Text. It fetches a legacy
 * Font through LanguageManager.GetCurrentUnityFont, which loads fonts on demand, and sets the text
 * from its LocalizedText content unless isLoaderData is set.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LocalizedTextPro : MonoBehaviour
{
    Text tmpText;

    [Header("是否是读取的数据")]
    public bool isLoaderData = false;

    [Header("内容")]
    public LocalizedText content;

    [Header("配置")] 
    [SerializeField]
    private bool forcePixelFont;
    void Awake()
    {
        tmpText = GetComponent<Text>();
    }

    void OnEnable()
    {
        EventBus.AddFontChangeEvent(OnChangeFont);
        EventBus.AddLanugeChangeEvent(UpdateText);
        ApplyCurrentFont();
        UpdateText();
    }

    void OnDisable()
    {
        EventBus.RemoveFontChangeEvent(OnChangeFont);
        EventBus.RemoveLanugeChangeEvent(UpdateText);
    }
    
    
    /// <summary>
    /// Public entry for reapplying the current font outside the font event.
    /// </summary>
    public void ApplyCurrentFont()
    {
        OnChangeFont();
    }

    void OnChangeFont()
    {
        if (tmpText == null)
        {
            return;
        }

        // A null font, from a missing resource, leaves the existing font in place.
        var newFont = LanguageManager.GetCurrentUnityFont(forcePixelFont || AudioSave.Data.isPixelFont);
        if (newFont != null)
        {
            SetFont(newFont);
        }
    }

    /// <summary>
    /// 更新文本内容
    /// </summary>
    public void UpdateText()
    {
        if (isLoaderData)
        {
            return;
        }

        if (tmpText && content != null)
        {
            tmpText.text = content.GetText();
        }
    }
    
    /// <summary>
    /// 动态修改字体
    /// </summary>
    /// <param name="newFont"></param>
    public void SetFont(Font newFont)
    {
        if (newFont != null && tmpText != null)
        {
            tmpText.font = newFont;
        }
    }
    
    
    
}
