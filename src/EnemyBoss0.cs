/*
 * Drives a boss that walks toward the player through the base enemy logic and, when the player is
 * within skill range and the cooldown has run out, stops and casts an area skill. The cast is a
 * chain of coroutines: a charge delay, then a set of circle positions around the player, each
 * shown first as a pooled warning and then replaced by a damaging pooled effect, while a separate
 * timer ends the cast after skillDuration plus a short recovery. isCastSkilling is the shared
 * flag: OnMove sets it, only the end of that chain clears it, and while it is set the base
 * movement is skipped.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

public class EnemyBoss0 : EnemyManager
{
    /// <summary>
    /// Animator parameter ids are hashed once so the triggers are set by id instead of by string on
    /// every call.
    /// </summary>
    private static readonly int DIE_TRIGGER = Animator.StringToHash("Die");
    private static readonly int SKILL_ATTACK_TRIGGER = Animator.StringToHash("SkillAttack");
    private static readonly int SKILL_RECOVER_TRIGGER = Animator.StringToHash("SkillRecover");

    [Header("技能持续时间")] [SerializeField]
    private float skillDuration;

    [Header("技能释放与主角距离")] [SerializeField]
    private float skillDistance;

    [Header("技能冷却时间")] [SerializeField]
    private float skillCooldown;

    [Header("技能每个光圈的范围")] [SerializeField]
    private float skillCicleRange;

    [Header("技能光圈的个数")] [SerializeField]
    private float skillCircleCount;

    /// <summary>
    /// Counts down only while the player is in range and starts at 0, so the first frame in range
    /// casts at once.
    /// </summary>
    private float coolDownTime;

    private bool isCastSkilling;

    public override void OnInitData()
    {
        isFlipX = true;
        base.OnInitData();
        // Registers this boss with the boss HUD and makes the HUD visible.
        UISingleton<GameManager>.Instance.uIBossHud.bossManager = this;
        UISingleton<GameManager>.Instance.uIBossHud.gameObject.SetActive(true);
    }

    public override void OnMove()
    {
        // The cooldown ticks only on frames when the player is within skillDistance, so time spent
        // out of range does not count toward the next cast.
        if (
            Vector2.Distance(transform.position, Singleton<PlayerManager>.Instance.transform.position) <= skillDistance)
        {
            coolDownTime -= Time.deltaTime;
            if (coolDownTime <= 0)
            {
                isCastSkilling = true;
                CastSkill();
            }
        }

        if (isCastSkilling == false)
        {
            base.OnMove();
        }
        else
        {
            StopMove();
        }
    }

    public override void OnTakeDamage()
    {
        base.OnTakeDamage();
    }

    public override void OnDeath()
    {
        base.OnDeath();
    }

    private void CastSkill()
    {
        animator.SetTrigger(SKILL_ATTACK_TRIGGER);
        // The cooldown is reset at cast start, so it keeps running down during the cast itself
        // while the player stays in range.
        coolDownTime = skillCooldown;
        // Total lock time is 0.7 s of charge, then skillDuration, then 0.5 s in EndSkill; for
        // example, with skillDuration 3 the boss stands still for 4.2 s.
        StartCoroutine(ChargeSkill(0.7f));
    }

    private void StopMove()
    {
    }

    IEnumerator ChargeSkill(float time)
    {
        yield return new WaitForSeconds(time);
        StartCoroutine(RecoverSkill(skillDuration));
        // Circles are laid out around where the player stands at the end of the charge, not at
        // cast start; radius 0.5 with spacing 0.01 keeps every centre at least 1.01 from the
        // others.
        var tagPoses = GenerateRandomNonOverlappingCircles(Singleton<PlayerManager>.Instance.transform.position,
            (int)skillCircleCount, 0.5f, 0.01f);
        for (int i = 0; i < tagPoses.Count; i++)
        {
            // Warnings are staggered 0.5 s apart, so with 4 circles the last warning appears 1.5 s
            // after the first.
            StartCoroutine(ShowWarning(i * 0.5f, tagPoses[i]));
        }
    }

    public void PlayerDieAnimation()
    {
        animator.SetTrigger(DIE_TRIGGER);
    }

    IEnumerator RecoverSkill(float time)
    {
        yield return new WaitForSeconds(time);
        animator.SetTrigger(SKILL_RECOVER_TRIGGER);
        StartCoroutine(EndSkill(0.5f));
    }

    IEnumerator EndSkill(float time)
    {
        yield return new WaitForSeconds(time);
        isCastSkilling = false;
    }

    IEnumerator ShowWarning(float time, Vector3 pos)
    {
        yield return new WaitForSeconds(time);
        var warning = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Boss_Skill_Waring, 0f);
        warning.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        warning.transform.position = pos;
        // After the 2 s warning the marker goes back to the pool and the damaging effect takes its
        // place 0.55 units lower, with this boss set as its owner.
        warning.GetComponent<BossSkillWarning>().StartWaring(2, () =>
        {
            UISingleton<EffectPool>.Instance.ReturnToPool(warning, EffectType.Boss_Skill_Waring);
            var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Boss0_Skill_0, 1.4f);
            effect.GetComponent<BossSkillCollision>().enemyManager = this;
            effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            effect.transform.localScale = Vector2.one;
            effect.transform.position = pos + new Vector3(0,-0.55f,0);
        });
    }

    /// <summary>
    /// Returns up to count points, the first being the centre itself, so a count of 1 or less
    /// yields only the centre. Each candidate gets a random angle and a distance between
    /// minDistance and minDistance·√count, and it is kept only if it is at least minDistance from
    /// every accepted point. For example, radius 0.5, spacing 0.01 and count 4 give minDistance
    /// 1.01 and maxDistance 2.02. The loop stops after maxTries draws, so fewer than count points
    /// can come back.
    /// </summary>
    private List<Vector2> GenerateRandomNonOverlappingCircles(Vector2 center, int count, float radius, float spacing = 0.1f, int maxTries = 1000)
    {
        List<Vector2> positions = new List<Vector2>();
        positions.Add(center);
        float minDistance = radius * 2 + spacing;

        float maxDistance = minDistance * Mathf.Sqrt(count); // 越多圈就自动扩展半径
        int tryCount = 0;
        while (positions.Count < count && tryCount < maxTries)
        {
            tryCount++;

            float angle = Random.Range(0f, Mathf.PI * 2f);
            float distance = Random.Range(minDistance, maxDistance);
            Vector2 candidate = center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * distance;

            bool overlaps = false;
            foreach (var pos in positions)
            {
                if (Vector2.Distance(candidate, pos) < minDistance)
                {
                    overlaps = true;
                    break;
                }
            }

            if (!overlaps)
            {
                positions.Add(candidate);
            }
        }

        return positions;
    }

}
