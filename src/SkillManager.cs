using System;
using UnityEngine;

/// <summary>
/// 武器技能管理器
/// Holds the skill of the primary weapon (its first WeaponSkill): the skill data, the two quality
/// bonuses of the weapon's roll and the skill component (Skill{id}, or BaseSkill for a skill with
/// no class of its own). In battle the skill key casts it; after it ends, currentCooldown counts
/// down to 0 and a run may limit the number of casts.
/// </summary>
public class SkillManager : Singleton<SkillManager>
{
    /// <summary>
    /// Null while the primary weapon has no skill.
    /// </summary>
    [HideInInspector] public BaseSkill curSkill;
    [HideInInspector] public SkillData skillData;
    /// <summary>
    /// 品质加成（技能描述的第一个数值）
    /// </summary>
    [HideInInspector] public float qualityBonus;
    /// <summary>
    /// 额外品质加成（技能描述的第二个数值）
    /// </summary>
    [HideInInspector] public float qualityBonusEx;
    /// <summary>
    /// Casts this run with the current skill.
    /// </summary>
    [HideInInspector] public int castTimes;
    /// <summary>
    /// 0 or below means no limit.
    /// </summary>
    [Header("每局最多释放次数")]
    public int maxCastTimes;
    /// <summary>
    /// Seconds left before the next cast; exactly 0 when ready.
    /// </summary>
    [HideInInspector] public float currentCooldown;

    private GameObject lastKilledEnemy;
    private int lastKillFrame = -1;

    protected override void Awake()
    {
        base.Awake();
        EventBus.AddPrimaryWeaponEvent(SetSkill);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        EventBus.RemovePrimaryWeaponEvent(SetSkill);
    }

    /// <summary>
    /// Picks up the weapon already in the bag; later changes arrive through PrimaryWeaponChanged.
    /// </summary>
    void Start()
    {
        if (PlayerBagGrid.Instance)
        {
            SetSkill(AppData.GetPrimaryWeaponItem());
        }
    }

    void Update()
    {
        if (currentCooldown > 0f)
        {
            currentCooldown -= Time.deltaTime;
            if (currentCooldown < 0f)
            {
                currentCooldown = 0f;
            }
        }

        if (AppData.isInBattle && GameInput.BattleSkillPressedThisFrame())
        {
            TryCastSkill();
        }
    }

    /// <summary>
    /// Casts when the hero is alive, a skill is held, it is not already active, the cooldown is
    /// over and the cast limit is not reached.
    /// </summary>
    private void TryCastSkill()
    {
        if (!curSkill || curSkill.isSkilling || currentCooldown > 0f)
        {
            return;
        }
        if (!Singleton<PlayerManager>.Instance.IsAlive)
        {
            return;
        }
        if (maxCastTimes > 0 && castTimes >= maxCastTimes)
        {
            return;
        }
        castTimes++;
        curSkill.OnCast();
    }

    /// <summary>
    /// Replaces the skill component with the new weapon's. The cooldown keeps running across a
    /// weapon change; the cast count starts again with the new skill.
    /// </summary>
    private void SetSkill(BagItem weaponItem)
    {
        RemoveSkill();
        if (!weaponItem || weaponItem.BagItemBase.ItemType != BagItemType.Weapon)
        {
            return;
        }
        WeaponData weaponData = weaponItem.BagItemBase as WeaponData;
        if (weaponData.Skills.Count == 0)
        {
            return;
        }

        WeaponSkill weaponSkill = weaponData.Skills[0];
        skillData = Singleton<DataSource>.Instance.skillsDatabase.GetData(weaponSkill.SkillId);
        qualityBonus = weaponSkill.QualityBonus;
        qualityBonusEx = weaponSkill.QualityBonusEx;

        // Reflection finds the class by its bare name, like the weapon attacks and spells.
        Type skillType = Type.GetType("Skill" + skillData.Id.ToString());
        if (skillType == null)
        {
            skillType = typeof(BaseSkill);
        }
        curSkill = (BaseSkill)gameObject.AddComponent(skillType);
        curSkill.skillData = skillData;
    }

    private void RemoveSkill()
    {
        if (curSkill)
        {
            curSkill.ClearSkill();
            Destroy(curSkill);
        }
        curSkill = null;
        skillData = null;
        qualityBonus = 0f;
        qualityBonusEx = 0f;
        castTimes = 0;
    }

    /// <summary>
    /// The skills' stat bonuses are read by CharacterStats itself (skills 1, 2, 5 and 8), so the
    /// value passes through unchanged.
    /// </summary>
    public float GetStatsAdd(float value, WeaponAffixesType type)
    {
        return value;
    }

    /// <summary>
    /// A kill is reported from the lethal hit and again from the death; the second report of the
    /// same enemy in the same frame is ignored.
    /// </summary>
    public void OnKillEnemy(GameObject enemy)
    {
        if (enemy == lastKilledEnemy && Time.frameCount == lastKillFrame)
        {
            return;
        }
        lastKilledEnemy = enemy;
        lastKillFrame = Time.frameCount;
        if (curSkill)
        {
            curSkill.OnKillEnemy(enemy);
        }
    }

    /// <summary>
    /// Ends the run's skill state: the active phase, the cooldown and the cast count. The skill
    /// stays bound to the weapon.
    /// </summary>
    public void ClearSkill()
    {
        if (curSkill)
        {
            curSkill.ClearSkill();
        }
        currentCooldown = 0f;
        castTimes = 0;
    }
}
