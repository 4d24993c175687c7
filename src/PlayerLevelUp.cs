/*
 * Each time it is enabled, pushes nearby non-boss enemies away from the player by collecting
 * enemy-hurt colliders within 0.8 units and starting a knockback coroutine on each one's enemy
 * manager.
 */
using UnityEngine;

public class PlayerLevelUp : MonoBehaviour
{
    void Start()
    {

    }

    void OnEnable()
    {
        // Overlaps beyond these 100 slots are not reported.
        Collider2D[] array = new Collider2D[100];
        int mask = LayerMask.GetMask(LayerTag.EnemyHurt.ToString());
        int num = Physics2D.OverlapCircleNonAlloc((Vector2)Singleton<PlayerManager>.Instance.transform.position, 0.8f, array, mask);
        for (int i = 0; i < num; i++)
        {
            EnemyHurtCollision enemyHurtCollision = array[i].GetComponent<EnemyHurtCollision>();
            if (enemyHurtCollision == null)
                continue;

            // Bosses and enemy data Ids 8 and 1002 are left in place.
            if (enemyHurtCollision.enemyManager.EnemyStats.enemyData.IsBoss || enemyHurtCollision.enemyManager.EnemyStats.enemyData.Id == 8 || enemyHurtCollision.enemyManager.EnemyStats.enemyData.Id == 1002)
                continue;

            StartCoroutine(enemyHurtCollision.enemyManager.KnockBackByForce(Singleton<PlayerManager>.Instance.transform.position, 0.3f));
        }
    }

    void Update()
    {

    }
}
