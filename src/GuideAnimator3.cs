/*
 * Plays a five-icon reward guide. Show activates the object and rebuilds a single DOTween
 * sequence. In it, the icons pop out one after another onto the points of a star and pulse, then
 * wait while the rotator turns once, then all fly together to their targets. Each icon's arrival
 * grants that icon's reward, and the object hides when the whole sequence ends.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class GuideAnimator3 : MonoBehaviour
{
    [SerializeField] private List<Transform> icons; 

    [SerializeField] private List<Transform> targets; 

    [SerializeField] private Transform rotator;

    private Sequence mainSequence;

    public void Show()
    {
        gameObject.SetActive(true);
        PlayGuideAnimation();
    }
    private void PlayGuideAnimation()
    {
        if (icons == null || icons.Count < 5 || targets == null || targets.Count < 5)
        {
            Debug.LogError("Icons 或 Targets 数量不足 5 个！");
            return;
        }
        // Killing without completing stops a sequence still running from an earlier Show, so its
        // OnComplete does not hide the object in the middle of a replay.
        if (mainSequence != null && mainSequence.IsActive())
        {
            mainSequence.Kill(false);
        }
        // Icons restart at the centre with zero scale, so each replay begins from the same state.
        for (int i = 0; i < icons.Count; i++)
        {
            icons[i].localPosition = Vector3.zero;
            icons[i].localScale = Vector3.zero;
        }
        if (rotator != null)
        {
            rotator.localRotation = Quaternion.identity;
        }
        // Five local points 40 units from the centre, starting straight up and spaced 72 degrees
        // apart.
        Vector3[] starPositions = GetStarPoints(40f); 


        mainSequence = DOTween.Sequence();

        float stagger = 0.2f; 

        // Each icon's pop-out starts 0.2 seconds after the previous one. It lasts 1.6 seconds: 0.4
        // seconds plus six 0.2-second yoyo legs. So the fifth icon finishes at 0.8 + 1.6 = 2.4
        // seconds, which is where the rotator turn is appended.
        for (int i = 0; i < icons.Count; i++)
        {
            Transform icon = icons[i];
            Vector3 targetPos = starPositions[i];
            float appendDelay = i * stagger;

            Sequence iconSeq = DOTween.Sequence();

            iconSeq.Append(icon.DOScale(Vector3.one * 1.5f, 0.4f).SetEase(Ease.OutBack));      
            iconSeq.Join(icon.DOLocalMove(targetPos, 0.4f).SetEase(Ease.OutCubic));                  
            iconSeq.Append(icon.DOScale(Vector3.one * 1.5f * 1.3f, 0.2f)
                .SetEase(Ease.InOutSine)
                .SetLoops(6, LoopType.Yoyo));

            mainSequence.Insert(appendDelay, iconSeq);
        }
        if (rotator != null)
        {
            mainSequence.Append(rotator.DOLocalRotate(new Vector3(0, 0, -360), 1f, RotateMode.FastBeyond360)
                                  .SetEase(Ease.InOutQuad));
        }
        else
        {
            // 即使没有转盘父节点，也保留1秒延迟以保持节奏
            mainSequence.AppendInterval(1f);
        }


        // The first icon's fly-in is appended after the turn and every later one is joined to it,
        // so all icons fly together for 0.5 seconds.
        for (int i = 0; i < icons.Count; i++)
        {
            Transform icon = icons[i];
            Transform targetZone = targets[i];

            // A per-iteration copy is captured because the callbacks run after the loop, when i
            // holds its final value.
            int index = i;
            if (i == 0)
            {
                mainSequence.Append(icon.DOScale(Vector3.one, 0.5f));
            }
            else
            {
                mainSequence.Join(icon.DOScale(Vector3.one, 0.5f));
            }

            mainSequence.Join(icon.DOMove(targetZone.position, 0.5f)
                .SetEase(Ease.InCubic)
                .OnComplete(() => AddRewardForIcon(index)));  

            // This shrink starts 0.3 seconds into the flight and lasts 0.5 seconds, so it ends
            // after the icon arrives.
            mainSequence.Join(icon.DOScale(Vector3.one * 0.5f, 0.5f).SetDelay(0.3f));
        }

        mainSequence.OnComplete(() =>
        {
            gameObject.SetActive(false);
        });

    }

    /// <summary>
    /// Indices 0 to 3 add gold or one of three soul resources, each with the flag set to true.
    /// Index 4, the fifth icon, adds nothing.
    /// </summary>
    private void AddRewardForIcon(int i)
    {
        // 根据索引给数据表添加不同类型的奖励
        if (i == 0)
        {
            AppData.AddPlayerGold(500, true);
        }
        else if (i == 1)
        {
            AppData.AddPlayerSoulDust(5, true);
        }
        else if (i == 2)
        {
            AppData.AddPlayerSoulIngot(5, true);
        }
        else if (i == 3)
        {
            AppData.AddPlayerSoulThread(5, true);
        }
    }
    /// <summary>
    /// The angle for point i is 90 + 72i degrees. At radius 40, point 0 is (0, 40) and point 1 is
    /// about (-38.0, 12.4).
    /// </summary>
    private Vector3[] GetStarPoints(float radius)
    {
        Vector3[] points = new Vector3[5];
        float startAngle = 90f;
        for (int i = 0; i < 5; i++)
        {
            float angle = (startAngle + i * 72f) * Mathf.Deg2Rad; 
            points[i] = new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f);
        }
        return points;
    }
}
