/*
 * On a 2D trigger hit, the bullet damages the player using its owner's attack reduced by the
 * player's defense. It also hands itself back to the effect pool when isAutoReturn is set.
 * Touching a player attack effect whose weapon has shape id 9 only returns the bullet to the pool.
 * GetDamage is virtual, so subclasses can change the damage formula.
 */
using UnityEngine;

public class EnemyBulletCollision : MonoBehaviour
{
    public EnemyManager enemyManager;
    [HideInInspector]
    public EffectType effectType;
    public bool isAutoReturn;

    void Start()
    {
    }

    void Update()
    {
    }

    //子弹碰撞
    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            // Damage is computed and dealt before the bullet returns to the pool; enemyManager
            // must be assigned or this throws.
            Singleton<PlayerManager>.Instance.TakeDamage(GetDamage(Singleton<PlayerManager>.Instance),enemyManager.gameObject);
            //消除（回弹池）
            if (isAutoReturn)
            {
                UISingleton<EffectPool>.Instance.ReturnToPool(this.gameObject, effectType);
            }
        }else if (collision.gameObject.CompareTag("AttackEffect"))
        {
            var playerWeaponCollision = collision.gameObject.GetComponent<PlayerWeaponCollision>();
            // Any other AttackEffect passes through without affecting the bullet.
            if (playerWeaponCollision && playerWeaponCollision.playerWeapon.weaponShapeId == 9)
            {
                if (isAutoReturn)
                {
                    UISingleton<EffectPool>.Instance.ReturnToPool(this.gameObject, effectType);
                }
            }
        }
    }


    public virtual DamageResult GetDamage(PlayerManager player)
    {
        float atk = enemyManager.EnemyStats.Attack;
        float def = player.CharacterStats.GetStatsFinalValue(WeaponAffixesType.Defense);

        float finalAtk = atk;
        finalAtk = AppData.GetDamageRed(finalAtk, def);

        //吸收伤害结算
        if (player.IsAbsorbingDamage)
        {
            // The raw, unreduced attack is added to the absorbed total, not the defense-reduced
            // value.
            player.AbsorbedDamage += atk;
            return new DamageResult(0, false);
        }

        // A non-absorbed hit always deals at least 1. For example, a reduced attack of 0.4 becomes
        // 1, while 3.7 stays 3.7.
        if (finalAtk < 1f)
        {
            return new DamageResult(1f, false);
        }
        else
        {
            return new DamageResult(finalAtk, false);
        }
    }
}
