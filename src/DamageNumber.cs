/*
 * Plays a pooled floating damage number. Initialize first stops whatever animation is still
 * running on the object, then sets the text, colour and font style. It then builds one DOTween
 * sequence of pop scale, upward drift and fade, with punch and white-flash extras on critical or
 * player hits and a shake on player hits. The sequence handle is kept in activeSeq so that
 * OnDisable or a later Initialize can kill it, and its completion callback hands the object back
 * to the EffectPool. DamageResult is an unrelated value pair of damage amount and critical flag.
 */
using TMPro;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 伤害结算结果
/// </summary>
public struct DamageResult
{
    /// <summary>伤害值</summary>
    public float Damage;
    /// <summary>是否暴击</summary>
    public bool IsCritical;

    /// <summary>
    /// 构造函数
    /// </summary>
    public DamageResult(float damage, bool isCritical)
    {
        Damage = damage;
        IsCritical = isCritical;
    }
}

/// <summary>
/// 战斗飘字
/// </summary>
public class DamageNumber : MonoBehaviour
{
    /// <summary>文本显示</summary>
    public TextMeshPro text;
    /// <summary>
    /// Set in Initialize and cleared on completion or kill, so a non-null value means an animation
    /// may still be live.
    /// </summary>
    private Sequence activeSeq;

    private void OnDisable()
    {
        KillActiveTweens();
    }

    private void KillActiveTweens()
    {
        if (activeSeq != null && activeSeq.IsActive())
        {
            activeSeq.Kill();
            activeSeq = null;
        }

        // Also kills tweens that target the transform or text directly, covering any that are not
        // inside activeSeq.
        transform.DOKill();
        if (text)
        {
            text.DOKill();
            DOTween.Kill(text);
        }
    }

    /// <summary>
    /// 初始化
    /// </summary>
    public void Initialize(int damage, Color color, DamageNumberType type, bool isCrit = false, float scale = 1f)
    {
        // Objects are reused from the pool, so a leftover sequence from the previous use is
        // stopped first. Otherwise its OnComplete could return this object to the pool in the
        // middle of the new animation.
        KillActiveTweens();
        // 设置大小、颜色、内容
        bool isPlayerDamage = type == DamageNumberType.Player;
        // Alpha is forced back to 1 because the previous use ended with the text faded to fully
        // transparent.
        text.color = new Color(color.r, color.g, color.b, 1);
        text.text = isPlayerDamage ? "-" + damage : damage.ToString();
        text.fontStyle = isCrit || isPlayerDamage ? FontStyles.Bold : FontStyles.Normal;
        float targetScale;
        if (isPlayerDamage)
        {
            // Example: a player crit with scale 1 ends at 2.15, and the player branch below starts
            // it at 2.15 × 1.55 ≈ 3.33 and shrinks it in.
            targetScale = (isCrit ? 2.15f : 1.6f) * scale;
        }
        else
        {
            targetScale = (isCrit ? 1.72f : 1.12f) * scale;
        }
        Vector3 startPos = transform.position;
        float randomX = isCrit ? Random.Range(-0.22f, 0.22f) : Random.Range(-0.16f, 0.16f);
        // The crit flag wins over the player flag here. Any crit rises 0.62 over 0.50 s; otherwise
        // player hits rise 0.28 over 0.46 s and all others rise 0.4 over 0.36 s.
        float upDistance = isCrit ? 0.62f : isPlayerDamage ? 0.28f : 0.4f;
        float duration = isCrit ? 0.50f : isPlayerDamage ? 0.46f : 0.36f;

        transform.localRotation = Quaternion.identity;
        // 开启动画
        activeSeq = DOTween.Sequence();
        // SetUpdate(true) on the sequence and on every child runs the animation on unscaled time,
        // so it still plays while Time.timeScale is 0.
        activeSeq.SetUpdate(true);

        if (isPlayerDamage)
        {
            transform.localScale = Vector3.one * (targetScale * 1.55f);
            transform.position = startPos;
            activeSeq.Append(transform.DOScale(targetScale, 0.16f)
                .SetEase(Ease.OutBack)
                .SetUpdate(true));
            activeSeq.Join(transform.DOMove(startPos + new Vector3(randomX, upDistance, 0f), duration)
                .SetDelay(0.08f)
                .SetEase(Ease.OutCubic)
                .SetUpdate(true));
            activeSeq.Join(text.DOFade(0, 0.26f)
                .SetDelay(0.26f)
                .SetEase(Ease.InCubic)
                .SetUpdate(true));
            activeSeq.Insert(0f, transform.DOShakePosition(0.22f, new Vector3(0.18f, 0.06f, 0f), 18, 90f)
                .SetUpdate(true));
            activeSeq.Insert(0f, transform.DOPunchRotation(new Vector3(0f, 0f, Random.Range(-7f, 7f)), 0.22f, 8, 0.7f)
                .SetUpdate(true));
            activeSeq.Insert(0f, text.DOColor(Color.white, 0.05f)
                .SetLoops(2, LoopType.Yoyo)
                .SetUpdate(true));
        }
        else
        {
            // Enemy numbers start tiny (0.22, or 0.26 on crit) and pop up to targetScale. The rise
            // target is measured from startPos, not from the jittered position set next.
            transform.localScale = Vector3.one * (isCrit ? 0.26f : 0.22f);
            // 随机偏移一点，让连续伤害不会全部叠在同一个位置。
            transform.position = startPos + new Vector3(Random.Range(-0.05f, 0.05f), Random.Range(0.02f, 0.08f), 0f);

            // 从小放大
            activeSeq.Append(transform.DOScale(targetScale, isCrit ? 0.10f : 0.075f)
                .SetEase(Ease.OutBack)
                .SetUpdate(true));
            // 向上移动
            activeSeq.Join(transform.DOMove(startPos + new Vector3(randomX, upDistance, 0f), duration)
                .SetEase(Ease.OutCubic)
                .SetUpdate(true));
            // 渐隐
            activeSeq.Join(text.DOFade(0, isCrit ? 0.30f : 0.22f)
                .SetDelay(isCrit ? 0.20f : 0.14f)
                .SetEase(Ease.InCubic)
                .SetUpdate(true));

            if (isCrit)
            {
                activeSeq.Insert(0.015f, transform.DOPunchScale(Vector3.one * 0.24f, 0.24f, 7, 0.68f)
                    .SetUpdate(true));
                activeSeq.Insert(0f, transform.DOPunchRotation(new Vector3(0f, 0f, Random.Range(-9f, 9f)), 0.20f, 6, 0.75f)
                    .SetUpdate(true));
                activeSeq.Insert(0f, text.DOColor(Color.white, 0.06f)
                    .SetLoops(2, LoopType.Yoyo)
                    .SetUpdate(true));
            }
        }

        // 动画结束后处理
        activeSeq.OnComplete(() =>
        {
            // Clearing the handle stops a later kill from touching a finished sequence, and
            // resetting rotation lets the next use start upright.
            activeSeq = null;
            transform.localRotation = Quaternion.identity;
            // 回收
            if (UISingleton<EffectPool>.Instance) UISingleton<EffectPool>.Instance.ReturnToPool(gameObject, EffectType.Damage_Number);
        });
    }
}
