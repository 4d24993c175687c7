/*
 * Spawns an attack effect at the attack point, rotated toward the player's current center, and
 * starts the attack-finish coroutine.
 */
using DG.Tweening;
using UnityEngine;

public class Enemy7 : EnemyRanged
{
    Vector3 attackDirection;

    public override void OnAttack()
    {
        base.OnAttack();
        GameObject effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Enemy7_Bullet, 0.5f);
        effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        effect.transform.position = attackPoint.position;
        effect.GetComponent<EnemyBulletCollision>().enemyManager = this;
        Vector3 directionToTarget = (Singleton<PlayerManager>.Instance.center.position - effect.transform.position).normalized;
        // The -90° offset points the effect's local up axis at the player; a player straight above
        // gives 90° - 90° = 0.
        float angle = Mathf.Atan2(directionToTarget.y, directionToTarget.x) * Mathf.Rad2Deg - 90f;
        effect.transform.rotation = Quaternion.Euler(0, 0, angle);
        StartCoroutine(OnAttackFinished(0.41f));
    }

    public override void OnPrepareAttack()
    {
        attackDirection = (Singleton<PlayerManager>.Instance.center.position - attackPoint.position).normalized;
    }
}
