/*
 * Holds one serialized string per supported language and returns the one for the language
 * LanguageManager reports, falling back when a translation is empty.
 */
using Steamworks;
using TMPro;
using UnityEngine;

/// <summary>
/// 本地化文本容器，存储多语言文本内容
/// </summary>
[System.Serializable]
public class LocalizedText
{
    [TextArea(3, 10)]
    public string chinese;
    [TextArea(3, 10)]
    public string english;
    [TextArea(3, 10)]
    public string russian;
    [TextArea(3, 10)]
    public string japanese;
    [TextArea(3, 10)]
    public string german;
    [TextArea(3, 10)]
    public string french;
    [TextArea(3, 10)]
    public string korean;
    [TextArea(3, 10)]
    public string italian;
    [TextArea(3, 10)]
    public string spanish;
    [TextArea(3, 10)]
    public string portuguese;
    [TextArea(3, 10)]
    public string chineseTraditional;

    /// <summary>
    /// 根据当前游戏语言返回对应的文本
    /// </summary>
    public string GetText()
    {
        switch (LanguageManager.GetLanguage())
        {
            // Each language falls back to English when its own entry is null or empty; English
            // itself has no fallback, so an empty English entry yields empty or null.
            case LanguageManager.Language.Chinese: return string.IsNullOrEmpty(chinese) ? english : chinese;
            case LanguageManager.Language.Russian: return string.IsNullOrEmpty(russian) ? english : russian;
            case LanguageManager.Language.Japanese: return string.IsNullOrEmpty(japanese) ? english : japanese;
            case LanguageManager.Language.German: return string.IsNullOrEmpty(german) ? english : german;
            case LanguageManager.Language.French: return string.IsNullOrEmpty(french) ? english : french;
            case LanguageManager.Language.Korean: return string.IsNullOrEmpty(korean) ? english : korean;
            case LanguageManager.Language.Italian: return string.IsNullOrEmpty(italian) ? english : italian;
            case LanguageManager.Language.Spanish: return string.IsNullOrEmpty(spanish) ? english : spanish;
            case LanguageManager.Language.Portuguese: return string.IsNullOrEmpty(portuguese) ? english : portuguese;
            case LanguageManager.Language.ChineseTraditional: 
                // Traditional Chinese falls back twice: first to simplified Chinese, then to
                // English.
                return string.IsNullOrEmpty(chineseTraditional) 
                    ? (string.IsNullOrEmpty(chinese) ? english : chinese)
                    : chineseTraditional;
            // English and any language without its own case land here.
            default: return english;
        }
    }
    public string GetId()
    {
        // The simplified Chinese text doubles as the identifier, so two entries with the same
        // Chinese text share an id, and editing that text changes the id.
        return chinese;
    }
}
