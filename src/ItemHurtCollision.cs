/*
 * Damage trigger for a pooled item effect. Each enemy hurt collider that enters it takes a fixed
 * amount of damage, unless that enemy's manager is in excludeEnemy. When isReturnOnHit is set, the
 * effect sends itself back to the pool on that hit.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemHurtCollision : MonoBehaviour
{
    private Dictionary<EnemyHurtCollision, float> enemies = new();
    public List<EnemyManager> excludeEnemy = new();

    public BagItem propItem;
    public EffectType effectType;
    public float damage;
    public bool isReturnOnHit;

    private void Awake()
    {
        // Puts the object on the attack-effect layer by name, so the physics layer settings decide
        // what it can touch.
        this.gameObject.layer = LayerMask.NameToLayer(LayerTag.AttackEffect.ToString());
    }

    void Start()
    {
    }

    void OnEnable()
    {
        // Pooled objects are re-enabled for reuse, so entry times and exclusions from a previous
        // use are dropped.
        enemies.Clear();
        excludeEnemy.Clear();
    }

    void Update()
    {
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        EnemyHurtCollision enemy = collision.GetComponent<EnemyHurtCollision>();
        if (enemy != null)
        {
            if (excludeEnemy.Contains(enemy.enemyManager)) { return; }
            enemies[enemy] = Time.time;
            enemy.enemyManager.TakeDamage(new DamageResult(damage,false), gameObject, true, 0.12f);
            if(isReturnOnHit) UISingleton<EffectPool>.Instance.ReturnToPool(gameObject,effectType);
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        EnemyHurtCollision enemy = collision.GetComponent<EnemyHurtCollision>();
        if (enemy && enemies.ContainsKey(enemy))
        {
            enemies.Remove(enemy);
        }
    }
}
