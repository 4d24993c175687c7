/*
 * Makes an enemy that charges an area blast and is then removed. During preparation a warning and
 * a charging effect are parented to the enemy, so they follow it for 1.8 seconds. When the warning
 * ends, a detached blast effect with collision is spawned at the enemy's current position, and the
 * enemy returns itself to the enemy pool. Dying before that stops the warning and pools both
 * effects.
 */
using UnityEngine;

public class Enemy22 : EnemyRanged
{
    GameObject curWarning;
    GameObject curEffect;

    public override void OnAttack()
    {
        base.OnAttack();
    }

    public override void OnPrepareAttack()
    {
        // This radius scales both the charging effect and the blast, at 1.2 × AttackDistance.
        float radius = this.EnemyStats.enemyData.AttackDistance * 1.2f;
        GameObject warning = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Skill_Warning_0);
        curWarning = warning;
        warning.transform.parent = transform; // 作为自身子物体跟随Boss
        warning.transform.localPosition = Center.localPosition;
        warning.transform.localScale = Vector3.one * 0.37f;
        warning.GetComponent<BossSkillWarning>().radius = radius;
        GameObject effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Enemy22_0, 1.8f);
        curEffect = effect;
        effect.transform.parent = transform; // 作为自身子物体跟随Boss
        effect.transform.localPosition = Center.localPosition;
        effect.transform.localScale = Vector3.one * radius;

        warning.GetComponent<BossSkillWarning>().StartWaring(1.8f, () =>
        {
            // 预警结束时，回收预警特效
            UISingleton<EffectPool>.Instance.ReturnToPool(warning, EffectType.Skill_Warning_0);
            // 攻击开始时，加载脱离Boss的范围特效，不再跟随
            effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Enemy22_1, 0.417f);
            effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            effect.transform.position = transform.position;
            effect.transform.localScale = Vector3.one * radius;
            effect.GetComponent<EnemyBulletCollision>().enemyManager = this;
            // 自身回池
            UISingleton<EnemyPool>.Instance.ReturnToPool(this.gameObject, Id);
            curWarning = null;
            curEffect = null;
        });
    }

    public override void OnDeath()
    {
        base.OnDeath();
        if (curWarning)
        {
            curWarning.GetComponent<BossSkillWarning>().Stop();
            UISingleton<EffectPool>.Instance.ReturnToPool(curWarning, EffectType.Skill_Warning_0);
            curWarning = null;
        }

        if (curEffect)
        {
            // Resets the charging animation to its first frame before pooling, so the next spawn
            // plays from the start. It requires a child named Effect with an Animator.
            curEffect.transform.Find("Effect").GetComponent<Animator>().Play("Default", 0, 0);
            UISingleton<EffectPool>.Instance.ReturnToPool(curEffect, EffectType.Enemy22_0);
            curEffect = null;
        }
    }
}
