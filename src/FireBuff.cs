/*
 * A burning status effect that tints a non-boss carrier red when applied. On each damage tick it
 * hits the carrier with DamagePerTick scaled by the buff's upgraded effect, the player's damage
 * bonus, the fire talent bonus and a crit roll.
 */
using UnityEngine;

public class FireBuff : BaseBuff
{
    public FireBuff(BuffData data, GameObject target)
    {
        this.data = data;
        this.target = target;
    }

    protected override void OnUpdate(float deltaTime)
    {
        base.OnUpdate(deltaTime);
    }

    protected override void OnIntervalDamage()
    {
        target.GetComponent<EnemyManager>().TakeDamage(GetDamage(), showTxt: false);
    }


    /// <summary>
    /// The floor of 1 is checked before any multiplier, and returning there skips the bonuses and
    /// the crit. Example: tick 10, effect 0.2, damage bonus 0.5 and talent 0.1 give 10×1.2×1.5×1.1
    /// = 19.8 before a crit.
    /// </summary>
    private DamageResult GetDamage()
    {
        // 角色基础面板引用
        var characterStats = Singleton<PlayerManager>.Instance.CharacterStats;
        float debuffBonus = BuffManager.GetBuffFinalEffect(data);
        // 灼烧基础单次伤害
        float baseBurnDamage = data.DamagePerTick * (1 + debuffBonus);
        float curDamage = baseBurnDamage;
        // 灼烧自身减防
        float debuffDefReduce = 0f;
        // 基础伤害计算逻辑： 灼烧伤害 - 减防
        curDamage -= debuffDefReduce;

        // 最低伤害
        if (curDamage < 1)
        {
            return new DamageResult(1, false);
        }

        // 角色造成百分比伤害加成
        var characterDmgBonus = characterStats.GetStatsFinalValue(
            WeaponAffixesType.Damage,
            -1f
        );
        curDamage *= 1 + characterDmgBonus;

        // 天赋提升灼烧伤害
        float burningDamageBonus = TalentManager.talentBonus.fireDebuffDmgBonus;
        curDamage = curDamage * (1 + burningDamageBonus);
        
        bool isCrit = false;
        float critChance = characterStats.GetStatsFinalValue(WeaponAffixesType.CritChance, -1f);
        // 暴击判断
        if (Random.Range(0f, 1f) < critChance)
        {
            isCrit = true;
            // The crit multiplier is applied as a full factor, not as an added percentage.
            float critMul = characterStats.GetStatsFinalValue(WeaponAffixesType.CritDamage, -1f);
            curDamage = curDamage * critMul;
        }

        return new DamageResult(curDamage, isCrit);
    }
    
    public override void OnAddBuff()
    {
        base.OnAddBuff();
        if (sr && !IsBoss)
        {
            sr.color = new Color(255f / 255, 0 / 255, 0 / 255);
        }
    }
}
