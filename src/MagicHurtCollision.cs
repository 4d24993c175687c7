/*
 * Applies a magic's damage to enemies its trigger touches and keeps hitting them while they stay
 * inside. Trigger enter and exit keep the set of enemies in contact, and Update retries damage on
 * each of them every frame. TryDealDamage enforces a per-enemy interval and applies damage,
 * knockback, bleed and buffs. For certain magic ids it then spends penetration and returns the
 * object to the pool once that runs out. OnEnable resets all state so a pooled object starts each
 * use empty, and the object can also follow a tracked enemy for up to three seconds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MagicHurtCollision : MonoBehaviour
{
    public BaseMagic baseMagic;
    public EffectType effectType;
    public int curPenValue;
    public bool isForceKnock = false;
    private void Awake()
    {
        this.gameObject.layer = LayerMask.NameToLayer(LayerTag.AttackEffect.ToString());
    }
    /// <summary>
    /// Keys are the enemies currently inside the trigger; the stored entry time is not read in this
    /// class.
    /// </summary>
    Dictionary<EnemyHurtCollision, float> enemies = new Dictionary<EnemyHurtCollision, float>();
    /// <summary>
    /// Time of the last hit on each enemy, compared against the magic's DamageInterval.
    /// </summary>
    Dictionary<EnemyHurtCollision, float> hurtCooldowns = new Dictionary<EnemyHurtCollision, float>();
    private void Start()
    {
    }


    private void OnEnable()
    {
        enemies.Clear();
        hurtCooldowns.Clear();
        ApplyOpacity();
        trackEnemy = null;
        trackTimeCount = 0;
        trackHitTimeCount = 0;
    }

    private void ApplyOpacity()
    {
        // Includes inactive children; only sprites whose alpha is effectively zero take the saved
        // opacity, and the rest keep their own.
        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>(true);
        foreach (var renderer in renderers)
        {
            Color color = renderer.color;
            if (color.a <= 0.001f)
            {
                color.a = AppData.saveData.magicOpatic;
            }
            renderer.color = color;
        }
    }
    /// <summary>
    /// Multiplier passed to GetDamage. It is 1 by default, a fixed bonus from prop entry 32 for
    /// Magic1_2, and for Magic10_0 with the item owned the item's second bonus times the attack
    /// count, so 0.5 with 4 attacks gives 2.
    /// </summary>
    private float GetAttackBonus()
    {
        float attackBonus = 1;
        //组合时候的加成计算
        PropsDatabase propsDatabase = DataSource.Instance.propsDatabase;
        if (effectType == EffectType.Magic1_2)
        {
            return propsDatabase.GetData(32).StarEffectBonus[0];
        }

        if (effectType == EffectType.Magic10_0)
        {
            var item = AppData.HasItemById(41);
            if (item)
            {
                float attackCountAdd = baseMagic.AttackCountAdd;
                return (item.BagItemBase as PropData).StarEffectBonus[1] * attackCountAdd;
            }
        }

        return attackBonus;
    }

    private void Update()
    {
        // Loops over a copy of the keys so the loop is unaffected if the set changes. Destroyed
        // enemies compare equal to null in Unity, so they are skipped.
        foreach (var enemy in enemies.Keys.ToList())
        {
            if (enemy != null)
            {
                TryDealDamage(enemy);
            }
        }

        // The effect sticks to the tracked enemy's position and goes back to the pool after 3
        // seconds or when the enemy dies. Because trackHitTimeCount starts at zero, Magic19's
        // EleRoundEnemy fires on the first tracked frame and then once per second.
        if (trackEnemy)
        {
            if (trackEnemy.IsAlive)
            {
                trackTimeCount += Time.deltaTime;
                transform.position = trackEnemy.transform.position;

                if (trackTimeCount >= 3)
                {
                    trackEnemy = null;
                    UISingleton<EffectPool>.Instance.ReturnToPool(this.gameObject, effectType);
                }

                trackHitTimeCount -= Time.deltaTime;
                if (trackHitTimeCount <= 0)
                {
                    trackHitTimeCount = 1;
                    (baseMagic as Magic19).EleRoundEnemy(trackEnemy);
                }
            }
            else
            {
                trackEnemy = null;
                UISingleton<EffectPool>.Instance.ReturnToPool(this.gameObject, effectType);
            }
        }
    }

    //强制跟踪的敌人
    public EnemyManager trackEnemy = null;
    private float trackTimeCount;
    private float trackHitTimeCount = 0;
    private void TryDealDamage(EnemyHurtCollision enemy)
    {
        if (enemy == null || enemy.enemyManager == null) return;
        // With DamageInterval 0.5, an enemy hit at time 10.0 is skipped until 10.5. First contact
        // always passes because no entry exists yet, and the timestamp is stored before damage, so
        // a second call in the same frame does nothing.
        if (hurtCooldowns.TryGetValue(enemy, out var lastHit) && Time.time - lastHit < baseMagic.magicData.DamageInterval) return;
        hurtCooldowns[enemy] = Time.time;
        // When false, TakeDamage is skipped entirely; for magic 154 with item 68 owned, hit
        // callbacks, bleed, buffs and penetration still run.
        bool hasKnockback = true;
        if (baseMagic.magicData.Id == 154)
        {
            if (AppData.HasItemById(68))
            {
                hasKnockback = false;
            }
        }
        if (hasKnockback)
        {
            // Knockback comes from the magic's data, or from the isForceKnock override.
            enemy.enemyManager.TakeDamage(baseMagic.GetDamage(enemy.enemyManager, GetAttackBonus()), this.gameObject, baseMagic.magicData.HasKnockback || isForceKnock, 0.12f);
        }
        baseMagic.OnTriggerEnemy(this, enemy);
        // Any physical hit sets bleed whenever the talent value is positive.
        if (baseMagic.magicData.DamageType == MagicDamageType.Physical && TalentManager.talentBonus.bleedOnPhysicalDmg > 0)
        {
            enemy.enemyManager.SetBleedStatus(true);
        }
        OnBuffDeal(enemy);
        //穿透处理
        if (baseMagic.magicData.Id == 48)
        {
            // Magic 48 never spends penetration, so this class never returns its effect to the
            // pool.
            return;
        }
        // Ids 71, 92, 98 and 154 each lose one penetration per hit. Ids 71 (only for Magic5_0), 98
        // and 154 stop spending while their matching item is owned. Id 71 hands exhaustion to
        // Magic5 instead of pooling directly. With a starting value of 3, the third hit reaches
        // zero. Other ids never spend penetration.
        if (baseMagic.magicData.Id == 71)//平斩
        {
            if (effectType == EffectType.Magic5_0)
            {
                if (!AppData.HasItemById(36))
                {
                    curPenValue -= 1;
                    if (curPenValue <= 0)
                    {
                        (baseMagic as Magic5).OnPenExhausted(this.gameObject, effectType);
                    }
                }
            }
        }
        else if (baseMagic.magicData.Id == 92)//山崩拳
        {
            curPenValue -= 1;
            if (curPenValue <= 0)
            {
                UISingleton<EffectPool>.Instance.ReturnToPool(this.gameObject, effectType);
            }
        }
        else if (baseMagic.magicData.Id == 98)//蚀骨爪
        {
            if (!AppData.HasItemById(41))
            {
                curPenValue -= 1;
                if (curPenValue <= 0)
                {
                    UISingleton<EffectPool>.Instance.ReturnToPool(this.gameObject, effectType);
                }
            }
        }
        else if (baseMagic.magicData.Id == 154)//天清术
        {
            if (!AppData.HasItemById(68))
            {
                curPenValue -= 1;
                if (curPenValue <= 0)
                {
                    UISingleton<EffectPool>.Instance.ReturnToPool(this.gameObject, effectType);
                }
            }
        }
    }

    /// <summary>
    /// Bosses get buffs only once the first guide is finished. The buff is added, with -1f passed,
    /// when a uniform draw falls below the enemy's chance value, so a chance of 0.25 succeeds on
    /// about one hit in four.
    /// </summary>
    private void OnBuffDeal(EnemyHurtCollision enemy)
    {
        if (baseMagic.magicData.BuffType != BuffType.None)
        {
            if (AppData.saveData.isGuideFinish1 || !enemy.enemyManager.EnemyStats.enemyData.IsBoss)
            {
                BuffData buffData = DataSource.Instance.buffsDatabase.GetData(baseMagic.magicData.BuffType);
                float buffChance = enemy.enemyManager.buffManager.ChanceValue(buffData);
                if (Random.Range(0f, 1f) < buffChance)
                {
                    enemy.enemyManager.buffManager.AddBuff(baseMagic.magicData.BuffType, -1f);
                }
            }
        }
    }
    /// <summary>
    /// The first entry time is recorded once, then a hit is tried immediately, so damage starts on
    /// the contact frame instead of waiting for Update.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collision)
    {
        EnemyHurtCollision enemy = collision.GetComponent<EnemyHurtCollision>();
        if (enemy != null)
        {
            if (!enemies.ContainsKey(enemy))
            {
                enemies[enemy] = Time.time;
            }
            TryDealDamage(enemy);
        }
    }

    /// <summary>
    /// Leaving drops the enemy from contact but keeps its cooldown entry, so re-entering within the
    /// interval does not hit early.
    /// </summary>
    void OnTriggerExit2D(Collider2D collision)
    {
        EnemyHurtCollision enemy = collision.GetComponent<EnemyHurtCollision>();
        if (enemy != null)
        {
            if (enemies.ContainsKey(enemy)) enemies.Remove(enemy);
        }
    }
}
