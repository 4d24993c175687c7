/*
 * Keeps the game's current language and its fonts in static state. InitData builds a registry of
 * Resources paths for each language and reads the saved language. When none is saved, it picks one
 * from the system language, then calls SetLanguage. SetLanguage loads the TMP font assets, their
 * outline materials and matching legacy Fonts, passes the language name to the guide manager or
 * Fungus localization, saves it, and raises the language and font events that text components
 * listen to. Readers get fonts through GetCurrentFont, or through GetCurrentUnityFont, which loads
 * them on demand if nothing has been loaded yet.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Fungus;
using TMPro;

/// <summary>
/// 语言管理工具
/// </summary>
public class LanguageManager : MonoBehaviour
{
    /// <summary>
    /// None marks that no language has been chosen yet; for every other member, SetLanguage passes
    /// its name, via ToString, to the dialogue localization as the language code.
    /// </summary>
    [Serializable]
    public enum Language
    {
        None = -1,
        Chinese = 0,
        English = 1,
        Russian = 2, 
        Japanese = 3, 
        German = 4, 
        French = 5,
        Korean = 6,  
        Italian = 7, 
        Spanish = 8, 
        Portuguese = 9,
        ChineseTraditional = 10
    }
    
    // 使用 static 声明，确保全局唯一内存实例，不会被随意覆盖
    public static TMP_FontAsset CurrentDefaultFont { get; private set; }
    /// <summary>
    /// These are set only by LoadFontsForLanguage and stay null until the first load;
    /// Resources.Load also leaves a property null when nothing exists at its path.
    /// </summary>
    public static TMP_FontAsset CurrentPixelFont { get; private set; }
    public static Material CurrentDefaultFontMat { get; private set; }
    public static Material CurrentPixelFontMat { get; private set; }
    
    /// <summary>
    /// Legacy Unity Font counterparts for UI Text, taken from the TMP asset's source font or loaded
    /// from the same path by LoadUnityFont.
    /// </summary>
    private static Font currentDefaultUnityFont;
    private static Font currentPixelUnityFont;

    /// <summary>
    /// Stays None until InitData reads the save or EnsureFontsLoaded picks a fallback; SetLanguage
    /// overwrites it.
    /// </summary>
    private static Language currentLanguage = Language.None;
    
    // --- 配置结构体 ---
    private struct FontPathConfig
    {
        /// <summary>
        /// Resources-relative paths without file extension, as Resources.Load expects; the two
        /// material paths point at the outline variants.
        /// </summary>
        public string defaultFontPath;
        public string pixelFontPath;
        public string defaultMatPath;
        public string pixelMatPath;
    
        public FontPathConfig(string font, string pixel, string mat, string pixelMat)
        {
            defaultFontPath = font; pixelFontPath = pixel; defaultMatPath = mat; pixelMatPath = pixelMat;
        }
    }

    // 静态注册表，避免 switch-case 爆炸
    private static Dictionary<Language, FontPathConfig> fontPathRegistry;

    /// <summary>
    /// 游戏启动/语言包加载时调用
    /// </summary>
    public static void InitData()
    {
        // 初始化配置注册表
        SetupFontRegistry();
        
        // 初始化语言数据
        InitializeLanguageData();
        
        // 默认存档语言或系统语言
        if (currentLanguage != Language.None)
        {
            SetLanguage(currentLanguage);
        }
        else
        {
            SetLanguage(GetSystemLanguageDefault());
        }
    }

    /// <summary>
    /// 配置所有语言的路径 (在这里修改语言配置，无需改动逻辑代码)
    /// </summary>
    private static void SetupFontRegistry()
    {
        // A new dictionary is built on every call, so calling this again is harmless, but adding
        // the same language twice within one call would throw because Dictionary.Add rejects
        // duplicate keys.
        fontPathRegistry = new Dictionary<Language, FontPathConfig>();

        // 简体中文
        fontPathRegistry.Add(Language.Chinese, new FontPathConfig(
            "Fonts/CN/DefaultFont", "Fonts/CN/PixelFont", 
            "Fonts/CN/DefaultFontOutLine", "Fonts/CN/PixelFontOutLine")
        );
        
        // 繁体中文
        fontPathRegistry.Add(Language.ChineseTraditional, new FontPathConfig(
            "Fonts/TW/DefaultFont_TW", "Fonts/TW/PixelFont_TW", 
            "Fonts/TW/DefaultFontOutLine_TW", "Fonts/TW/PixelFontOutLine_TW")
        );

        // 日文
        fontPathRegistry.Add(Language.Japanese, new FontPathConfig(
            "Fonts/JA/DefaultFont_JA", "Fonts/JA/PixelFont_JA", 
            "Fonts/JA/DefaultFontOutLine_JA", "Fonts/JA/PixelFontOutLine_JA")
        );

        // 韩文
        fontPathRegistry.Add(Language.Korean, new FontPathConfig(
            "Fonts/KR/DefaultFont_KR", "Fonts/KR/PixelFont_KR", 
            "Fonts/KR/DefaultFontOutLine_KR", "Fonts/KR/PixelFontOutLine_KR")
        );

        // 西欧字体 (西/法/德/俄/葡/意)
        // 这些语言通常使用同一套支持拉丁字母的字体
        FontPathConfig westernConfig = new FontPathConfig(
            "Fonts/Western/DefaultFont_Western", "Fonts/Western/PixelFont_Western", 
            "Fonts/Western/DefaultFontOutLine_Western", "Fonts/Western/PixelFontOutLine_Western"
        );
        
        // English uses these simplified Chinese paths rather than the western set, so English text
        // renders with the Chinese fonts and materials.
        FontPathConfig cnConfig = new FontPathConfig(
           "Fonts/CN/DefaultFont", "Fonts/CN/PixelFont", 
           "Fonts/CN/DefaultFontOutLine", "Fonts/CN/PixelFontOutLine"
        );

        fontPathRegistry.Add(Language.English, cnConfig);
        // The six European languages share one config; being a struct, it is copied into each
        // entry.
        fontPathRegistry.Add(Language.Russian, westernConfig);
        fontPathRegistry.Add(Language.German, westernConfig);
        fontPathRegistry.Add(Language.French, westernConfig);
        fontPathRegistry.Add(Language.Italian, westernConfig);
        fontPathRegistry.Add(Language.Spanish, westernConfig);
        fontPathRegistry.Add(Language.Portuguese, westernConfig);
    }
    
    /// <summary>
    /// 加载字体资源的核心逻辑
    /// </summary>
    private static void LoadFontsForLanguage(Language language)
    {
        // 确保注册表存在
        if (fontPathRegistry == null) SetupFontRegistry();

        // 1. 卸载旧资源
        // 切换语言时触发，清理不再使用的贴图内存
        // 评估：字体资源（尤其是中日韩等复杂字符集）的贴图非常大。若仅靠 C# 垃圾回收，内存释放存在延迟；
        // 调用此方法可强行触发 Unity 资源清理，防止内存占用过高。
        // 安全性：UnloadUnusedAssets 只卸载引擎确认“未被引用”的资源，不会导致 MissingReferenceException。
        if (CurrentDefaultFont != null)
        {
            // Skipped on the first load because no font is set yet, so only a later switch
            // triggers the cleanup.
            Resources.UnloadUnusedAssets();
        }

        // 2. 加载配置化字体
        if (fontPathRegistry.TryGetValue(language, out var config))
        {
            // All four assets for the language are loaded by path; a missing asset leaves its
            // property null without an error here.
            CurrentDefaultFont = Resources.Load<TMP_FontAsset>(config.defaultFontPath);
            CurrentPixelFont = Resources.Load<TMP_FontAsset>(config.pixelFontPath);
            CurrentDefaultFontMat = Resources.Load<Material>(config.defaultMatPath);
            CurrentPixelFontMat = Resources.Load<Material>(config.pixelMatPath);
            
            // Legacy fonts are derived after the TMP assets because LoadUnityFont first tries each
            // TMP asset's source font file.
            currentDefaultUnityFont = LoadUnityFont(config.defaultFontPath, CurrentDefaultFont);
            currentPixelUnityFont = LoadUnityFont(config.pixelFontPath, CurrentPixelFont);
            
            Debug.Log($"CurrentDefaultFont:{CurrentDefaultFont} {config.defaultFontPath}");
            // Returning here leaves the English fallback below for unregistered languages only.
            return;
        }

        // 未找到配置时降级到英语
        Debug.LogError($"[LanguageManager] 未找到语言 {language} 的字体配置，将降级使用英语字体！");
        // This recurses once at most, because SetupFontRegistry always registers English. A value
        // such as None therefore loads English fonts, while currentLanguage keeps whatever value
        // it already had.
        LoadFontsForLanguage(Language.English);
    }
    
    private static void InitializeLanguageData()
    {
        // Reads AppData.saveData without a null check, so InitData needs the save loaded first;
        // EnsureFontsLoaded does check it.
        currentLanguage = AppData.saveData.currentLanguage;
    }

    /// <summary>
    /// Maps the operating system language to a supported one: all three Chinese variants map to
    /// simplified Chinese, and English or any unlisted language maps to English. For example, a
    /// system set to ChineseTraditional starts in Chinese, not ChineseTraditional.
    /// </summary>
    private static Language GetSystemLanguageDefault()
    {
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Russian: return Language.Russian;
            case SystemLanguage.Japanese: return Language.Japanese;
            case SystemLanguage.Korean: return Language.Korean;
            case SystemLanguage.German: return Language.German;
            case SystemLanguage.French: return Language.French;
            case SystemLanguage.Italian: return Language.Italian;
            case SystemLanguage.Spanish: return Language.Spanish;
            case SystemLanguage.Portuguese: return Language.Portuguese;
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.ChineseTraditional: return Language.Chinese;
            default: return Language.English;
        }
    }

    /// <summary>
    /// 切换语言的主入口
    /// </summary>
    public static void SetLanguage(Language language)
    {
        // Set before loading and notifying so that GetLanguage already returns the new value
        // inside the event handlers.
        currentLanguage = language;
        
        // 触发字体加载
        LoadFontsForLanguage(language);

        // 触发 Fungus 对话系统的语言刷新
        ApplyFungusLanguage(language.ToString());
        
        // 持久化存档
        AppData.saveData.currentLanguage = currentLanguage;
        // Saved on every call, including a call that re-applies the same language, as InitData
        // does.
        AppData.SaveData();
        
        // 触发全局语言/字体更新事件
        EventBus.LanugeChanged();
        // The language event fires before the font event, so listeners update text first and fonts
        // second.
        EventBus.FontChanged();
        
        Debug.Log($"[LanguageManager] 语言已切换至: {language}");
    }

    public static Language GetLanguage()
    {
        return currentLanguage;
    }
    
    /// <summary>
    /// 获取当前语言环境下的 TMP 字体和材质
    /// </summary>
    /// <param name="isPixel">是否请求像素/特定风格字体</param>
    public static (TMP_FontAsset,Material) GetCurrentFont(bool isPixel)
    {
        // Unlike GetCurrentUnityFont, this does not load on demand, so both values are null before
        // InitData or another load has run.
        return isPixel ? (CurrentPixelFont, CurrentPixelFontMat) : (CurrentDefaultFont,CurrentDefaultFontMat);
    }

    /// <summary>
    /// 获取当前语言环境下的传统 Unity Font
    /// </summary>
    public static Font GetCurrentUnityFont(bool isPixel)
    {
        // Loads lazily so legacy Text components enabled before InitData still get a font.
        EnsureFontsLoaded();
        return isPixel ? currentPixelUnityFont : currentDefaultUnityFont;
    }

    /// <summary>
    /// 防止外界在 InitData 初始化之前就抢跑调用字体，导致读不到 null 的兜底机制
    /// </summary>
    private static void EnsureFontsLoaded()
    {
        // Nothing more to do once both legacy fonts exist.
        if (currentDefaultUnityFont != null && currentPixelUnityFont != null) return;
        if (fontPathRegistry == null) SetupFontRegistry();
        if (currentLanguage == Language.None)
        {
            // Without a saved choice this falls back to Chinese, unlike InitData, which uses the
            // system language; the choice is neither saved nor announced through events.
            currentLanguage = (AppData.saveData != null && AppData.saveData.currentLanguage != Language.None) ? AppData.saveData.currentLanguage : Language.Chinese;
        }
        
        // When the TMP assets are already loaded, only the missing legacy fonts are filled in,
        // which avoids a full reload and asset unload.
        if (CurrentDefaultFont != null && CurrentPixelFont != null)
        {
            if (fontPathRegistry.TryGetValue(currentLanguage, out var config))
            {
                if (currentDefaultUnityFont == null) currentDefaultUnityFont = LoadUnityFont(config.defaultFontPath, CurrentDefaultFont);
                if (currentPixelUnityFont == null) currentPixelUnityFont = LoadUnityFont(config.pixelFontPath, CurrentPixelFont);
            }
        }
        else
        {
            // Otherwise a full load runs for the current language, which also sets the TMP
            // properties.
            LoadFontsForLanguage(currentLanguage);
        }
    }

    /// <summary>
    /// Prefers the Font embedded as the TMP asset's source font file; otherwise it tries a Font
    /// resource at the TMP asset's path, and returns null with a warning when both are absent.
    /// </summary>
    private static Font LoadUnityFont(string resourcePath, TMP_FontAsset tmpFont)
    {
        if (tmpFont != null && tmpFont.sourceFontFile != null) return tmpFont.sourceFontFile;
        Font font = Resources.Load<Font>(resourcePath);
        if (font != null) return font;
        Debug.LogWarning($"[LanguageManager] 无法加载 Unity Font: {resourcePath}");
        return null;
    }

    /// <summary>
    /// 通知对话系统刷新
    /// </summary>
    public static void ApplyFungusLanguage(string languageCode)
    {
        // The guide manager takes the language code when it is present; only without it is a
        // Fungus Localization searched for in the scene, and with neither, nothing is applied.
        if (UISingleton<GuideManager>.Instance != null)
        {
            UISingleton<GuideManager>.Instance.SetLanuge(languageCode);
        }
        else
        {
            var loc = FindObjectOfType<Localization>();
            // The code is the enum name, for example ChineseTraditional, passed with the second
            // argument set to true.
            if (loc != null) loc.SetActiveLanguage(languageCode, true);
        }
    }
}
