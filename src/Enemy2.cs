/*
 * Fires a straight-flying bubble from the attack point toward the player's center and returns it
 * to the pool when the flight ends.
 */
using DG.Tweening;
using UnityEngine;

public class Enemy2 : EnemyRanged
{
    public override void OnAttack()
    {
        base.OnAttack();
        // 生成气泡碰撞对象
        GameObject obj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Enemy2_Bullet);
        obj.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        obj.transform.position = attackPoint.position;
        obj.GetComponent<EnemyBulletCollision>().enemyManager = this;
        obj.GetComponent<EnemyBulletCollision>().effectType = EffectType.Enemy2_Bullet;
        obj.GetComponent<EnemyBulletCollision>().isAutoReturn = true;
        Vector3 directionToTarget = (Singleton<PlayerManager>.Instance.center.position - obj.transform.position).normalized;
        // The flight reaches twice the attack distance over a fixed 4 seconds; with AttackDistance
        // 3 it covers 6 units at 1.5 units per second.
        float d = this.EnemyStats.enemyData.AttackDistance * 2;
        // If the player's center coincides with the spawn point, the direction is zero: the bubble
        // keeps its rotation and its tween ends where it started.
        if (directionToTarget != Vector3.zero)
        {
            float angle = Mathf.Atan2(directionToTarget.y, directionToTarget.x) * Mathf.Rad2Deg;
            obj.transform.rotation = Quaternion.Euler(0, 0, angle);
        }
        // 气泡直线飞行
        obj.transform.DOMove(obj.transform.position + (directionToTarget * d), 4).SetEase(Ease.Linear).OnComplete(() =>
        {
            UISingleton<EffectPool>.Instance.ReturnToPool(obj, EffectType.Enemy2_Bullet);
        });

        StartCoroutine(OnAttackFinished(0.41f));
    }
}
