/*
 * Turns weapon trigger contacts into enemy damage. OnTriggerEnter2D hits each enemy at most once
 * per 0.5 s cooldown, applying hitCount full hits and subHitCount reduced hits, then may add bleed
 * and the current attack buff. For shapes 9, 4 and 13, Update keeps damaging enemies still inside
 * every 0.5 s until they leave. GetDamage builds the number from player stats, upgrades,
 * advancement nodes and items, rolls criticals and updates the shared crit streak state in
 * ScenePlayerData, then subtracts defense.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerWeaponCollision : MonoBehaviour
{
    public float damageRate = 1f;
    public int hitCount = 1;
    public int subHitCount = 0;

    public bool isKnock = true;
    public PlayerWeaponAttackBase playerWeapon;
    public EffectType effectType;
    /// <summary>
    /// Maps each enemy hit to the Time.time of its last damage; it is the cooldown record for both
    /// entry hits and continuous ticks.
    /// </summary>
    Dictionary<EnemyHurtCollision, float> enemies = new Dictionary<EnemyHurtCollision, float>();
    private float damageInterval = 0.5f;

    void Awake()
    {
        gameObject.layer = 9;
    }
    void Start()
    {
    }

    /// <summary>
    /// Each time the object is enabled, the cooldown record and hit counts start fresh; damageRate
    /// keeps its value.
    /// </summary>
    void OnEnable()
    {
        enemies.Clear();
        hitCount = 1;
        subHitCount = 0;
        ApplyOpacity();
    }

    void ApplyOpacity()
    {
        SpriteRenderer[] spriteRenderers = this.GetComponentsInChildren<SpriteRenderer>(true);//获取本物体以及其子物体的SpriteRenderer
        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            Color spriteColor = spriteRenderers[i].color;
            // Only sprites that are effectively invisible get the saved opacity; the rest keep
            // their colour.
            if (spriteColor.a <= 0.001f)
            {
                spriteColor.a = AppData.saveData.weaponOpatic;
            }
            spriteRenderers[i].color = spriteColor;
        }
    }

    void Update()
    {
        if (!IsContinueDamage())
        {
            return;
        }
        // 仅处理超过间隔的敌人
        var enemiesList = enemies.Keys.ToList();

        // Iterates a copy of the keys because the loop removes and rewrites dictionary entries.
        foreach (var enemyCollider in enemiesList)
        {
            // 空引用检查
            if (enemyCollider == null || enemyCollider.enemyManager == null)
            {
                enemies.Remove(enemyCollider);
                continue;
            }
            
            // 仅检查已过冷却时间的敌人
            if (enemies.TryGetValue(enemyCollider, out float lastDamageTime))
            {
                if (Time.time - lastDamageTime >= damageInterval)
                {
                    // 更新伤害时间戳
                    enemies[enemyCollider] = Time.time;
                    // Ticks call ExecuteDamage directly, so hitCount, subHitCount, bleed and the
                    // buff roll apply only on entry.
                    ExecuteDamage(enemyCollider);
                }
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        EnemyHurtCollision enemy = collision.GetComponent<EnemyHurtCollision>();
        if (enemy != null)
        {
            if (enemy is Boss1001CsWhipHurt whipHurt && !whipHurt.CanDealDamage)
            {
                return;
            }
            
            // 检查并更新伤害时间戳
            if (enemies.TryGetValue(enemy, out float lastDamageTime))
            {
                // 已存在，检查是否过了冷却时间
                if (Time.time - lastDamageTime < damageInterval)
                {
                    // For shapes without continuous damage the entry is never removed, so leaving
                    // and re-entering within 0.5 s deals nothing.
                    return; // 仍在冷却中，跳过
                }
            }

            // 记录当前伤害时间并应用伤害
            enemies[enemy] = Time.time;
            ApplyHitDamage(enemy);

            //出血
            if (TalentManager.talentBonus.bleedOnPhysicalDmg > 0)
            {
                enemy.enemyManager.SetBleedStatus(true);
            }
            //图腾
            if (ScenePlayerData.attackBuffType != BuffType.None)
            {
                // Bleed and this buff roll run once per entry, regardless of hitCount.
                BuffData data = Singleton<DataSource>.Instance.buffsDatabase.GetData(ScenePlayerData.attackBuffType);
                // The buff is added when a roll in [0,1) falls below the enemy's chance for this
                // buff data.
                var chance = enemy.enemyManager.buffManager.ChanceValue(data);
                if (UnityEngine.Random.Range(0f, 1f) < chance)
                {
                    enemy.enemyManager.buffManager.AddBuff(ScenePlayerData.attackBuffType, -1f);
                }
            }
        }
    }

    bool IsContinueDamage()
    {
        if (playerWeapon.weaponShapeId == 9 || playerWeapon.weaponShapeId == 4 || playerWeapon.weaponShapeId == 13)
        {
            return true;
        }
        return false;
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        EnemyHurtCollision enemy = collision.GetComponent<EnemyHurtCollision>();
        if (IsContinueDamage() && enemy && enemies.ContainsKey(enemy))
        {
            // Removing on exit stops the Update ticks, and a later entry hits at once because no
            // timestamp remains.
            enemies.Remove(enemy);
        }
    }

    void ApplyHitDamage(EnemyHurtCollision hurtCollision)
    {
        float orig = damageRate;
        // At least one full hit is attempted even when hitCount is 0 or negative.
        int times = Mathf.Max(1, hitCount);
        for (int i = 0; i < times; i++)
        {
            damageRate = orig;
            ExecuteDamage(hurtCollision);
        }
        // —— subHitCount 次伤害：倍率20%，不触发这些效果 ——
        for (int i = 0; i < subHitCount; i++)
        {
            // damageRate is a field read by GetDamage, so it is overwritten for each hit and
            // restored afterwards.
            damageRate = 0.2f;
            ExecuteDamage(hurtCollision);
        }
        damageRate = orig;
    }

    private void ExecuteDamage(EnemyHurtCollision hurtCollision)
    {
        // 空引用检查
        if (hurtCollision == null || hurtCollision.enemyManager == null)
        {
            return;
        }

        if (hurtCollision is Boss1001CsWhipHurt whipHurt && !whipHurt.CanDealDamage)
        {
            return;
        }
        DamageResult damageResult = GetDamage(hurtCollision.enemyManager);
        //12踢击
        if (playerWeapon.weaponShapeId == 11)
        {
            // Shape 11 passes 0.24 instead of 0.12 as the last TakeDamage argument.
            hurtCollision.enemyManager.TakeDamage(damageResult, gameObject, isKnock, 0.24f);
        }
        else
        {
            hurtCollision.enemyManager.TakeDamage(damageResult, gameObject, isKnock, 0.12f);
        }
    }

    /// <summary>
    /// 伤害
    /// </summary>
    /// <param name="enemy"></param>
    /// <returns></returns>
    public DamageResult GetDamage(EnemyManager enemy)
    {
        // Stages multiply in order. With Attack 10, PhysicalDamageBonus 0.2, Damage 0.5 and no
        // upgrade, elite, item or crit bonus, damage goes 10 → 12 → 18. With damageRate 1 and
        // defense 3 that gives 15, while a sub hit at 0.2 gives 3.6 − 3 = 0.6.
        CharacterStats playerStats = Singleton<PlayerManager>.Instance.CharacterStats;
        //基础作伤
        float attackDamage = playerStats.GetStatsFinalValue(WeaponAffixesType.Attack, -1);

        //主手武器伤害
        foreach (var upgradeInfo in ScenePlayerData.upgradeChoiceDatas)
        {
            // Each MainWeapon upgrade multiplies separately, so two bonuses of 0.1 give 1.21
            // rather than 1.2.
            if (upgradeInfo.upgradeChoiceData.TargetType == UpgradeTargetType.MainWeapon)
            {
                attackDamage *= 1 + upgradeInfo.GetStatsBonus(WeaponAffixesType.MainWeaponDamageBonus, AffixesBonusType.percent);
            }
        }
        //物理魔法伤害
        if (ScenePlayerData.attackBuffType != BuffType.None)
        {
            // Any active attack buff switches this multiplier from the physical bonus to the magic
            // bonus.
            attackDamage *= 1 + playerStats.GetStatsFinalValue(WeaponAffixesType.MagicDamageBonus, -1);
        }
        else
        {
            attackDamage *= 1 + playerStats.GetStatsFinalValue(WeaponAffixesType.PhysicalDamageBonus, -1);
        }

        //对精英和BOSS伤害
        var node = CharactersAdvManager.GetAdvNode(WeaponAffixesType.Attack, (int)1);
        if (node != null)
        {
            if (enemy.EnemyStats.enemyData.IsElte || enemy.EnemyStats.enemyData.IsBoss)
            {
                attackDamage *= 1 + node.Bonus2;
            }
        }

        attackDamage *= 1 + playerStats.GetStatsFinalValue(WeaponAffixesType.Damage, -1);
        //物品的随机加成
        var item26 = AppData.HasItemById(45);
        var count = AppData.CountItemById(45);
        // DamageFloatType is cleared on every call and set to 1 or -1 only when item 45 is owned,
        // recording which way its coin flip went.
        Singleton<PlayerManager>.Instance.DamageFloatType = 0;
        if (item26)
        {
            if (UnityEngine.Random.value < 0.5f)
            {
                // The swing scales with the number of copies owned.
                attackDamage *= 1 + (item26.BagItemBase as PropData).StarEffectBonus[0] * count;
                Singleton<PlayerManager>.Instance.DamageFloatType = 1;//增加
            }
            else
            {
                attackDamage *= 1 - (item26.BagItemBase as PropData).StarEffectBonus[1] * count;
                Singleton<PlayerManager>.Instance.DamageFloatType = -1;//减小
            }
        }
        attackDamage *= damageRate;

        //暴击
        bool isCritical = false;
        float criticalChance = playerStats.GetStatsFinalValue(WeaponAffixesType.CritChance, -1);
        criticalChance = AppData.luckRate(criticalChance);
        //绝杀之机
        criticalChance += ScenePlayerData.advCritChangeBonus;
        // The advancement bonus grows by Bonus1 on each non-critical hit and is cleared on the
        // next critical.
        if (UnityEngine.Random.Range(0f, 1f) < criticalChance)
        {
            isCritical = true;
            float damTmp = attackDamage;
            float critValue = playerStats.GetStatsFinalValue(WeaponAffixesType.CritDamage, -1);
            // CritDamage multiplies the whole damage rather than adding a fraction.
            attackDamage *= critValue;

            //暴击强化
            ScenePlayerData.advCritChangeBonus = 0;
            node = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CritChance, (int)1);
            if (node != null)
            {
                ScenePlayerData.advCritDamageBonusTimeCount = 5;
            }
            node = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CritChance, (int)3);
            if (node != null)
            {
                ScenePlayerData.advCritAttackSpeedBonusTimeCount = node.Bonus2;
            }
            node = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CritDamage, (int)0);
            if (node != null && enemy.EnemyStats.Hp < enemy.EnemyStats.MaxHP * 0.5f)
            {
                attackDamage *= 1 + node.Bonus2;
            }
            node = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CritDamage, (int)4);
            if (node != null)
            {
                // bonusDam is measured after the low-HP bonus, so that bonus also feeds the heal.
                float bonusDam = attackDamage - damTmp;
                Singleton<PlayerManager>.Instance.CharacterStats.CurrentHp += bonusDam * node.Bonus2;
            }
            // Counts consecutive criticals. From the second in a row, advCritContinueAddTimes
            // rises by one per critical, and a non-critical hit clears both counters.
            ScenePlayerData.advCritContinueTimes++;
            if (ScenePlayerData.advCritContinueTimes >= 2)
            {
                ScenePlayerData.advCritContinueAddTimes++;
            }
        }
        else
        {
            ScenePlayerData.advCritContinueTimes = 0;
            ScenePlayerData.advCritContinueAddTimes = 0;
            node = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CritChance, (int)0);
            if (node != null)
            {
                ScenePlayerData.advCritChangeBonus += node.Bonus1;
            }
        }

        //防御力
        float defValue = enemy.EnemyStats.Defense;
        // Defense is subtracted after every multiplier, so reduced sub hits lose proportionally
        // more and can drop to zero.
        defValue *= enemy.defenseMul;
        //碎甲不受防御影响
        if (isCritical)
        {
            node = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CritDamage, (int)3);
            if (node != null)
            {
                defValue = 0;
            }
        }
        attackDamage -= defValue;
        //处理负值情况
        if (attackDamage <= 0)
        {
            // A non-positive result becomes zero damage and is reported as non-critical, even
            // after a critical roll.
            return new DamageResult(0, false); // 如果计算后伤害小于 0，则设置为 0
        }
        else
        {
            return new DamageResult(attackDamage, isCritical);
        }
    }
}
