/*
 * Shows one transient text prompt on a CanvasGroup: it fades in, drifts upward by upOffset over
 * the display duration, then fades out. A single instance survives scene loads, and Show restarts
 * the sequence if one is already running. Timing uses unscaled delta time, so prompts still
 * animate while the game is paused.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class InfoPromptManager : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private CanvasGroup canvasGroup;  // 用来做淡入淡出
    [SerializeField] private TextMeshProUGUI messageText; // 显示文字的组件

    [Header("Settings")]
    [SerializeField] private float fadeDuration = 0.3f; // 淡入/淡出 时间
    [SerializeField] private Vector3 upOffset = new Vector3(0, 50f, 0); // 向上偏移量

    private Coroutine _currentRoutine;

    // 单例引用
    public static InfoPromptManager Instance { get; private set; }

    private void Awake()
    {
        // A second instance destroys itself, so the first one loaded stays the Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        
        // 初始隐藏
        canvasGroup.alpha = 0;
    }

    /// <summary>
    /// 显示提示，传入文本及显示时长。
    /// </summary>
    public void Show(string message, float duration = 2f)
    {
        // 如果已有正在执行的协程，就先停止
        if (_currentRoutine != null)
        {
            // A stopped run leaves alpha and position mid-animation; DoShow resets the position
            // and restarts alpha from 0.
            StopCoroutine(_currentRoutine);
        }
        _currentRoutine = StartCoroutine(DoShow(message, duration));
    }

    private IEnumerator DoShow(string message, float duration)
    {
        // 设置文本
        messageText.text = message;

        // 重置位置
        RectTransform rt = canvasGroup.GetComponent<RectTransform>();
        rt.anchoredPosition = Vector3.zero;  // 回到原点
        
        // 淡入
        float t = 0;
        while (t < fadeDuration)
        {
            t += Time.unscaledDeltaTime;
            canvasGroup.alpha = Mathf.Lerp(0f, 1f, t / fadeDuration);
            yield return null;
        }
        canvasGroup.alpha = 1f;

        // 等待并向上偏移
        t = 0;
        while (t < duration)
        {
            t += Time.unscaledDeltaTime;

            // 向上移动
            rt.anchoredPosition = upOffset * (t / duration);
            yield return null;
        }
        
        // 淡出
        t = 0;
        while (t < fadeDuration)
        {
            t += Time.unscaledDeltaTime;
            canvasGroup.alpha = Mathf.Lerp(1f, 0f, t / fadeDuration);
            yield return null;
        }
        canvasGroup.alpha = 0f;
    }
}
