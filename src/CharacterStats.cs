/*
 * Holds one character's base data and current hit points, and works out the final value of any
 * stat. Most stat properties pass the base value through a CharactersAdvManager helper.
 * GetStatsFinalValue builds each final value from two running totals, a flat base and a percent
 * sum. Sources include the character's own stats, bag items, upgrade choices, the active skill,
 * altar attributes, talents, scene accumulators and advancement nodes. It then combines the totals
 * according to the affix database and applies weapon-shape and map-stage multipliers. A max-HP
 * event recomputes Hp and rescales CurrentHp to keep the same fraction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class CharacterStats
{
    /// <summary>
    /// Source of every base value read below, apart from Hp and CurrentHp; it must be assigned
    /// before any stat property is read.
    /// </summary>
    public CharacterData characterData;

    float currentHp;

    public int Id => characterData.Id;

    public CharacterStats()
    {
        // Every constructed instance registers its own handler, so each instance rescales its HP
        // whenever the max-HP event is raised.
        EventBus.AddMaxHpEvent(OnMaxHpChange);
    }

    /// <summary>
    /// Recomputes Hp from the player's final HP value, using this instance's base Hp as the default
    /// base, then scales it by 1 + PlayerHpReduceBonus. Example: CurrentHp 50 of Hp 100 gives rate
    /// 0.5; if the new Hp is 120, CurrentHp becomes 60.
    /// </summary>
    void OnMaxHpChange()
    {
        // Skipped while Hp is 0 so the ratio never divides by zero; events raised before Hp is
        // first set change nothing.
        if (Hp != 0)
        {
            float rate = CurrentHp / Hp;
            Hp = Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.Hp, characterData.Hp) * (1 + MapLevelStageConfig.PlayerHpReduceBonus);
            // Assigned after Hp so the setter's clamp uses the new maximum rather than the old
            // one.
            CurrentHp = Hp * rate;

        }
    }

    /// <summary>
    /// Clamps into the range 0 to Hp. With Hp 100, assigning 130 stores 100 and assigning -5 stores
    /// 0; while Hp is 0 every assignment stores 0.
    /// </summary>
    public float CurrentHp { get => currentHp; set {
            currentHp = value;
            if (value < 0)
            {
                currentHp = 0;
            }
            float maxHp = Hp;
            if (currentHp > maxHp)
            {
                currentHp = maxHp;
            }
        } }
    /// <summary>
    /// Plain stored maximum, not derived from characterData; OnMaxHpChange and outside callers set
    /// it.
    /// </summary>
    public float Hp { get;  set; }
    /// <summary>
    /// The affix type passed with each base value picks the advancement bonus. Some properties use
    /// AdvBonus and some use AdvMidBonus. Properties returning characterData directly get no
    /// advancement bonus at all.
    /// </summary>
    [Tooltip("攻击力")]
    public float Attack => CharactersAdvManager.AdvBonus(characterData.Attack, WeaponAffixesType.Attack);
    [Tooltip("防御力")]
    public float Defense => CharactersAdvManager.AdvBonus(characterData.Defense, WeaponAffixesType.Defense);
    [Tooltip("伤害加成")]
    public float Damage => CharactersAdvManager.AdvMidBonus(characterData.Damage, WeaponAffixesType.Damage);
    [Tooltip("暴击几率")]
    public float CritChance => CharactersAdvManager.AdvBonus(characterData.CritChance, WeaponAffixesType.CritChance);
    [Tooltip("暴击伤害")]
    public float CritDamage => CharactersAdvManager.AdvBonus(characterData.CritDamage, WeaponAffixesType.CritDamage);
    [Tooltip("多重攻击")]
    public float MultiAttack => CharactersAdvManager.AdvMidBonus(characterData.MultiAttack, WeaponAffixesType.MultiAttack);
    [Tooltip("攻击次数")]
    public int AttackCount => characterData.AttackCount;
    [Tooltip("攻击间隔（秒）")]
    public float AttackInterval => CharactersAdvManager.AdvBonus(characterData.AttackInterval, WeaponAffixesType.AttackInterval);
    [Tooltip("施法速度")]
    public float CastSpeed => CharactersAdvManager.AdvBonus(characterData.CastSpeed, WeaponAffixesType.CastSpeed);
    [Tooltip("幸运值")]
    public int Luck => (int)CharactersAdvManager.AdvMidBonus(characterData.Luck, WeaponAffixesType.Luck);
    [Tooltip("闪避几率")]
    public float DodgeChance => CharactersAdvManager.AdvMidBonus(characterData.DodgeChance, WeaponAffixesType.DodgeChance);
    [Tooltip("格挡强度")]
    public float BlockStrength => CharactersAdvManager.AdvMidBonus(characterData.BlockStrength, WeaponAffixesType.BlockStrength);
    [Tooltip("移动速度")]
    public float MoveSpeed => CharactersAdvManager.AdvBonus(characterData.MoveSpeed, WeaponAffixesType.MoveSpeed);
    [Tooltip("拾取范围")]
    public float PickupRange => characterData.PickupRange;
    [Tooltip("经验获取倍率")]
    public float ExpGainRate => characterData.ExpGainRate;
    [Tooltip("金币获取倍率")]
    public float GoldGainRate => characterData.GoldGainRate;
    [Tooltip("攻击穿透")]
    public int Penetration => characterData.Penetration;
    [Tooltip("范围(%投射物范围，投射物攻击大小，投射物飞行距离)")]
    public float AttackRange => characterData.AttackRange;
    [Tooltip("持续时间加成(%)")]
    public float AttackDuration => characterData.AttackDuration;
    [Tooltip("复活次数")]
    public int ReviveCount => characterData.ReviveCount;
    [Tooltip("生命再生")]
    public float LifeRegen => CharactersAdvManager.AdvMidBonus(characterData.LifeRegen, WeaponAffixesType.LifeRegen);
    [Tooltip("升级生命恢复")]
    public float UpgradeLifeRecovery => CharactersAdvManager.AdvMidBonus(characterData.UpgradeLifeRecovery, WeaponAffixesType.UpgradeLifeRecovery);
    [Tooltip("物理伤害加成")]
    public float PhysicalDamageBonus => characterData.PhysicalDamageBonus;
    [Tooltip("魔法伤害加成")]
    public float MagicDamageBonus => characterData.MagicDamageBonus;
    [Tooltip("铁匠好感度")]
    public int BlacksmithFavor => characterData.BlacksmithFavor;
    [Tooltip("商人好感度")]
    public int MerchantFavor => characterData.MerchantFavor;
    [Tooltip("裁缝好感度")]
    public int TailorFavor => characterData.TailorFavor;

    /// <summary>
    /// Sums one compute type (flat or percent) of a stat over the first item list of the player
    /// bag, skipping invalid items. Prop id 65 never contributes through its regular GetStatsBonus.
    /// It adds only its first BonusList entry, and only to percent MoveSpeed. Every other item adds
    /// its own bonus, and props also add their star bonuses in the percent pass.
    /// </summary>
    float GetBagStatsBonus(WeaponAffixesType type, AffixesBonusType computeType)
    {
        float all = 0;
        List<BagItem> items = PlayerBagGrid.Instance.itemDatas[0];
        foreach (var item in items)
        {
            BagItemBase baseData = item.BagItemBase;

            if (item.isInvalid) continue;
            // ItemType is checked first, so the PropData cast is only made on prop items.
            if (baseData.ItemType == BagItemType.Prop && (baseData as PropData).Id == 65)
            {
                if (type == WeaponAffixesType.MoveSpeed && computeType == AffixesBonusType.percent)
                {
                    all += (baseData as PropData).BonusList[0].Bonus;
                }
            }
            else
            {
                all += baseData.GetStatsBonus(type, computeType);
                // Star bonuses are added only in the percent pass, so they are never counted as
                // flat values.
                if (baseData.ItemType == BagItemType.Prop && computeType == AffixesBonusType.percent)
                {
                    all += GetSpecialPropsBonus(item, type, computeType);
                }
            }
        }
        return all;
    }

    /// <summary>
    /// Returns star-activation bonuses for a few prop ids. For Attack, ids 0, 1 and 9 add
    /// StarEffectBonus[0] once if at least one star is active. For AttackInterval, id 1 adds
    /// StarEffectBonus[1] once. For AttackDuration, id 4 scales StarEffectBonus[0] by the active
    /// star count, e.g. 0.1 × 3 = 0.3. Every other case returns 0.
    /// </summary>
    float GetSpecialPropsBonus(BagItem bagItem, WeaponAffixesType type, AffixesBonusType computeType)
    {
        float all = 0;
        PropData data = bagItem.BagItemBase as PropData;
        int id = data.Id;
        switch (type)
        {
            case WeaponAffixesType.Attack:
                if (id == 1 || id == 0 || id == 9)
                {
                    if (AppData.GetStarActiveCount(bagItem) > 0)
                    {
                        all += data.StarEffectBonus[0] * 1;
                    }
                }
                break;
            case WeaponAffixesType.AttackInterval:
                if (id == 1)
                {
                    if (AppData.GetStarActiveCount(bagItem) > 0)
                    {
                        all += data.StarEffectBonus[1] * 1;
                    }
                }
                break;
            case WeaponAffixesType.AttackDuration:
                if (id == 4)
                {
                    int activeCount = AppData.GetStarActiveCount(bagItem);
                    all += data.StarEffectBonus[0] * activeCount;
                }
                break;
        }
        return all;
    }




    /// <summary>
    /// 获取属性加成
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public float GetStatsBonus(WeaponAffixesType type, AffixesBonusType computeType)
    {
        // The affix database's ComputeType decides whether this character's own value for the stat
        // counts as flat or as percent, so the value lands in exactly one of the two passes.
        AffixesData data = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(type);
        if (data.ComputeType != computeType)
        {
            return 0;
        }
        float bonus = 0;
        // The value is looked up by the enum member's name as a string, so a stat property must
        // share its enum name to be found; a null result leaves the bonus at 0.
        object value = AppData.GetValueByName(this, type.ToString());
        if (value != null)
        {
            // Convert.ChangeType also turns int stats such as Luck or Penetration into float.
            bonus = (float)Convert.ChangeType(value, typeof(float));
        }
        return bonus;
    }

    /// <summary>
    /// 获取属性计算值
    /// </summary>
    /// <param name="type"></param>
    /// <param name="defaultBaseValue">默认的基础数值</param>
    /// <returns></returns>
    public float GetStatsFinalValue(WeaponAffixesType type, float defaultBaseValue = -1)
    {

        // fin holds the result, baseDataValue the flat total and percentValues the summed
        // fractions that multiply it.
        float fin = 0;
        float baseDataValue = 0;
        float percentValues = 0;
        // -1 means "use this character's own stats". Any other defaultBaseValue replaces both the
        // own flat value and the own percent value, so percent then starts at 0; a real base of
        // exactly -1 cannot be passed.
        if (defaultBaseValue == -1)
        {
            baseDataValue += GetStatsBonus(type, AffixesBonusType.flat);
            percentValues += GetStatsBonus(type, AffixesBonusType.percent);
        }
        else
        {
            baseDataValue = defaultBaseValue;
        }

        // Computed for every stat but added only for Hp.
        float upgradeValue = CharactersAdvManager.AdvBonus(0, WeaponAffixesType.Hp);
        if (type == WeaponAffixesType.Hp)
        {
            baseDataValue += upgradeValue;
        }
        baseDataValue += GetBagStatsBonus(type, AffixesBonusType.flat);
        percentValues += GetBagStatsBonus(type, AffixesBonusType.percent);

        //技能加成
        foreach (var item in ScenePlayerData.upgradeChoiceDatas)
        {
            // Each chosen upgrade adds its flat and percent parts for this stat.
            baseDataValue += item.GetStatsBonus(type, AffixesBonusType.flat);
            percentValues += item.GetStatsBonus(type, AffixesBonusType.percent);
        }
        fin = Singleton<SkillManager>.Instance.GetStatsAdd(fin, type);
        //技能加成
        if (Singleton<SkillManager>.Instance.skillData != null && Singleton<SkillManager>.Instance.skillData.Id == 5)
        {
            if (type == WeaponAffixesType.Attack)
            {
                // With skill 5 active, Attack gains castTimes × qualityBonusEx in percent, e.g. 3
                // casts × 0.05 = 0.15. This bonus does not require the skill to be currently
                // running.
                float qualityBonusExBonus = Singleton<SkillManager>.Instance.castTimes * Singleton<SkillManager>.Instance.qualityBonusEx;
                percentValues += qualityBonusExBonus;
            }
        }
        else if (Singleton<SkillManager>.Instance.skillData != null && Singleton<SkillManager>.Instance.skillData.Id == 1)
        {
            // Skills 1, 2 and 8 add bonuses only while a current skill object exists and is
            // running. The cast assumes the running skill's class matches the skill data id.
            if (Singleton<SkillManager>.Instance.curSkill && Singleton<SkillManager>.Instance.curSkill.isSkilling)
            {
                if (type == WeaponAffixesType.AttackInterval)
                {
                    float attackSpeedBonus = (Singleton<SkillManager>.Instance.curSkill as Skill1).attackSpeedBonus;
                    percentValues += attackSpeedBonus;
                }
                else if (type == WeaponAffixesType.Attack)
                {
                    percentValues += Singleton<SkillManager>.Instance.qualityBonus;
                }
            }
        }
        else if (Singleton<SkillManager>.Instance.skillData != null && Singleton<SkillManager>.Instance.skillData.Id == 2)
        {
            if (Singleton<SkillManager>.Instance.curSkill && Singleton<SkillManager>.Instance.curSkill.isSkilling)
            {
                // Skill 2 can raise crit chance and crit damage; the two checks are independent,
                // but a single call matches only one type.
                if (type == WeaponAffixesType.CritChance)
                {
                    float critBonus = (Singleton<SkillManager>.Instance.curSkill as Skill2).GetCritChanceBonus();
                    percentValues += critBonus;
                }
                if (type == WeaponAffixesType.CritDamage)
                {
                    percentValues += (Singleton<SkillManager>.Instance.curSkill as Skill2).GetCritDamageBonus();
                }
            }
        }
        else if (Singleton<SkillManager>.Instance.skillData != null && Singleton<SkillManager>.Instance.skillData.Id == 8)
        {
            if (Singleton<SkillManager>.Instance.curSkill && Singleton<SkillManager>.Instance.curSkill.isSkilling)
            {
                // Skill 8 adds its quality bonus to crit chance only.
                if (type == WeaponAffixesType.CritChance)
                {
                    float qualityBonusBonus = Singleton<SkillManager>.Instance.qualityBonus;
                    percentValues += qualityBonusBonus;
                }
            }
        }

        foreach (var item in ScenePlayerData.altarAttrList)
        {
            List<WeaponAffixesType> relatedTypes = AppData.GetAffixesRelatedTypes(type);
            // An altar attribute counts toward this stat when its type is in the stat's
            // related-type list, not only when it equals the stat.
            if (relatedTypes.Contains(item.type))
            {
                percentValues += item.value;
            }
        }

        //天赋加成
        if (type == WeaponAffixesType.AttackInterval)
        {
            // Talent percent bonuses, one field per stat; only these seven stats receive one, and
            // MagicDamageBonus reads the statslDamageBonus field.
            percentValues += TalentManager.talentBonus.attackInterval;
        }
        else if (type == WeaponAffixesType.AttackRange)
        {
            percentValues += TalentManager.talentBonus.rangeBonus;
        }
        else if (type == WeaponAffixesType.MultiAttack)
        {
            percentValues += TalentManager.talentBonus.multiAttackBonus;
        }
        else if (type == WeaponAffixesType.Damage)
        {
            percentValues += TalentManager.talentBonus.damageBonus;
        }
        else if (type == WeaponAffixesType.PhysicalDamageBonus)
        {
            percentValues += TalentManager.talentBonus.physicalDamageBonus;
        }
        else if (type == WeaponAffixesType.MagicDamageBonus)
        {
            percentValues += TalentManager.talentBonus.statslDamageBonus;
        }
        else if (type == WeaponAffixesType.CastSpeed)
        {
            percentValues += TalentManager.talentBonus.castSpeedBonus;
        }

        if (type == WeaponAffixesType.DodgeChance)
        {
            // Item 56 turns move speed above the unmodified MoveSpeed property into dodge: (final
            // − base) / base × StarEffectBonus[0]. Example: base 5, final 6, star bonus 0.5 gives
            // 0.2 × 0.5 = 0.1. The MoveSpeed calculation never asks for DodgeChance, so the nested
            // call ends.
            AppData.EachItemById(56, (item) =>
            {
                float baseMoveSpeed = Convert.ToSingle(AppData.GetValueByName(Singleton<PlayerManager>.Instance.CharacterStats, "MoveSpeed"));
                float overFlowSpeedAdd = GetStatsFinalValue(WeaponAffixesType.MoveSpeed) - baseMoveSpeed;
                percentValues += overFlowSpeedAdd / baseMoveSpeed * (item.BagItemBase as PropData).StarEffectBonus[0];
                Debug.Log($"percentValues:{percentValues} valueAdd:{overFlowSpeedAdd} value:{baseMoveSpeed} valueAdd/value:{overFlowSpeedAdd / baseMoveSpeed} {(item.BagItemBase as PropData).StarEffectBonus[0]}");
            });
        }
        else if (type == WeaponAffixesType.Hp)
        {
            // Hp, Attack and Luck get flat additions accumulated by in-run upgrades in
            // ScenePlayerData.
            baseDataValue += ScenePlayerData.upgrade503AccValue;
        }
        else if (type == WeaponAffixesType.Attack)
        {
            baseDataValue += ScenePlayerData.upgrade504AccValue;
        }
        else if (type == WeaponAffixesType.Luck)
        {
            baseDataValue += ScenePlayerData.upgrade510AccValue;
        }

        //角色升级培养 属性加成
        if (type == WeaponAffixesType.Attack)
        {
            // Attack node 4 adds Bonus2 flat per enemy within 3.5 units of the player centre, e.g.
            // Bonus2 2 with 4 enemies adds 8.
            var advAttack4 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.Attack, 4);
            if (advAttack4 != null)
            {
                var list = EnemyFinder.GetNearestEnemy(Singleton<PlayerManager>.Instance.center.transform.position, 3.5f);
                baseDataValue += advAttack4.Bonus2 * list.Count;
            }
        }
        else if (type == WeaponAffixesType.Defense)
        {
            var advDef1 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.Defense, 1);
            if (advDef1 != null)
            {
                // Exact equality, so the percent bonus applies only while the player is at full
                // HP.
                if (Singleton<PlayerManager>.Instance.CharacterStats.CurrentHp == Singleton<PlayerManager>.Instance.CharacterStats.Hp)
                {
                    percentValues += advDef1.Bonus2;
                }
            }

            var advDef4 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.Defense, 4);
            if (advDef4 != null)
            {
                // Defense node 4 converts max HP into flat defense, e.g. Hp 200 × 0.05 = 10.
                baseDataValue += Singleton<PlayerManager>.Instance.CharacterStats.Hp * advDef4.Bonus2;
            }
        }
        else if (type == WeaponAffixesType.LifeRegen)
        {
            // From here, the advancement tree a node is read from often differs from the stat it
            // boosts. LifeRegen uses Hp node 1 and UpgradeLifeRecovery uses Hp node 0.
            // BlockStrength uses Defense node 2. AttackCount and Penetration use AttackInterval
            // nodes 0 and 1.
            var advLifeRegen1 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.Hp, 1);
            if (advLifeRegen1 != null)
            {
                baseDataValue += advLifeRegen1.Bonus2;
            }
        }
        else if (type == WeaponAffixesType.UpgradeLifeRecovery)
        {
            var advUpgradeLifeRecovery0 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.Hp, 0);
            if (advUpgradeLifeRecovery0 != null)
            {
                baseDataValue += advUpgradeLifeRecovery0.Bonus2;
            }
        }
        else if (type == WeaponAffixesType.BlockStrength)
        {
            var advBlockStrength2 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.Defense, 2);
            if (advBlockStrength2 != null)
            {
                percentValues += advBlockStrength2.Bonus2;
            }
        }
        else if (type == WeaponAffixesType.AttackCount)
        {
            var advAttackCount0 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.AttackInterval, 0);
            if (advAttackCount0 != null)
            {
                baseDataValue += advAttackCount0.Bonus2;
            }
        }
        else if (type == WeaponAffixesType.Penetration)
        {
            var advPenetration1 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.AttackInterval, 1);
            if (advPenetration1 != null)
            {
                percentValues += advPenetration1.Bonus2;
            }
        }
        else if (type == WeaponAffixesType.CastSpeed)
        {
            var advCastSpeed4 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.AttackInterval, 4);
            if (advCastSpeed4 != null)
            {
                // Scales with the final attack interval divided by 0.02: an interval of 1.0 gives
                // 50 × Bonus2. The AttackInterval calculation never asks for CastSpeed, so the
                // nested call ends.
                percentValues += GetStatsFinalValue(WeaponAffixesType.AttackInterval) / 0.02f * advCastSpeed4.Bonus2;
            }
        }
        else if (type == WeaponAffixesType.DodgeChance)
        {
            var advDodgeChance1 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.MoveSpeed, 1);
            if (advDodgeChance1 != null)
            {
                percentValues += advDodgeChance1.Bonus2;
            }

            var advDodgeChance2 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.MoveSpeed, 2);
            if (advDodgeChance2 != null)
            {
                // Each open, empty slot in the first bag grid adds Bonus2 once.
                foreach (var item in PlayerBagGrid.Instance.slots[0])
                {
                    if (item.Value.isOpen && item.Value.item == null)
                    {
                        percentValues += advDodgeChance2.Bonus2;
                    }
                }
            }
        }
        else if (type == WeaponAffixesType.CritDamage)
        {
            var advCritDamage2 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CritChance, 2);
            if (advCritDamage2 != null)
            {
                // Crit chance is capped at 1 before it feeds the crit-damage bonus: 0.3 × Bonus2
                // 0.01 × 100 gives 0.3. The CritChance calculation never asks for CritDamage.
                float critChance = Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.CritChance);
                if (critChance > 1)
                {
                    critChance = 1;
                }
                critChance *= advCritDamage2.Bonus2 * 100;
                percentValues += critChance;
            }
            // Timed bonus, counted only while the scene's crit-damage timer count is positive.
            if (ScenePlayerData.advCritDamageBonusTimeCount > 0)
            {
                var advCritDamage1 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CritChance, 1);
                if (advCritDamage1 != null)
                {
                    percentValues += advCritDamage1.Bonus2;
                }
            }
            // From two consecutive crits onward, adds advCritContinueAddTimes × Bonus2 of
            // CritDamage node 2.
            if (ScenePlayerData.advCritContinueTimes >= 2)
            {
                var advCritDamage2_ = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CritDamage, 2);
                if (advCritDamage2_ != null)
                {
                    percentValues += ScenePlayerData.advCritContinueAddTimes * advCritDamage2_.Bonus2;
                }
            }

        }
        else if (type == WeaponAffixesType.CritChance)
        {
            var advCritChance4 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CritChance, 4);
            if (advCritChance4 != null)
            {
                // CritChance node 4 pays out only when this enemy search, with a third argument of
                // 1, finds nobody within 3.5 units.
                var list = EnemyFinder.GetNearestEnemy(Singleton<PlayerManager>.Instance.center.transform.position, 3.5f, 1);
                if (list.Count == 0)
                {
                    percentValues += advCritChance4.Bonus2;
                }
            }

        }
        else if (type == WeaponAffixesType.AttackInterval)
        {
            // Timed attack-speed bonus, counted only while the scene's timer count is positive.
            if (ScenePlayerData.advCritAttackSpeedBonusTimeCount > 0)
            {
                var advAttackInterval3 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CritChance, 3);
                if (advAttackInterval3 != null)
                {
                    percentValues += advAttackInterval3.Bonus2;
                }
            }

        }
        else if (type == WeaponAffixesType.Damage)
        {
            var advDamage0 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.Attack, 3);
            if (advDamage0 != null)
            {
                // The local named currentHp actually holds missing HP. Example: Hp 200 and
                // CurrentHp 150 give a rate of 0.25, adding 0.25 × Bonus2 × 100.
                float currentHp = Singleton<PlayerManager>.Instance.CharacterStats.Hp - Singleton<PlayerManager>.Instance.CharacterStats.CurrentHp;
                float rate = currentHp / Singleton<PlayerManager>.Instance.CharacterStats.Hp;
                percentValues += rate * advDamage0.Bonus2 * 100;
            }
        }

        // This checks BonusType, a different field from the ComputeType used in GetStatsBonus.
        // Flat stats return base × (1 + percent), e.g. 100 × 1.25 = 125. Other stats return the
        // percent sum alone and the flat total is dropped.
        if (Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(type).BonusType == AffixesBonusType.flat)
        {
            fin = baseDataValue * (1 + percentValues);
        }
        else
        {
            fin = percentValues;
        }

        PlayerWeaponAttackBase attackBase = Singleton<PlayerManager>.Instance.Character.playerWeaponAttackBase;
        // Weapon shape rates scale the combined total, and only while a weapon attack component
        // exists and the primary bag item is a weapon; the && keeps GetPrimaryWeaponItem from
        // being called when attackBase is missing.
        if (attackBase && AppData.GetPrimaryWeaponItem().BagItemBase.ItemType == BagItemType.Weapon)
        {
            if (type == WeaponAffixesType.Attack)
            {
                fin *= (1 + attackBase.shapeData.AttackRate);
            }
            else if (type == WeaponAffixesType.AttackInterval)
            {
                fin *= (1 + attackBase.shapeData.AttackSpeedRate);
            }
            else if (type == WeaponAffixesType.CritChance)
            {
                fin *= (1 + attackBase.shapeData.CritChanceRate);
            }
            else if (type == WeaponAffixesType.CritDamage)
            {
                fin *= (1 + attackBase.shapeData.CritDamageRate);
            }
            else if (type == WeaponAffixesType.MultiAttack)
            {
                fin *= (1 + attackBase.shapeData.MultiAttackRate);
            }
            else if (type == WeaponAffixesType.Defense)
            {
                fin *= (1 + attackBase.shapeData.DefenseRate);
            }
        }

        if (type == WeaponAffixesType.Attack)
        {
            // Map-stage settings multiply Attack but are added to ExpGainRate.
            fin *= (1 + MapLevelStageConfig.PlayerDamageReduceBonus);
        }
        else if (type == WeaponAffixesType.ExpGainRate)
        {
            fin += (MapLevelStageConfig.ExpReduceBonus);
        }

        return fin;
    }







}
