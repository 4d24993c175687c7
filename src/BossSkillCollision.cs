/*
 * Turns a trigger contact with the Player layer into damage from the GetDamage callback. The
 * mustHit and forceLethal flags are passed through to the player, and an optional knockback pushes
 * the player away from this object.
 */
using UnityEngine;

public class BossSkillCollision : MonoBehaviour
{
    public EnemyManager enemyManager;
    public System.Func<DamageResult> GetDamage;
    public bool isKnockBack;
    public bool mustHit;
    public bool forceLethal;

    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.layer != LayerMask.NameToLayer("Player"))
        {
            return;
        }

        if (GetDamage == null)
        {
            return;
        }

        DamageResult damageResult = GetDamage();

        // enemyManager must be assigned before a hit, because its gameObject is read without a
        // null check.
        Singleton<PlayerManager>.Instance.TakeDamage(
            damageResult,
            enemyManager.gameObject,
            mustHit,
            false,
            forceLethal
        );

        if (isKnockBack)
        {
            // Knockback points from this object to the player's center, applied with a fixed force
            // of 2.5.
            Vector3 fromEnemyDir = Singleton<PlayerManager>.Instance.center.position - transform.position;
            StartCoroutine(Singleton<PlayerManager>.Instance.KnockBackByForce(fromEnemyDir.normalized, 2.5f));
        }
    }
}
