/*
 * Makes this object's sprite blink at random intervals. One reusable sequence fades the alpha to 1
 * over 0.2s, holds it for 2s, and fades it to 0 over 0.5s. A chain of delayed calls restarts that
 * sequence every 4 to 10 seconds, and each call schedules the next one.
 */
using UnityEngine;
using DG.Tweening;

public class EyeScript : MonoBehaviour 
{
    [Header("闪烁设置")]
    private float minBlinkInterval = 4f;
    private float maxBlinkInterval = 10f;
    private float fadeInDuration = 0.2f;
    private float fadeOutDuration = 0.5f;
    private float stayDuration = 2f;

    private Sequence blinkSequence;
    private Tween blinkDelay;

    void Start()
    {
        StartRandomBlinking();
    }

    void StartRandomBlinking()
    {
        // SetAutoKill(false) keeps the sequence alive after it finishes, so Restart can replay it.
        // One blink lasts 2.7s, which is less than the 4s minimum interval.
        blinkSequence = DOTween.Sequence();

        // 构建闪烁序列（明亮→驻留→暗淡）
        blinkSequence
            .Append(transform.GetComponent<SpriteRenderer>().DOFade(1f, fadeInDuration))
            .AppendInterval(stayDuration)
            .Append(transform.GetComponent<SpriteRenderer>().DOFade(0f, fadeOutDuration))
            .SetAutoKill(false)
            .SetRecyclable(true);

        // 初始触发闪烁
        ScheduleNextBlink();
    }

    void ScheduleNextBlink()
    {
        // The final true ignores the time scale for the waiting delay.
        blinkDelay = DOVirtual.DelayedCall(
            Random.Range(minBlinkInterval, maxBlinkInterval),
            () =>
            {
                blinkSequence.Restart();
                ScheduleNextBlink();
            },
            true
        );
    }

    void OnDestroy()
    {
        // The pending delayed call and the sequence are killed here.
        blinkDelay?.Kill();
        blinkSequence?.Kill();
    }
}
