using System;
using UnityEngine;

/// <summary>
/// 武器技能的基类
/// The primary weapon's skill, added to the SkillManager object by SkillManager. A cast keeps
/// the skill active (isSkilling) for its duration; when it ends, SkillManager's cooldown starts.
/// Skills whose effect is a stat bonus while active are read by CharacterStats; a SkillN class
/// (Skill1, Skill2) adds what one skill needs beyond that.
/// </summary>
public class BaseSkill : MonoBehaviour
{
    public SkillData skillData;
    /// <summary>
    /// 是否释放中
    /// </summary>
    public bool isSkilling;

    [Header("持续时间")]
    [SerializeField] private float duration = 6f;
    [Header("冷却时间")]
    [SerializeField] private float cooldown = 20f;
    [Header("冷却中每击杀一个敌人减少的冷却时间")]
    [SerializeField] private float cooldownReducePerKill = 0.2f;

    private float durationTimer;
    private GameObject skillEffect;
    private EffectType skillEffectType;

    void Update()
    {
        if (!isSkilling)
        {
            return;
        }
        durationTimer -= Time.deltaTime;
        if (durationTimer <= 0f)
        {
            EndSkill();
        }
    }

    /// <summary>
    /// Starts the skill: plays its sound ("Skill" + id) and, for skills that have one, shows the
    /// Skill{id}_1 effect on the hero for the duration.
    /// </summary>
    public virtual void OnCast()
    {
        isSkilling = true;
        durationTimer = duration;
        AudioManager.Instance.PlaySound("Skill" + skillData.Id.ToString(), 1f, 1f);

        if (Enum.TryParse($"Skill{skillData.Id}_1", out EffectType effectType))
        {
            GameObject effect = UISingleton<EffectPool>.Instance.SpawnEffect(effectType, 0);
            if (effect != null)
            {
                PlayerManager player = Singleton<PlayerManager>.Instance;
                effect.transform.parent = player.center;
                effect.transform.localPosition = Vector3.zero;
                skillEffect = effect;
                skillEffectType = effectType;
            }
        }
    }

    /// <summary>
    /// Ends the active phase and starts the cooldown.
    /// </summary>
    public void EndSkill()
    {
        if (!isSkilling)
        {
            return;
        }
        isSkilling = false;
        durationTimer = 0f;
        ReturnEffect();
        Singleton<SkillManager>.Instance.currentCooldown = cooldown;
    }

    /// <summary>
    /// Ends the active phase without a cooldown, when the run is over or the weapon changes.
    /// </summary>
    public void ClearSkill()
    {
        isSkilling = false;
        durationTimer = 0f;
        ReturnEffect();
    }

    private void ReturnEffect()
    {
        if (skillEffect != null)
        {
            UISingleton<EffectPool>.Instance.ReturnToPool(skillEffect, skillEffectType);
            skillEffect = null;
        }
    }

    /// <summary>
    /// A kill while the skill cools down shortens the wait.
    /// </summary>
    public void OnKillEnemy(GameObject enemy)
    {
        SkillManager skillManager = Singleton<SkillManager>.Instance;
        if (!isSkilling && skillManager.currentCooldown > 0f)
        {
            skillManager.currentCooldown = Mathf.Max(0f, skillManager.currentCooldown - cooldownReducePerKill);
        }
    }
}
