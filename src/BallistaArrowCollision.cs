/*
 * Deals damage that scales with the map level to any enemy whose hurt collider enters this
 * object's 2D trigger, after subtracting the enemy's defense.
 */
using UnityEngine;

public class BallistaArrowCollision : MonoBehaviour
{
    public BuildingData buildingData;
    void Awake()
    {
        
    }
    
    void Start()
    {
        
    }

    void Update()
    {
        
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        var enemy = collision.GetComponent<EnemyHurtCollision>();
        if (enemy != null)
        {

            var damage = GetDamage(enemy.enemyManager);
            enemy.enemyManager.TakeDamage(damage, collision.gameObject, true, 0.12f);
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {

    }

    public DamageResult GetDamage(EnemyManager enemy)
    {
        // Base damage starts at 100 and grows by 150 per map level: level 3 gives 400, and against
        // defense 50 the hit is 350.
        float damageOrigin = 100 + (AppData.curMapLevel - 1) * 150;
        float enemyDef = enemy.EnemyStats.Defense;
        float damageWithDef = damageOrigin - enemyDef;
        // Defense at or above the base damage gives zero damage rather than a negative value.
        if (damageWithDef <= 0)
        {
            return new DamageResult(0, false);
        }

        return new DamageResult(damageWithDef, false);
    }
}
