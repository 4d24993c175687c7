/*
 * Plays a one-off guide animation lasting about 3.6 seconds. The icon grows to 2.5 over 0.3
 * seconds, then pulses to 3.25 and back three times. It then shrinks to 0.6 while this whole
 * object flies to the target over 1.5 seconds, and the object hides on arrival.
 */
using UnityEngine;
using DG.Tweening;

public class GuideAnimator1 : MonoBehaviour
{
    [SerializeField] private Transform icon;
    [SerializeField] private Transform target;

    public void Show()
    {
        gameObject.SetActive(true);
        icon.DOScale(2.5f, 0.3f).OnComplete(() =>
        {
            icon.transform.DOScale(3.25f, 0.3f)
            .SetEase(Ease.InOutSine)
            .SetLoops(6, LoopType.Yoyo)
            .OnComplete(() =>
            {
                icon.transform.DOScale(0.6f, 1.5f)
           .SetEase(Ease.InOutSine);
                transform.DOMove(target.position, 1.5f).OnComplete(() =>
                {
                    gameObject.SetActive(false);
                });
            });
        });
    }
}
