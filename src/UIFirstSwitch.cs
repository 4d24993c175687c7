using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Full-screen cover shown when the first (guide) battle begins. It holds for showTime, fades out,
/// hides itself and then calls back, so the guide starts only after the player has seen it. All
/// timing is unscaled.
/// </summary>
public class UIFirstSwitch : UISingleton<UIFirstSwitch>
{
    [SerializeField] private CanvasGroup canvasGroup;

    [Header("停留时间")]
    [SerializeField] private float showTime = 2f;
    [Header("淡出时间")]
    [SerializeField] private float fadeTime = 1f;

    public void Show(Action onComplete)
    {
        gameObject.SetActive(true);
        StartCoroutine(ShowRoutine(onComplete));
    }

    private IEnumerator ShowRoutine(Action onComplete)
    {
        canvasGroup.alpha = 1f;
        yield return new WaitForSecondsRealtime(showTime);
        canvasGroup.DOFade(0f, fadeTime).SetUpdate(true);
        yield return new WaitForSecondsRealtime(fadeTime);
        gameObject.SetActive(false);
        onComplete?.Invoke();
    }
}
