using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// Banner for level events: a random event's warning, which hides by itself, or the standing goal
/// ("find the boss", "go to the exit") that stays until the player reaches it and Hide is called.
/// </summary>
public class MapLevelEventTips : UISingleton<MapLevelEventTips>
{
    [SerializeField] private TextMeshProUGUI txtContent;
    [SerializeField] private CanvasGroup canvasGroup;

    [Header("自动隐藏前的显示时间")]
    [SerializeField] private float showTime = 3f;
    [SerializeField] private float fadeTime = 0.3f;

    private Coroutine autoHideRoutine;

    /// <summary>
    /// Shows the text, replacing any tip on screen. With autoHide it fades out after showTime of
    /// game time, matching the event warning's wait.
    /// </summary>
    public void Show(string content, bool autoHide)
    {
        gameObject.SetActive(true);
        if (autoHideRoutine != null)
        {
            StopCoroutine(autoHideRoutine);
            autoHideRoutine = null;
        }
        txtContent.text = content;
        canvasGroup.DOKill();
        canvasGroup.alpha = 0f;
        canvasGroup.DOFade(1f, fadeTime);
        if (autoHide)
        {
            autoHideRoutine = StartCoroutine(AutoHide());
        }
    }

    public void Hide()
    {
        if (autoHideRoutine != null)
        {
            StopCoroutine(autoHideRoutine);
            autoHideRoutine = null;
        }
        canvasGroup.DOKill();
        gameObject.SetActive(false);
    }

    private IEnumerator AutoHide()
    {
        yield return new WaitForSeconds(showTime);
        canvasGroup.DOFade(0f, fadeTime);
        yield return new WaitForSeconds(fadeTime);
        autoHideRoutine = null;
        Hide();
    }
}
