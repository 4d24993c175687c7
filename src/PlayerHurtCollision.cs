/*
 * Applies contact damage to the player from colliders on the enemy-hurt layer, with a cooldown per
 * damage source so a lasting overlap hits at a fixed rate instead of every physics step. Enter and
 * stay both run the same check. Exit clears the cooldown entry of an ordinary source, so a fresh
 * contact with it can hit at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerHurtCollision : MonoBehaviour
{
    /// <summary>
    /// Last hit time for each ordinary hurt source, compared against AppData.damageInterval.
    /// </summary>
    Dictionary<EnemyHurtCollision, float> enemies = new Dictionary<EnemyHurtCollision, float>();
    /// <summary>
    /// Last hit time for each whip source, kept apart from the others; exit never removes these, so
    /// the 0.35 s gap holds even across re-entry.
    /// </summary>
    readonly Dictionary<Boss1001CsWhipHurt, float> whipHitTimes = new Dictionary<Boss1001CsWhipHurt, float>();
    const float WhipHitInterval = 0.35f;
    void OnTriggerEnter2D(Collider2D collision)
    {
        TryTakeEnemyHurtDamage(collision);
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        TryTakeEnemyHurtDamage(collision);
    }

    void TryTakeEnemyHurtDamage(Collider2D collision)
    {
        // Returning here, before any timestamp is written, means contact during invincibility
        // starts no cooldown.
        if (Singleton<PlayerManager>.Instance.Invincible)
            return;

        if (collision.gameObject.layer != (int)LayerTag.EnemyHurt)
            return;

        if (!collision.TryGetComponent(out EnemyHurtCollision enemyHurtCollision))
            return;

        // A source with no manager or a dead one drops its cooldown entry and deals no damage.
        if (enemyHurtCollision.enemyManager == null || !enemyHurtCollision.enemyManager.IsAlive)
        {
            if (enemies.ContainsKey(enemyHurtCollision))
                enemies.Remove(enemyHurtCollision);

            return;
        }

        if (enemyHurtCollision is Boss1001CsWhipHurt whipHurtCollision)
        {
            if (!whipHurtCollision.CanDealDamage)
                return;

            // Example: a whip hit at 2.00 s followed by a stay at 2.20 s gives 0.20 < 0.35 and is
            // skipped; a stay at 2.40 s passes and records 2.40.
            if (whipHitTimes.TryGetValue(whipHurtCollision, out float lastWhipHitTime)
                && Time.time - lastWhipHitTime < WhipHitInterval)
            {
                return;
            }

            whipHitTimes[whipHurtCollision] = Time.time;
        }
        else
        {
            if (enemies.TryGetValue(enemyHurtCollision, out float lastHitTime)
                && Time.time - lastHitTime < AppData.damageInterval)
            {
                return;
            }

            // The timestamp is stored before TakeDamage, so the next hit from this source waits a
            // full interval.
            enemies[enemyHurtCollision] = Time.time;
        }

        // Only enemy data Id 8 sets the slow flag passed to TakeDamage.
        bool shouldSlow = enemyHurtCollision.enemyManager.EnemyStats.enemyData.Id == 8;
        Singleton<PlayerManager>.Instance.TakeDamage(
            enemyHurtCollision.enemyManager.GetDamage(Singleton<PlayerManager>.Instance),
            collision.gameObject,
            false,
            shouldSlow,
            false);
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.layer == (int)LayerTag.EnemyHurt)
        {
            EnemyHurtCollision enemyHurtCollision = collision.GetComponent<EnemyHurtCollision>();

            // Unity's bool check on the component skips colliders that lack it.
            if (enemyHurtCollision && enemies.ContainsKey(enemyHurtCollision))
            {
                enemies.Remove(enemyHurtCollision);
            }
        }
    }
}
