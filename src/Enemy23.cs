/*
 * Fires a directional attack effect sized to 1.2 × AttackDistance. Preparation first casts a ray
 * toward the player against Building colliders; if a wall blocks it, the enemy moves for up to 3
 * seconds and counts as in range only within 1 unit of the player. Otherwise it shows a 2-second
 * rectangular warning. The aim is taken at preparation time and reused in OnAttack, so the hit
 * lines up with the warning and not with where the player has moved.
 */
using DG.Tweening;
using UnityEngine;

public class Enemy23 : EnemyRanged
{
    private Vector3 attackDirection;
    private bool isAttackWaiting;
    private float timeCount;

    /// <summary>
    /// timeCount advances once per call, so the wall-blocked mode lasts about 3 seconds of range
    /// checks, measured from the player's root transform.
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

    public override void OnAttack()
    {
        base.OnAttack();
        float d = this.EnemyStats.enemyData.AttackDistance * 1.2f;
        GameObject effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Enemy7_Bullet, 0.5f);
        effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        effect.transform.position = attackPoint.position;
        // The effect is scaled uniformly to the attack length; for example, AttackDistance 5 gives
        // a scale of 6.
        effect.transform.localScale = new Vector3(d, d, 1);
        effect.GetComponent<EnemyBulletCollision>().enemyManager = this;
        // Subtracting 90° points the effect's local up axis along the stored aim. Only x and y are
        // read, so the z the aim keeps from before it was zeroed has no effect.
        float angle = Mathf.Atan2(attackDirection.y, attackDirection.x) * Mathf.Rad2Deg - 90f;
        effect.transform.rotation = Quaternion.Euler(0, 0, angle);
        StartCoroutine(OnAttackFinished(0.41f));
    }

    public override void OnPrepareAttack()
    {
        Vector3 directionToTarget = (Singleton<PlayerManager>.Instance.center.position - attackPoint.position).normalized;
        attackDirection = directionToTarget;
        directionToTarget.z = 0;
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
        warning.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        warning.transform.position = transform.position;
        // The warning is d long and 0.2 wide, narrower than the dash enemy's 0.3.
        warning.transform.localScale = new Vector3(d, 0.2f, 1);
        if (directionToTarget != Vector3.zero)
        {
            float angle = Mathf.Atan2(directionToTarget.y, directionToTarget.x) * Mathf.Rad2Deg;
            warning.transform.rotation = Quaternion.Euler(0, 0, angle);
        }
        warning.GetComponent<BossSkillWarning>().radius = d;
        warning.GetComponent<BossSkillWarning>().StartWaring(2f, () =>
        {
            UISingleton<EffectPool>.Instance.ReturnToPool(warning, EffectType.Skill_Warning_Rect);
        });
    }
}
