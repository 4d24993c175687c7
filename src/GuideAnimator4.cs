/*
 * Plays a two-icon guide. Show activates the object and rebuilds one DOTween sequence in which the
 * icons pop out to either side of the centre and pulse, then fly together into their targets and
 * shrink away. When the sequence ends, two copies of the same prop go into the tailoring bag and
 * the object hides.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

public class GuideAnimator4 : MonoBehaviour
{
    [SerializeField] private List<Transform> icons; // 长度至少2

    [SerializeField] private List<Transform> targets; // 长度至少2

    private Sequence mainSequence;

    public void Show()
    {
        gameObject.SetActive(true);
        PlayGuideAnimation();
    }

    private void PlayGuideAnimation()
    {
        // Killing without completing stops an earlier run, so its completion callback does not add
        // items or hide the object.
        if (mainSequence != null && mainSequence.IsActive())
        {
            mainSequence.Kill(false);
        }
        // Only the first two entries are used. The icons start centred at zero scale so every
        // replay looks the same.
        for (int i = 0; i < 2; i++)
        {
            icons[i].localPosition = Vector3.zero;
            icons[i].localScale = Vector3.zero;
        }
        Vector3[] points = new Vector3[]
       {
            new Vector3(-30f, 0, 0),
            new Vector3(30f, 0, 0),
       };

        // 创建主序列
        mainSequence = DOTween.Sequence();

        float stagger = 0.2f; // 图标间隔

        // The second icon starts 0.2 seconds after the first. Each pop-out takes 0.4 seconds plus
        // four 0.2-second yoyo legs, so both are done by 1.4 seconds, when the fly-in is appended.
        for (int i = 0; i < 2; i++)
        {
            Transform icon = icons[i];
            Vector3 targetPos = points[i];
            float appendDelay = i * stagger;

            Sequence iconSeq = DOTween.Sequence();

            // 缩放出现 + 弹出 + 抖动
            iconSeq.Append(icon.DOScale(Vector3.one, 0.4f).SetEase(Ease.OutBack));               // 弹出
            iconSeq.Join(icon.DOLocalMove(targetPos, 0.4f).SetEase(Ease.OutCubic));                  // 飞行终点
            iconSeq.Append(icon.DOScale(1.3f, 0.2f)
                .SetEase(Ease.InOutSine)
                .SetLoops(4, LoopType.Yoyo));

            mainSequence.Insert(appendDelay, iconSeq);
        }

        // 所有图标入区
        for (int i = 0; i < 2; i++)
        {
            Transform icon = icons[i];
            Transform targetZone = targets[i];
            // Appending the first fly-in and joining the second makes them run side by side.
            if (i == 0)
            {
                mainSequence.Append(icon.DOScale(Vector3.one, 0.5f));
            }
            else
            {
                mainSequence.Join(icon.DOScale(Vector3.one, 0.5f));
            }
            mainSequence.Join(icon.DOMove(targetZone.position, 0.5f)
                .SetEase(Ease.InCubic));

            // 缩小消失
            mainSequence.Join(icon.DOScale(Vector3.zero, 0.2f)
                .SetDelay(0.3f));
        }

        // 动画结束后的回调
        mainSequence.OnComplete(() =>
        {
            AddItemToBag();
            gameObject.SetActive(false);
        });
    }
    /// <summary>
    /// Prop 27 is added twice, and only when both the lookup result and the bag instance exist;
    /// otherwise nothing is added.
    /// </summary>
    private void AddItemToBag()
    {
        //制作*2
        BagItemBase bagItemBase = Singleton<DataSource>.Instance.propsDatabase.GetData(27);
        if (bagItemBase != null && TailorBagGrid.Instance != null)
        {
            TailorBagGrid.Instance.AddItem(bagItemBase);
            TailorBagGrid.Instance.AddItem(bagItemBase);
        }
    }
}
