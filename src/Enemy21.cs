/*
 * Implements a telegraphed dash. OnPrepareAttack casts a ray toward the player against Building
 * colliders; if a wall is in the way, the enemy moves for up to 3 seconds and counts as in range
 * only within 1 unit of the player. With a clear path it shows a rectangular warning for 2 seconds
 * and stores the dash end point. OnAttack then tweens to that point over 2 seconds while ShowDash
 * plays the dash animation over the same time. OnDeath returns a pending warning to the pool.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class Enemy21 : EnemyRanged
{
    [SerializeField] private GameObject dashEffect;
    [SerializeField] private Animator dashAnimator;
    private static readonly int DASH0_TRIGGER = Animator.StringToHash("Dash_0");
    private static readonly int DASH1_TRIGGER = Animator.StringToHash("Dash_1");

    /// <summary>
    /// Holds a world position (the dash end point), not a direction.
    /// </summary>
    private Vector3 attackDirection;
    private bool isAttackWaiting;
    private float timeCount;

    GameObject curWarning;

    public override void OnAttack()
    {
        base.OnAttack();
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        // The tween ends at the point stored during preparation, so the dash does not follow a
        // player who moved during the warning.
        transform.DOMove(attackDirection, 2).SetEase(Ease.OutExpo).OnComplete(() =>
        {
            EnterState(EnemyState.Idle);
        });
        StartCoroutine(ShowDash(2f));
    }

    IEnumerator ShowDash(float duration)
    {
        dashEffect.SetActive(true);
        // 触发开始突进动画（总时长 - 尾声时长）
        dashAnimator.SetTrigger(DASH0_TRIGGER);
        // 等待突进开始阶段完成（2f - 0.04f）
        yield return new WaitForSeconds(duration - 0.04f);
        // 触发尾声动画
        dashAnimator.SetTrigger(DASH1_TRIGGER);
        // 等待尾声动画完成（0.04f）
        yield return new WaitForSeconds(0.04f);
        // 隐藏突进效果物体
        dashEffect.SetActive(false);
    }

    /// <summary>
    /// timeCount grows by one frame's delta on each call, so the wall-blocked mode ends after about
    /// 3 seconds of range checks. Distance here uses the player's root transform, not its center.
    /// </summary>
    public override bool InAttackRange()
    {
        if (isAttackWaiting)
        {
            bool c = Vector3.Distance(transform.position, Singleton<PlayerManager>.Instance.transform.position) <= 1f;
            timeCount += Time.deltaTime;
            if (timeCount >= 3f)
            {
                isAttackWaiting = false;
            }
            return c;
        }
        return base.InAttackRange();
    }

    public override void OnPrepareAttack()
    {
        Vector3 directionToTarget = (Singleton<PlayerManager>.Instance.center.position - transform.position).normalized;
        directionToTarget.z = 0;
        // The dash length and warning size are 1.2 × AttackDistance; for example, 5 gives 6 units.
        float d = this.EnemyStats.enemyData.AttackDistance * 1.2f;
        int layerMask = LayerMask.GetMask("Building");
        RaycastHit2D hit = Physics2D.Raycast(transform.position, directionToTarget, d, layerMask);
        if (hit.collider != null)
        {
            timeCount = 0;
            isAttackWaiting = true;
            EnterState(EnemyState.Move);
            return;
        }

        GameObject warning = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Skill_Warning_Rect);
        curWarning = warning;
        warning.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        warning.transform.position = transform.position;
        // The warning's x scale is the dash length and its y scale a fixed 0.3-unit width, rotated
        // to face the player.
        warning.transform.localScale = new Vector3(d, 0.3f, 1);
        if (directionToTarget != Vector3.zero)
        {
            float angle = Mathf.Atan2(directionToTarget.y, directionToTarget.x) * Mathf.Rad2Deg;
            warning.transform.rotation = Quaternion.Euler(0, 0, angle);
        }
        attackDirection = transform.position + (directionToTarget * d);
        warning.GetComponent<BossSkillWarning>().radius = d;
        warning.GetComponent<BossSkillWarning>().StartWaring(2f, () =>
        {
            UISingleton<EffectPool>.Instance.ReturnToPool(warning, EffectType.Skill_Warning_Rect);
            curWarning = null;
        });
    }

    public override void OnDeath()
    {
        base.OnDeath();
        if (curWarning)
        {
            curWarning.GetComponent<BossSkillWarning>().Stop();
            UISingleton<EffectPool>.Instance.ReturnToPool(curWarning, EffectType.Skill_Warning_Rect);
            curWarning = null;
        }
    }
}
