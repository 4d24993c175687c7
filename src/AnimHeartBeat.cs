/*
 * Gives the object a looping double heartbeat: two quick pulses up to scaleUp times its size and
 * back, then a rest. The sequence is built once in Start from the scale the object has at that
 * moment.
 */
using DG.Tweening;
using UnityEngine;

public class AnimHeartBeat : MonoBehaviour
{
    public float scaleUp = 1.2f;
    public float beatDuration = 0.2f;  // 每一跳的时间
    public float pauseDuration = 1f;   // 暂停时间

    private Sequence heartbeatSequence;

    void Start()
    {
        Vector3 originalScale = transform.localScale;
        Vector3 targetScale = originalScale * scaleUp;

        heartbeatSequence = DOTween.Sequence();
        heartbeatSequence.Append(transform.DOScale(targetScale, beatDuration).SetEase(Ease.InOutSine));
        heartbeatSequence.Append(transform.DOScale(originalScale, beatDuration).SetEase(Ease.InOutSine));
        heartbeatSequence.Append(transform.DOScale(targetScale, beatDuration).SetEase(Ease.InOutSine));
        heartbeatSequence.Append(transform.DOScale(originalScale, beatDuration).SetEase(Ease.InOutSine));
        heartbeatSequence.AppendInterval(pauseDuration);
        // -1 repeats forever; one loop lasts four beats plus the pause, 4 × 0.2 + 1 = 1.8 s with
        // the defaults.
        heartbeatSequence.SetLoops(-1);
    }
    void Update()
    {
        
    }
}
