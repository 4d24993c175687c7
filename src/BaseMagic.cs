/*
 * Runs one auto-casting spell per component. Each frame, Update either drains the active duration
 * until OnEndMagic, or, while inactive, builds up cooldown until OnActivateMagic fires; a talent
 * chance adds a repeat cast half a second later. Static calculators take a MagicData and fold in
 * player stats, picked level-up upgrades (found through upgradeRalation and counted by
 * GetUpgradeAdd), talents, advancement nodes and specific held items, giving final crit, duration,
 * cast speed, damage, range and count values. GetDamage chains these with a crit roll and enemy
 * defense for one hit. Subclasses override the virtual hooks and must fill effects and effectTypes
 * in pairs, so OnEndMagic can return every spawned effect to the pool.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// 技能的基类
/// </summary>
public class BaseMagic : MonoBehaviour {

    //持续时间
    protected float durationTimer;
    //冷却时间
    private float cooldownTimer;
    /// <summary>
    /// 高级武器状态
    /// </summary>
    public bool isHasSuper = false;
    //高级武器计时器
    private float timerCount;

    /// <summary>
    /// Spell configuration that every calculator reads. It must be assigned before the first
    /// Update, because that frame already calls CastSpeedAdd on it.
    /// </summary>
    public MagicData magicData;

    /// <summary>
    /// 施法次数，每次自动激活时增加
    /// </summary>
    private int castTimes;
    /// <summary>
    /// 激活状态
    /// </summary>
    public bool isActive;
    /// <summary>
    /// 技能序号，取自物体名末尾的数字，用于播放音效
    /// </summary>
    private int classIndex;
    /// <summary>
    /// 为true时冷却结束后不自动激活法术
    /// </summary>
    public bool isUnactiveMagic;


    /// <summary>
    /// Takes the trailing digits of the GameObject name as classIndex. For example, a name ending
    /// in 12 gives 12 and the cast sound key "Magic12".
    /// </summary>
    private void Start ()
    {
        // 使用正则表达式提取数字部分
        Match match = Regex.Match(name, @"\d+$");
        // If the name has no trailing digits, the match value is empty and int.Parse throws, so
        // the object name must end in a number.
        classIndex = int.Parse(match.Value);
    }
    private void OnEnable()
    {
        // Runs on every enable, so a re-enabled spell restarts with a huge cooldown counter and
        // casts on its first inactive frame.
        OnInitData();
    }

    /// <summary>
    /// Two-phase loop: while active, only the duration drains; while inactive, only the cooldown
    /// grows. OnUpdate is called last on every frame in both phases.
    /// </summary>
    private void Update()
    {
        if (isActive)
        {//是否激活满，持续时间不为0为激活
            // The duration keeps draining even while ScenePlayerData.isStopAllEnemy is set; only
            // the cooldown below pauses.
            durationTimer -= Time.deltaTime;

            if (durationTimer <= 0f)
            {//持续时间0时执行OnEndMagic
                OnEndMagic();

            }
        }
        else
        {//当isActive=false时为持续时间为0或是没激活 
            if (!ScenePlayerData.isStopAllEnemy)
            {//场景是否停止运行
                cooldownTimer += Time.deltaTime;
            }
            // CastSpeedAdd acts as casts per second, so its reciprocal is the wait. A base of 0.5
            // raised by 20% cast speed gives 0.6 and about a 1.67 s cooldown. A result of 0 makes
            // the wait infinite, and the spell never recasts.
            float cooldownTime = 1f / CastSpeedAdd();//释放速度影响非持续时间
            // While isUnactiveMagic is true, the spell is held ready without casting;
            // cooldownTimer keeps growing, so it casts on the first frame after the flag is
            // cleared.
            if (cooldownTimer >= cooldownTime && isUnactiveMagic==false)
            {//cooldownTimer大于冷却时间后执行激活  
                OnActivateMagic();

                //释放两次技能的专属 触发概率
                if (Random.value <= TalentManager.talentBonus.spellDoubleChance)
                {
                    // The repeat goes through OnActivateMagic again after 0.5 s, which resets
                    // cooldown and duration and lets a subclass spawn its effects a second time.
                    Invoke(nameof(OnActivateMagic), 0.5f);
                }


                // Counts cast decisions, not activations: a doubled cast still adds one.
                // CheckSuperWeapon reads this count.
                castTimes++;
            }
        }
        OnUpdate();
    }


    #region 法术数据修改
    /// <summary>
    /// Finds which level-up choice boosts this affix for this spell, then applies that choice's
    /// ExtraValue1 once for each time it was picked, feeding each result into the next
    /// AppData.GetAffixesBonusValue call. A choice picked three times is applied three times to the
    /// running value. An affix type with no upgrade for this spell returns baseValue unchanged.
    /// </summary>
    private static float GetUpgradeAdd(MagicData magicData, float baseValue, WeaponAffixesType type)
    {
        // magicData.Id must be a key of upgradeRalation; otherwise the dictionary indexer throws
        // KeyNotFoundException.
        Dictionary<WeaponAffixesType, int> itemRelations = upgradeRalation[magicData.Id];

        if (itemRelations.ContainsKey(type))
        {
            int upgradeId = itemRelations[type];
            // Find supplies the first matching pick for its ExtraValue1, and Count below gives how
            // many times that choice was picked.
            UpgradeChoiceDataInfo data = ScenePlayerData.upgradeChoiceDatas.Find(b => b.upgradeChoiceData.Id == upgradeId);
            if (data != null)
            {
                int sum = ScenePlayerData.upgradeChoiceDatas.Count(b => b.upgradeChoiceData.Id == upgradeId);

                for (int l = 0; l < sum; l++)
                {
                    baseValue = AppData.GetAffixesBonusValue(baseValue, data.ExtraValue1, type);
                }             
            }
        }
        return baseValue;
    }

    /// <summary>
    /// Instance shortcuts that pass this spell's magicData to the static calculators of the same
    /// name.
    /// </summary>
    public float CritChanceAdd()
    {
        return CritChanceAdd(magicData);

    }
    public float CritDamageAdd()
    {
        return CritDamageAdd(magicData);
    }
    public float MoveSpeedAdd()
    {

        return MoveSpeedAdd(magicData);
    }
    public float DurationAdd()
    {
        return DurationAdd(magicData);

    }
    public float DamageIntervalAdd()
    {
        return DamageIntervalAdd(magicData);
    }
    public float CastSpeedAdd()
    {
        return CastSpeedAdd(magicData);
    }
    public float DamageAdd()
    {
        return DamageAdd(magicData);
    }
    public float AttackRangeAdd()
    {
        return AttackRangeAdd(magicData);
    }
    public int PenValueAdd()
    {
        return PenValueAdd(magicData);
    }
    /// <summary>
    /// Rolls a new random number on each read, so two reads can differ; read it once per volley.
    /// </summary>
    public int AttackCountAdd
    {
        get
        {
            // AttackNumAdd arrives already truncated to whole attacks, and only the integer part
            // of multi-attack is added to it. So 2 attacks with 1.5 multi-attack give 3 before the
            // bonus roll.
            float attackNum = AttackNumAdd(magicData);
            float mulAttackFloat = MulAttackAdd(magicData);
            int mulAttack = (int)mulAttackFloat;
            // The fraction of multi-attack, raised by luck, is the chance of one more; for
            // example 1.5 gives one more and a 50% chance of a second.
            float chance = mulAttackFloat - mulAttack;
            attackNum += mulAttack;
            if (Random.Range(0, 1f) < AppData.luckRate(chance))
            {
                attackNum += 1;
            }
            return (int)attackNum;
        }
    }
    #endregion
    #region 核心逻辑

    /// <summary>
    /// 初始化数据
    /// </summary>
    public virtual void OnInitData()
    {
        // A counter far above any normal cooldown makes the next inactive Update cast at once.
        // Overrides should call base to keep this behaviour.
        cooldownTimer = 10000;
    }

    /// <summary>
    /// 更新逻辑
    /// </summary>
    public virtual void OnUpdate()
    {
        // Base implementation - can be left empty or add common update logic
    }

    
    /// <summary>
    /// 进入激活状态，bool=Active:true
    /// </summary>
    public virtual void OnActivateMagic()
    {
        // Subclasses call base first, so durationTimer already holds the computed duration when
        // they spawn effects; Magic0 reads it right after.
        isActive = true;
        this.cooldownTimer = 0f;

       
        this.durationTimer = this.DurationAdd();
        // For spell Id 86 while item 39 is held, the duration is set so high that the spell in
        // effect never ends on its own.
        if (magicData.Id == 86)
        {
            if (AppData.HasItemById(39))
            {
                this.durationTimer = 9999999f;
            }
        }

        // The sound key is "Magic" followed by the classIndex parsed in Start.
        AudioManager.Instance.PlaySound("Magic" + classIndex.ToString(), 1f, 1f);
    }


    /// <summary>
    /// 魔法结束，bool=isActive:false,效果数组清零
    /// </summary>
    public virtual void OnEndMagic()
    {
        // effects and effectTypes are parallel lists: the type at index i tells the pool where
        // effects[i] belongs. Both lists must have the same length and order.
        isActive = false;
        for (int i = 0; i < effects.Count; i++)
        {
            GameObject effect = effects[i];
            EffectType effectType = effectTypes[i];
            UISingleton<EffectPool>.Instance.ReturnToPool(effect, effectType);
        }


      
        // Clearing both lists after returning their objects stops a later end from returning the
        // same objects again.
        effects.Clear();
        effectTypes.Clear();
    }

    /// <summary>
    /// 获取伤害值
    /// </summary>
    /// <returns></returns>
    public virtual DamageResult GetDamage(EnemyManager enemy, float attackBonus = 1f)
    {
        // Order of steps: base DamagePerTick times attackBonus, times (1 + DamageAdd), the crit
        // roll, then flat enemy defense. For example, 10 × 1 × 1.5 = 15; with no crit, defense 5 ×
        // defenseMul 2 leaves 5.
        CharacterStats playerStats = Singleton<PlayerManager>.Instance.CharacterStats;
        // Calculate base damage
        float damage = this.magicData.DamagePerTick * attackBonus;

        // Apply damage bonuses
        damage *= (1 + DamageAdd());

        // Apply critical hit chance
        bool isCrit = ProcessMagicCrit(ref damage, enemy);

        // Apply enemy defense
        damage = ApplyEnemyDefense(damage, enemy);

        // Return damage result
        if (damage < 1)
        {
            // Any result below 1, including a negative one after defense, becomes exactly 1 and is
            // reported as non-critical even if the crit roll succeeded.
            return new DamageResult(1, false);
        }

        return new DamageResult(damage, isCrit);
    }

    private float ApplyDamageAndTalentBonuses(float damage)
    {
        // Get damage add stat
        float damageAdd = DamageAdd();

        // Apply damage add bonus

        damage *= (1 + damageAdd);

        // Apply talent damage bonus
        if (this.magicData.DamageType != MagicDamageType.Physical)
        {
            damage *= (1 + TalentManager.talentBonus.statslDamageBonus);
        }
        else
        {
            damage *= (1 + TalentManager.talentBonus.physicalDamageBonus);

        }

        return damage;
    }

    private float ApplyMagicAdvancements(float damage)
    {

        // Castspeed based damage bonus
        CharacterAdvNode castspeedAdvNode = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CastSpeed, 0);
        if (castspeedAdvNode != null)
        {
            damage *= (1 + castspeedAdvNode.Bonus2);
        }

        // Castspeed based damage bonus
        CharacterAdvNode castspeedAdvNode2 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CastSpeed, 2);
        if (castspeedAdvNode2 != null)
        {
            if (AppData.GetPrimaryWeaponItem() == null)
            {
                damage *= (1 + castspeedAdvNode2.Bonus2);
            }
        }


        if (ScenePlayerData.advMagicDamageBonusTimeCount > 0 && castspeedAdvNode2 != null)
        {
            // Applies castspeedAdvNode2 again while the timed bonus runs.
            damage *= (1 + castspeedAdvNode2.Bonus2);
        }

        return damage;
    }

    /// <summary>
    /// Changes damage in place and returns whether the crit roll hit.
    /// </summary>
    private bool ProcessMagicCrit(ref float damage, EnemyManager enemy)
    {
        bool isCrit = false;

        // Get crit chance
        float critChance = CritChanceAdd();
        // Luck adjusts the chance just before the roll; CritChanceAdd itself returns the
        // unadjusted value.
        critChance = AppData.luckRate(critChance);

        // Check for critical hit
        if (Random.Range(0, 1f) < critChance)
        {
            float originalDamage = damage;
            isCrit = true;

            // Get crit damage bonus
            float critDamageBonus = CritDamageAdd();
            // CritDamageAdd is used as the whole multiplier, not as 1 + bonus.
            damage = damage * critDamageBonus;

            // Apply enemy advancement reductions
            AppData.ApplyCommonCritAdvancements(ref damage, originalDamage, enemy);
        }

        return isCrit;
    }

    /// <summary>
    /// Defense, scaled by the enemy's defenseMul, is subtracted as a flat amount and may push
    /// damage below zero; GetDamage floors the result.
    /// </summary>
    private float ApplyEnemyDefense(float damage, EnemyManager enemy)
    {
        // Get enemy defense
        float enemyDefense = enemy.EnemyStats.Defense;

        // Get enemy defense bonus
        enemyDefense *= enemy.defenseMul;

        // Subtract defense from damage
        damage -= enemyDefense;

        return damage;
    }

    /// <summary>
    /// Empty hook; subclasses override it to react when their hurt collider meets an enemy.
    /// </summary>
    public virtual void OnTriggerEnemy(MagicHurtCollision magicHurtCollision,EnemyHurtCollision enemy)
    {
    }

    //检查高级武器
    public void CheckSuperWeapon(int itemId)
    {
        // Adds up frame time, so it must be called once per frame for the 0.3 s polling interval
        // to hold; item checks happen only on polling frames.
        timerCount += Time.deltaTime;
        if (timerCount >= 0.3f)//寻找物品  时间为0.3秒
        {
            timerCount = 0f;

            if (isHasSuper)//高级武器状态
            {
                // Losing the item ends the running cast, so the next cast starts in the normal
                // form.
                if (!AppData.HasItemById(itemId))
                {
                    isHasSuper = false;
                    OnEndMagic();
                    isActive = false;
                }
            }
            else
            {
                if (AppData.HasItemById(itemId))
                {
                    // Gaining the item ends the running cast only after more than one cast has
                    // happened; during the first cast it keeps running.
                    isHasSuper = true;

                    //施法次数！=isActive,数据混乱 会导致onEndMagic不被执行不会重置
                    if (castTimes > 1)
                    {
                        OnEndMagic();
                        isActive = false;
                    }
                }
            }
        }
    }

    #endregion

    #region 静态方法

    /// <summary>
    /// Base chance, then the player's CritChance stat through GetAffixesBonusValue, then picked
    /// upgrades. Luck is applied later, in ProcessMagicCrit.
    /// </summary>
    public static float CritChanceAdd(MagicData magicData)
    {
        float critChance = magicData.CritChance;
        WeaponAffixesType statType = WeaponAffixesType.CritChance;
        CharacterStats playerStats = Singleton<PlayerManager>.Instance.CharacterStats;
        critChance = AppData.GetAffixesBonusValue(critChance, playerStats.GetStatsFinalValue(statType), statType);

        critChance = GetUpgradeAdd(magicData, critChance, statType);


        return critChance;
    }
    public static float CritDamageAdd(MagicData magicData)
    {

        // Starts at 0 because MagicData has no crit damage field, so the multiplier comes only
        // from the player stat and upgrades.
        float critDamage = 0;
        WeaponAffixesType statType = WeaponAffixesType.CritDamage;
        CharacterStats playerStats = Singleton<PlayerManager>.Instance.CharacterStats;
        critDamage = AppData.GetAffixesBonusValue(critDamage, playerStats.GetStatsFinalValue(statType), statType);


        critDamage = GetUpgradeAdd(magicData, critDamage, statType);


        return critDamage;
    }

    /// <summary>
    /// Uses only the spell's MoveSpeed and its upgrades; no player stat applies here.
    /// </summary>
    public static float MoveSpeedAdd(MagicData magicData)
    {
        float moveSpeed = magicData.MoveSpeed;
        WeaponAffixesType statType = WeaponAffixesType.MoveSpeed;
        moveSpeed = GetUpgradeAdd(magicData, moveSpeed, statType);
        return moveSpeed;
    }
    public static float DurationAdd(MagicData magicData)
    {
        float duration = magicData.Duration;
        WeaponAffixesType statType = WeaponAffixesType.AttackDuration;
        CharacterStats playerStats = Singleton<PlayerManager>.Instance.CharacterStats;
        duration = AppData.GetAffixesBonusValue(duration, playerStats.GetStatsFinalValue(statType), statType);


        duration = GetUpgradeAdd(magicData, duration, statType);

        // Item multipliers come last and scale the whole duration. Id 123 with item 63 and Id 161
        // with item 69 each use the first StarEffectBonus entry.
        if (magicData.Id == 123)
        {

            BagItem bagItem = AppData.HasItemById(63);
            if (bagItem)
            {
                duration *= (bagItem.BagItemBase as PropData).StarEffectBonus[0];
            }

        }else if (magicData.Id == 161)
        {

            BagItem bagItem = AppData.HasItemById(69);
            if (bagItem)
            {
                duration *= (bagItem.BagItemBase as PropData).StarEffectBonus[0];
            }
        }
        return duration;
    }
    //算出每次伤害后在激活状态下能造成多少伤害
    public static float DamagePerTick(MagicData magicData)
    {


        // Starts from the spell's base per-tick damage.
        float damagePerTick = magicData.DamagePerTick;
        // Per-tick damage with DamageAdd and the talent multiplier, but without crit or defense.
        // For example, 10 × (1 + 0.5) × (1 + 0.2) = 18.
        float damageAdd = DamageAdd(magicData);
        damagePerTick *= (1 + damageAdd);
        if (magicData.DamageType != MagicDamageType.Physical)
        {
            damagePerTick *= (1 + TalentManager.talentBonus.statslDamageBonus);
        }
        else
        {
            damagePerTick *= (1 + TalentManager.talentBonus.physicalDamageBonus);

        }

        return damagePerTick;
    }
    /// <summary>
    /// The interval takes no player stat, only upgrades. For Id 104 with item 42 it is scaled by
    /// the second StarEffectBonus entry.
    /// </summary>
    public static float DamageIntervalAdd(MagicData magicData)
    {
        float damageInterval = magicData.DamageInterval;
        damageInterval = GetUpgradeAdd(magicData, damageInterval, WeaponAffixesType.DamageInterval);

        if (magicData.Id == 104)
        {

            BagItem bagItem = AppData.HasItemById(42);
            if (bagItem)
            {
                damageInterval *= (bagItem.BagItemBase as PropData).StarEffectBonus[1];
            }

        }


        return damageInterval;
    }
    /// <summary>
    /// A higher value means faster casting, since Update waits 1 / this value. The stat multiplies
    /// the base before upgrades. Item multipliers for Ids 66, 92, 109, 137 and 154 come last; 109
    /// uses StarEffectBonus[1], the others [0].
    /// </summary>
    public static float CastSpeedAdd(MagicData magicData)
    {
        float castSpeed = magicData.CoolDown;
        WeaponAffixesType statType = WeaponAffixesType.CastSpeed;
        CharacterStats playerStats = Singleton<PlayerManager>.Instance.CharacterStats;
        castSpeed *= (1 + playerStats.GetStatsFinalValue(statType));
        castSpeed = GetUpgradeAdd(magicData, castSpeed, statType);
        
        if (magicData.Id == 66)
        {

            BagItem bagItem = AppData.HasItemById(35);
            if (bagItem)
            {
                castSpeed *= (bagItem.BagItemBase as PropData).StarEffectBonus[0];
            }

        }else if (magicData.Id == 92)
        {
            BagItem bagItem = AppData.HasItemById(40);
            if (bagItem)
            {
                castSpeed *= (bagItem.BagItemBase as PropData).StarEffectBonus[0];
            }
        }else if (magicData.Id == 109)
        {
            BagItem bagItem = AppData.HasItemById(61);
            if (bagItem)
            {
                castSpeed *= (bagItem.BagItemBase as PropData).StarEffectBonus[1];
            }
        }else if (magicData.Id == 137)
        {

            BagItem bagItem = AppData.HasItemById(65);
            if (bagItem)
            {
                castSpeed *= (bagItem.BagItemBase as PropData).StarEffectBonus[0];
            }
        }else if (magicData.Id == 154)
        {
            BagItem bagItem = AppData.HasItemById(68);
            if (bagItem)
            {
                castSpeed *= (bagItem.BagItemBase as PropData).StarEffectBonus[0];
            }
        }

        return castSpeed;
    }
    /// <summary>
    /// Returns an additive fraction that callers use as 1 + result. For example, 0.3 from stats and
    /// 0.2 from talents gives 1.5 × damage.
    /// </summary>
    public static float DamageAdd(MagicData magicData)
    {
        float damage = 0;

        // With null magicData, the per-spell parts (affix stat, upgrades, damage-type bonuses) are
        // skipped, but the advancement bonus, choice 502 and the node bonuses still apply.
        if (magicData != null)
        {
            WeaponAffixesType statType = WeaponAffixesType.Damage;
            CharacterStats playerStats = Singleton<PlayerManager>.Instance.CharacterStats;
            damage = AppData.GetAffixesBonusValue(damage, playerStats.GetStatsFinalValue(statType), statType);

            damage = GetUpgradeAdd(magicData, damage, statType);

            // The damage type picks which player stat and which talent bonus are added: physical
            // spells get the physical pair, every other type gets the magic pair.
            if (magicData.DamageType == MagicDamageType.Physical)
            {
                damage += Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.PhysicalDamageBonus);
            }
            else
            {
                damage += Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.MagicDamageBonus);
            }


            if (magicData.DamageType != MagicDamageType.Physical)
            {
                damage += TalentManager.talentBonus.statslDamageBonus;
            }
            else
            {
                damage += TalentManager.talentBonus.physicalDamageBonus;

            }



        }
        // The sum so far goes through CharactersAdvManager.AdvMidBonus for SpellDamageBonus before
        // the flat additions below.
        damage = CharactersAdvManager.AdvMidBonus(damage, WeaponAffixesType.SpellDamageBonus);


        // Each listed copy of choice 502 adds its ExtraValue1 once, but only while at least two
        // super weapon items are held.
        foreach (var item in ScenePlayerData.upgradeChoiceDatas)
        {
            if(item.Id == 502)
            {
                if (AppData.CountItemBySuperWeapon() >= 2)
                {
                    damage += item.ExtraValue1;
                }
            }
        }


        CharacterAdvNode magicAdcanceAdvNode = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CastSpeed, 0); //所有伤害增加
        if (magicAdcanceAdvNode != null)
        {
            damage += magicAdcanceAdvNode.Bonus2;
        }
        CharacterAdvNode magicAdcanceAdvNode2 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CastSpeed, 2);  //空手时，法术伤害增加
        if (magicAdcanceAdvNode2 != null)
        {
            if (AppData.GetPrimaryWeaponItem() == null)
            {
                damage += magicAdcanceAdvNode2.Bonus2;
            }
        }

        if (ScenePlayerData.advMagicDamageBonusTimeCount > 0 && magicAdcanceAdvNode2 != null)
        {
            // Adds magicAdcanceAdvNode2 again while the timed bonus runs.
            damage += magicAdcanceAdvNode2.Bonus2;
        }

        return damage;
    }
    /// <summary>
    /// With null magicData the base is 0, and so is the result, because the stat only multiplies.
    /// </summary>
    public static float AttackRangeAdd(MagicData magicData)
    {
        float attackRange = 0;
        if (magicData != null)
        {
            attackRange = magicData.AttackRange;
        }
        WeaponAffixesType statType = WeaponAffixesType.AttackRange;
        CharacterStats playerStats = Singleton<PlayerManager>.Instance.CharacterStats;

        // The range stat multiplies: a base of 2 with +25% gives 2.5.
        attackRange *= (1 + playerStats.GetStatsFinalValue(statType));
        if (magicData != null)
        {
            attackRange = GetUpgradeAdd(magicData, attackRange, statType);
        }
        return attackRange;
    }
    /// <summary>
    /// The stat adds flat to the base, and the total is truncated after upgrades, so 2 + 1.7 = 3.7
    /// becomes 3.
    /// </summary>
    public static int PenValueAdd(MagicData magicData)
    {
        float penetration = magicData.Penetration;
        WeaponAffixesType statType = WeaponAffixesType.Penetration;
        CharacterStats playerStats = Singleton<PlayerManager>.Instance.CharacterStats;

        penetration += playerStats.GetStatsFinalValue(statType);

        if (magicData != null)
        {
            penetration = GetUpgradeAdd(magicData, penetration, statType);
        }

        return (int)penetration;
    }
    /// <summary>
    /// Whole number of attacks: InitialCount plus the AttackCount stat, then upgrades, truncated
    /// toward zero.
    /// </summary>
    public static int AttackNumAdd(MagicData magicData)
    {
        float attackNum = 0;

        if (magicData != null)
        {
            attackNum = magicData.InitialCount;
        }
        WeaponAffixesType statType = WeaponAffixesType.AttackCount;
        CharacterStats playerStats = Singleton<PlayerManager>.Instance.CharacterStats;
        attackNum += playerStats.GetStatsFinalValue(statType);

        if (magicData != null)
        {
            attackNum = GetUpgradeAdd(magicData, attackNum,statType);
        }
        return (int)attackNum;
    }
    /// <summary>
    /// Keeps the fraction, which AttackCountAdd turns into a chance of one extra attack.
    /// </summary>
    public static float MulAttackAdd(MagicData magicData)
    {
        float mulAttack = 0;
        if(magicData != null)
        {
            mulAttack = magicData.MultiAttack;
        }
        
        WeaponAffixesType statType = WeaponAffixesType.MultiAttack;
        CharacterStats playerStats = Singleton<PlayerManager>.Instance.CharacterStats;
        mulAttack += playerStats.GetStatsFinalValue(statType);

        if(magicData != null)
        {
            mulAttack = GetUpgradeAdd(magicData, mulAttack, statType);
        }
        return mulAttack;
    }

    #endregion
    #region 特效相关
    // Effect list
    public List<GameObject> effects = new List<GameObject>();
    /// <summary>
    /// effectTypes[i] is the pool type of effects[i]; subclasses add to both lists together.
    /// </summary>
    public List<EffectType> effectTypes = new List<EffectType>();

    #endregion



    /// <summary>
    /// Maps a spell Id to the level-up choice Id that boosts each affix type for that spell.
    /// GetUpgradeAdd indexes it directly, so every spell whose stats are computed needs an entry.
    /// Affix types missing from a spell's inner dictionary get no upgrade bonus.
    /// </summary>
    public static Dictionary<int, Dictionary<WeaponAffixesType, int>> upgradeRalation = new Dictionary<int, Dictionary<WeaponAffixesType, int>>
    {
        {42, new Dictionary<WeaponAffixesType, int>{
            {WeaponAffixesType.Damage, 43},
            {WeaponAffixesType.AttackRange, 44 },
            {WeaponAffixesType.DamageInterval, 45 },
            {WeaponAffixesType.CastSpeed, 46 },
             {WeaponAffixesType.AttackDuration, 47 }
        } },{48, new Dictionary<WeaponAffixesType, int>{
            {WeaponAffixesType.Damage, 49},
            {WeaponAffixesType.CritChance, 50 },
            {WeaponAffixesType.CritDamage, 51 },
             {WeaponAffixesType.AttackRange, 52 },
            {WeaponAffixesType.MultiAttack, 53 }
        } },{54, new Dictionary<WeaponAffixesType, int>{
            {WeaponAffixesType.Damage, 55},
            {WeaponAffixesType.AttackDuration, 56 },
            {WeaponAffixesType.MultiAttack, 57 },
             {WeaponAffixesType.DamageInterval, 58},
                   {WeaponAffixesType.AttackRange, 59 }
        } },{60, new Dictionary<WeaponAffixesType, int>{
             {WeaponAffixesType.Damage, 61},
            {WeaponAffixesType.AttackRange, 62 },
            {WeaponAffixesType.DamageInterval, 63 },
              {WeaponAffixesType.AttackDuration, 64 },
            {WeaponAffixesType.MultiAttack, 65 }
        } },{66, new Dictionary<WeaponAffixesType, int>{
             {WeaponAffixesType.Damage, 67},
            {WeaponAffixesType.MultiAttack, 68 },
            {WeaponAffixesType.CastSpeed, 69 },
              {WeaponAffixesType.AttackRange, 70 }
        } },{71, new Dictionary<WeaponAffixesType, int>{
             {WeaponAffixesType.Damage, 72},
            {WeaponAffixesType.AttackRange, 73 },
            {WeaponAffixesType.Penetration, 74 },
             {WeaponAffixesType.MultiAttack, 75 }
        } },{76, new Dictionary<WeaponAffixesType, int>{
            {WeaponAffixesType.Damage, 77},
            {WeaponAffixesType.MultiAttack, 78 },
            {WeaponAffixesType.AttackCount, 79 },
             {WeaponAffixesType.CritChance, 80 }
        } },{81, new Dictionary<WeaponAffixesType, int>{
             {WeaponAffixesType.Damage, 82},
            {WeaponAffixesType.AttackRange, 83 },
            {WeaponAffixesType.MultiAttack, 84 },
            {WeaponAffixesType.CastSpeed, 85 }
        } },{86, new Dictionary<WeaponAffixesType, int>{
             {WeaponAffixesType.Damage, 87},
            {WeaponAffixesType.AttackRange, 88 },
            {WeaponAffixesType.MultiAttack, 89 },
            {WeaponAffixesType.CastSpeed, 90 },
             {WeaponAffixesType.MoveSpeed, 91 }
        } },{92, new Dictionary<WeaponAffixesType, int>{
            {WeaponAffixesType.Damage, 93},
            {WeaponAffixesType.AttackRange, 94 },
            {WeaponAffixesType.Penetration, 95 },
            {WeaponAffixesType.MultiAttack, 96 },
             {WeaponAffixesType.CritChance, 97 }
        } },{98, new Dictionary<WeaponAffixesType, int>{
             {WeaponAffixesType.Damage, 99},
            {WeaponAffixesType.AttackCount, 100 },
            {WeaponAffixesType.MultiAttack, 101},
              {WeaponAffixesType.Penetration, 102 },
            {WeaponAffixesType.CastSpeed, 103 }
        } },{104, new Dictionary<WeaponAffixesType, int>{
             {WeaponAffixesType.Damage, 105},
            {WeaponAffixesType.AttackRange, 106 },
            {WeaponAffixesType.MultiAttack, 107 },
            {WeaponAffixesType.CastSpeed, 108 }
        } }, {109, new Dictionary<WeaponAffixesType, int>{
             {WeaponAffixesType.Damage, 110},
            {WeaponAffixesType.AttackDuration, 111 },
            {WeaponAffixesType.CastSpeed, 112 },
            {WeaponAffixesType.AttackRange, 113 },
             {WeaponAffixesType.DamageInterval, 114 }
        } },


        {115, new Dictionary<WeaponAffixesType, int>{
            {WeaponAffixesType.AttackCount, 116},
            {WeaponAffixesType.Damage, 117},
            {WeaponAffixesType.AttackDuration, 118},
            {WeaponAffixesType.CastSpeed, 119},
            {WeaponAffixesType.MultiAttack, 120},
            {WeaponAffixesType.AttackRange, 121},
            {WeaponAffixesType.DamageInterval, 122 }
        } },
         {123, new Dictionary<WeaponAffixesType, int>{
            {WeaponAffixesType.AttackCount, 124},
            {WeaponAffixesType.Damage, 125},
            {WeaponAffixesType.AttackDuration, 126},
            {WeaponAffixesType.CastSpeed, 127},
            {WeaponAffixesType.MultiAttack, 128},
            {WeaponAffixesType.AttackRange, 129}
        } },

        {130, new Dictionary<WeaponAffixesType, int>{
            {WeaponAffixesType.AttackCount, 131},
            {WeaponAffixesType.Damage, 132},
            {WeaponAffixesType.AttackDuration, 133},
            {WeaponAffixesType.CastSpeed, 134},
            {WeaponAffixesType.MultiAttack, 135},
            {WeaponAffixesType.AttackRange, 136}
        } },
         {137, new Dictionary<WeaponAffixesType, int>{
            {WeaponAffixesType.Damage, 138},
            {WeaponAffixesType.AttackDuration, 139},
            {WeaponAffixesType.CastSpeed, 140},
          {WeaponAffixesType.AttackRange, 141},
            {WeaponAffixesType.DamageInterval, 142 }
        } },
        {143, new Dictionary<WeaponAffixesType, int>{
            {WeaponAffixesType.AttackDuration, 144},
            {WeaponAffixesType.CastSpeed, 145}
        } },
        {146, new Dictionary<WeaponAffixesType, int>{
            {WeaponAffixesType.AttackCount, 147},
            {WeaponAffixesType.Damage, 148},
            {WeaponAffixesType.AttackDuration, 149},
            {WeaponAffixesType.CastSpeed, 150},
            {WeaponAffixesType.MultiAttack, 151},
            {WeaponAffixesType.AttackRange, 152},
            {WeaponAffixesType.DamageInterval, 153 }
        } },
         {154, new Dictionary<WeaponAffixesType, int>{
            {WeaponAffixesType.AttackCount, 155},
            {WeaponAffixesType.Damage, 156},
            {WeaponAffixesType.AttackDuration, 157},
            {WeaponAffixesType.CastSpeed, 158},
            {WeaponAffixesType.MultiAttack, 159},
            {WeaponAffixesType.AttackRange, 160}
        } },
        {161, new Dictionary<WeaponAffixesType, int>{
            {WeaponAffixesType.Damage, 162},
            {WeaponAffixesType.AttackDuration, 163},
            {WeaponAffixesType.CastSpeed, 164},
            {WeaponAffixesType.AttackRange, 165},
            {WeaponAffixesType.DamageInterval, 166 }
        } }
    };

}
