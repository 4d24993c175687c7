/*
 * Runs a boss that, on a cooldown, picks a skill different from the previous one and starts its
 * animation, warning markers and spawn coroutines, while public handlers fire sword waves, chain
 * attacks, teleport and resume walking. The animator's IsMoving bool is the shared gate: base
 * movement runs only while it is true, skills set it false, and an end handler sets it true again.
 * Every damaging object gets a BossSkillCollision whose GetDamage delegate runs GetSkillDamage on
 * the per-level damage from EnemyBoss1000Config. That config also supplies HP, cooldown,
 * durations, speeds and counts. CastTeleportToPos puts the boss into a mode that halts OnMove and
 * makes sword waves lethal.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class EnemyBoss1000 : EnemyManager
{
    [Header("Effect Prefabs")] public GameObject Boss1000_SwordTrail_Small;
    public GameObject Boss1000_SwordTrail_Big;
    public GameObject Skill_Sector;

    /// <summary>
    /// Number of completed Attack0 passes in the current small-wave combo; see OnAttack0End.
    /// </summary>
    private int attack0Count = 0;
    /// <summary>
    /// Set by CastTeleportToPos; after that, sword waves spawn as must-hit and force-lethal and
    /// deal 100× damage.
    /// </summary>
    private bool isMustDead = false;
    [Header("脚底")] [SerializeField] private Transform bottom;

    [SerializeField] private EnemyBoss1000Config levelConfig;

    public bool isGuideBoss = false;
    /// <summary>
    /// While true, OnMove returns at once, so the boss neither walks nor casts.
    /// </summary>
    bool isShowing = false;
    /// <summary>
    /// Seconds of auto-casting elapsed; the guide boss uses it once to hand control to the guide
    /// after 10 s.
    /// </summary>
    private float guidTimeCount;

    public override void OnInitData()
    {
        base.OnInitData();
        isFlipX = true;
        attack0Count = 0;
        UISingleton<GameManager>.Instance.uIBossHud.bossManager = this;
        UISingleton<GameManager>.Instance.uIBossHud.gameObject.SetActive(true);
        animator.SetBool("IsMoving", true);
        AudioManager.Instance.PlaySound(AudioHash.Boss1000_Create);
        // The first skill comes 3 s after spawn; later gaps use the config cooldown.
        cooldownTimer = 3;
        // HP is set from the level config after base init, so the boss starts with the configured
        // value.
        EnemyStats.Hp = levelConfig.GetMaxHp();
    }

    /// <summary>
    /// Places the boss directly at pos, plays the teleport-back animation and enters the showing
    /// mode, in which OnMove halts and sword waves become lethal.
    /// </summary>
    public void CastTeleportToPos(Vector3 pos)
    {
        transform.position = pos;
        animator.SetBool("IsMoving", false);
        animator.SetTrigger("TeleportBack");
        AudioManager.Instance.PlaySound(AudioHash.Teleport_Back);
        isShowing = true;
        isMustDead = true;
    }

    public override void OnDeath()
    {
        base.OnDeath();

        AchieveManager.CheckAchieve(AchieveType.KillBoss, 1000);

        // The speed achievement is granted only if the boss dies before the first mine cart has
        // spawned.
        if (ScenePlayerData.firstMineCartSpawned == false)
        {
            AchieveManager.CheckAchieve(AchieveType.SpeedBoss, 1f);
        }

        ScenePlayerData.exitBuilding.GetComponent<MapBuilding13>().ClearRangeFires();
    }

    private Boss1000Skill curSkill = Boss1000Skill.None;
    public bool isAutoCastSkill = true;
    public float skillDamageBonus = 1f;

    public override void OnMove()
    {
        if (isShowing) return;
        // Walking follows only the IsMoving bool, which each skill clears and its end handler sets
        // again.
        if (animator.GetBool("IsMoving"))
        {
            base.OnMove();
        }

        // With auto-cast off the boss only walks, and neither timer advances.
        if (isAutoCastSkill == false) return;

        guidTimeCount += Time.deltaTime;

        cooldownTimer -= Time.deltaTime;

        if (cooldownTimer < 0)
        {
            // Once 10 s have passed, the guide boss spends this expiry on guide block 4 instead of
            // a skill. guidTimeCount is pushed far negative so this check cannot pass again in
            // play, and because cooldownTimer is left below zero, the next frame casts normally.
            if (isGuideBoss && guidTimeCount >= 10)
            {
                animator.SetBool("IsMoving", true);
                UISingleton<GuideManager>.Instance.ExecuteBlock(4);
                guidTimeCount = -100000;
                return;
            }

            // The new cooldown starts at cast time, so it overlaps the skill's own animation.
            cooldownTimer = levelConfig.SkillCoolDown();
            // Passing the last skill means the same skill never comes twice in a row.
            curSkill = GetRandomSkill(curSkill);
            animator.SetBool("IsMoving", false);
            if (curSkill == Boss1000Skill.SmallSwordWave)
            {
                animator.SetTrigger("Attack0");
                AudioManager.Instance.PlaySound(AudioHash.Charging);
            }
            else if (curSkill == Boss1000Skill.LargeSwordWave)
            {
                animator.SetTrigger("Attack2");
                AudioManager.Instance.PlaySound(AudioHash.Charging);
            }
            else if (curSkill == Boss1000Skill.SectorSpike)
            {
                animator.SetTrigger("Cast");

                // The aim is fixed at cast time, so the spike sector points where the player stood
                // when the warning appeared.
                var directionData = GetCurDirection();
                float angle = directionData.angle;
                //施放警告
                var warning = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Skill_Warning_1);
                warning.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
                warning.transform.position = bottom.position;
                warning.transform.rotation = Quaternion.Euler(0, 0, angle);
                warning.GetComponent<BossSkillWarning>().StartWaring(0.83f, () =>
                {
                    // StartCoroutine cannot run on an inactive or disabled behaviour, so the
                    // spikes are skipped if the boss went away during the 0.83 s warning; the
                    // marker is returned to the pool either way.
                    if (gameObject && isActiveAndEnabled)
                    {
                        StartCoroutine(SpawnSectorAttack(angle,
                            levelConfig.SkillDutation(Boss1000Skill.SectorSpike)));
                    }

                    UISingleton<EffectPool>.Instance.ReturnToPool(warning, EffectType.Skill_Warning_1);
                });
                AudioManager.Instance.PlaySound(AudioHash.Cast);
            }
            else if (curSkill == Boss1000Skill.CircularSpike)
            {
                const float fixedRadius = 3f;
                animator.SetTrigger("Cast");
                //施放警告
                var warning = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Skill_Warning_0);
                warning.transform.parent = UISingleton<GameManager>.Instance.effectLayer;

                // Marker scale follows the spike radius: 0.37 × 3 × 2 = 2.22.
                warning.transform.localScale = Vector3.one * 0.37f * fixedRadius * 2;
                warning.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
                warning.transform.position = bottom.position;
                warning.GetComponent<BossSkillWarning>().StartWaring(0.83f, () =>
                {
                    UISingleton<EffectPool>.Instance.ReturnToPool(warning, EffectType.Skill_Warning_0);
                    if (gameObject && isActiveAndEnabled)
                    {
                        // bottom.position is read when the warning ends, so the ring is centred
                        // where the boss stands at that moment.
                        StartCoroutine(SpawnCircularThorns(
                            bottom.position,
                            fixedRadius,
                            levelConfig.circleLayers,
                            0.5f,
                            levelConfig.SkillDutation(Boss1000Skill.CircularSpike)));
                    }
                });
                AudioManager.Instance.PlaySound(AudioHash.Cast);
            }
            else if (curSkill == Boss1000Skill.FullScreenSpike)
            {
                animator.SetTrigger("Cast");
                // No up-front warning is shown for this skill; each spike gets its own marker
                // inside the coroutine.
                StartCoroutine(SpawnFullScrrenThorns());
                AudioManager.Instance.PlaySound(AudioHash.Cast);
            }
            else if (curSkill == Boss1000Skill.Teleport)
            {
                animator.SetTrigger("Teleport");
                AudioManager.Instance.PlaySound(AudioHash.Teleport);
                isTeleporting = true;
            }
        }
    }

    bool isTeleporting = false;

    public void PlayerDieAnimation()
    {
        animator.SetTrigger("Die");
    }

    public override void OnTakeDamage()
    {
        base.OnTakeDamage();
    }

    float cooldownTimer;

    /// <summary>
    /// When the excluded skill is None, the result is always FullScreenSpike. Otherwise the method
    /// chooses uniformly among every enum value except None and the excluded one.
    /// </summary>
    Boss1000Skill GetRandomSkill(Boss1000Skill excludedSkill)
    {
        if (excludedSkill == Boss1000Skill.None)
        {
            return Boss1000Skill.FullScreenSpike;
        }

        // 获取所有技能（排除 None）
        var allSkills = System.Enum.GetValues(typeof(Boss1000Skill));
        List<Boss1000Skill> validSkills = new List<Boss1000Skill>();

        foreach (Boss1000Skill skill in allSkills)
        {
            if (skill != Boss1000Skill.None && skill != excludedSkill)
            {
                validSkills.Add(skill);
            }
        }

        // 随机选一个
        int randIndex = Random.Range(0, validSkills.Count);
        return validSkills[randIndex];
    }

    struct DirectionData
    {
        public Vector3 dir;
        public float angle;
    }

    /// <summary>
    /// angle is the direction from the boss's feet to the player's centre, in degrees from +x, plus
    /// offsetAngle; dir is not rotated by the offset. For example, a player straight above gives
    /// 90°, or 270° with an offset of 180.
    /// </summary>
    DirectionData GetCurDirection(float offsetAngle = 0)
    {
        Vector3 from = bottom.position;
        Vector3 to = Singleton<PlayerManager>.Instance.center.position;
        //获取方向
        //获取Vector3，指向from指向to的正规化向量
        Vector3 dir = (to - from).normalized;
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + offsetAngle;
        DirectionData data = new DirectionData { angle = angle, dir = dir };
        return data;
    }


    void FireSwordWave(bool isBig)
    {
        // The wave travels along dir toward the player, while its rotation is turned 180° from
        // that direction.
        var directionData = GetCurDirection(180);
        float angle = directionData.angle;
        Vector3 dir = directionData.dir;

        // The wave spawns 24 pixels' worth of units out from the boss centre, toward the player.
        Vector3 spawnPos = Center.position + dir * AppData.GetUnitByPixel(24);

        GameObject wave =
            Instantiate(isBig ? Boss1000_SwordTrail_Big : Boss1000_SwordTrail_Small,
                UISingleton<GameManager>.Instance.effectLayer);
        wave.transform.position = spawnPos;
        wave.transform.rotation = Quaternion.Euler(0, 0, angle);

        var skillCollision = wave.AddComponent<BossSkillCollision>();
        skillCollision.enemyManager = this;
        // mustHit and forceLethal are copied at spawn, but the damage delegate reads isMustDead
        // and isShowing when a hit happens.
        skillCollision.mustHit = isMustDead;
        skillCollision.forceLethal = isMustDead;
        skillCollision.GetDamage = () =>
        {
            var damageResult = GetSkillDamage(isBig
                ? levelConfig.SkillDamage(Boss1000Skill.LargeSwordWave)
                : levelConfig.SkillDamage(Boss1000Skill.SmallSwordWave));
            if (isMustDead || isShowing)
            {
                damageResult.Damage *= 100;
            }

            return damageResult;
        };

        // 移动效果
        float duration = levelConfig.SkillDutation(Boss1000Skill.SmallSwordWave);
        var speed = levelConfig.attack0Speed;
        if (isBig)
        {
            duration = levelConfig.SkillDutation(Boss1000Skill.LargeSwordWave);
            speed = levelConfig.attack2Speed;
        }

        // Travel distance is duration × speed; for example, 2 s at 1.5 units/s covers 3 units. z
        // is zeroed, and the wave is destroyed when the tween completes.
        Vector3 targetPos = spawnPos + dir * duration * speed;
        targetPos.z = 0;
        wave.transform.DOMove(targetPos, duration).OnComplete(() => { Destroy(wave); });
    }

    public void OnAttack0Sword0()
    {
        FireSwordWave(false);
        AudioManager.Instance.PlaySound(AudioHash.Sword_Small);
    }

    public void OnAttack0Sword1()
    {
        FireSwordWave(false);
        AudioManager.Instance.PlaySound(AudioHash.Sword_Small);
    }

    public void OnAttack1Sword()
    {
        FireSwordWave(true);
        AudioManager.Instance.PlaySound(AudioHash.Sword_Big);
    }

    public void OnAttack2Sword()
    {
        FireSwordWave(true);
        AudioManager.Instance.PlaySound(AudioHash.Sword_Big);
    }

    /// <summary>
    /// Each Attack0 pass ends here. The first two passes loop again; the third ends the combo,
    /// resets the counter and then either chains into Attack1 on a 20% roll or resumes walking.
    /// </summary>
    public void OnAttack0End()
    {
        attack0Count++;
        if (attack0Count >= 3)
        {
            attack0Count = 0;
            if (Random.value < 0.2)
            {
                animator.SetTrigger("Attack1");
            }
            else
            {
                animator.SetBool("IsMoving", true);
            }
        }
        else
        {
            animator.SetTrigger("Attack0Loop");
        }
    }

    public void OnAttack1End()
    {
        animator.SetBool("IsMoving", true);
    }

    public void OnAttack2End()
    {
        animator.SetBool("IsMoving", true);
    }

    /// <summary>
    /// Makes up to 60 draws within 2 units of the player's centre and rejects spots within 0.5 of
    /// the player's transform or blocked by AppData.IsPositionBlocked. The first accepted spot is
    /// used; if all draws fail, the boss stays where it was. The sound plays in both cases.
    /// </summary>
    public void OnTeleportEnd()
    {
        int maxTries = 60;
        for (int i = 0; i < maxTries; i++)
        {
            Vector2 circle = UnityEngine.Random.insideUnitCircle * 2f; // 半径 2
            Vector3 candidatePos =
                Singleton<PlayerManager>.Instance.center.position + new Vector3(circle.x, circle.y, 0);

            if (Vector2.Distance(candidatePos, Singleton<PlayerManager>.Instance.transform.position) <= 0.5f)
                continue;

            if (AppData.IsPositionBlocked(candidatePos))
                continue;

            transform.position = candidatePos;
            break;
        }

        AudioManager.Instance.PlaySound(AudioHash.Teleport_Back);
    }

    /// <summary>
    /// Resumes walking; with auto-cast on, DelayAttack1 stops the boss again 0.1 s later for a big
    /// swing.
    /// </summary>
    public void OnTeleportBackEnd()
    {
        animator.SetBool("IsMoving", true);
        if (isAutoCastSkill)
        {
            StartCoroutine(DelayAttack1());
        }

        isTeleporting = false;
    }

    public IEnumerator DelayAttack1()
    {
        yield return new WaitForSeconds(0.1f);
        animator.SetBool("IsMoving", false);
        animator.SetTrigger("Attack1");
    }

    public void OnCastEnd()
    {
        // While all enemies are held, the boss is left standing after a cast.
        if (ScenePlayerData.isStopAllEnemy)
        {
            return;
        }

        animator.SetBool("IsMoving", true);
    }

    /// <summary>
    /// The prefab serves only as a layout. Its children are hidden; each child is one layer, and
    /// each grandchild marks a thorn spot whose name selects thorn type 0, 1 or 2 (0 if none
    /// match). Layers appear duration / layer count apart, so 1.5 s over 3 layers gives 0.5 s each.
    /// The layout is destroyed 0.5 s after the last wait.
    /// </summary>
    public IEnumerator SpawnSectorAttack(float angle, float duration)
    {
        GameObject obj =
            Instantiate(Skill_Sector, UISingleton<GameManager>.Instance.effectLayer.transform);
        obj.transform.position = bottom.position;
        obj.transform.rotation = Quaternion.Euler(0, 0, angle);
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            obj.transform.GetChild(i).gameObject.SetActive(false);
        }

        float timePerLayer = duration / obj.transform.childCount;
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            var child = obj.transform.GetChild(i); // 第 N 层
            for (int j = 0; j < child.childCount; j++)
            {
                int index = 0;
                if (child.GetChild(j).name.Contains("Boss1000_Thorn_1"))
                {
                    index = 0;
                }
                else if (child.GetChild(j).name.Contains("Boss1000_Thorn_2"))
                {
                    index = 1;
                }
                else if (child.GetChild(j).name.Contains("Boss1000_Thorn_3"))
                {
                    index = 2;
                }

                var effect = SpawnThorn(child.GetChild(j).position, Quaternion.Euler(0, 0, 0),
                    index);
                // 批量添加
                var skillCollision = effect.AddComponent<BossSkillCollision>();
                skillCollision.enemyManager = this;
                skillCollision.GetDamage = () =>
                {
                    return GetSkillDamage(levelConfig.SkillDamage(Boss1000Skill.SectorSpike));
                };
            }

            yield return new WaitForSeconds(timePerLayer);
        }

        Destroy(obj, 0.5f);
    }

    /// <summary>
    /// Reduces the raw attack by the player's final defense through AppData.GetDamageRed. While the
    /// player is absorbing damage, the unreduced attack is added to AbsorbedDamage and 0 is
    /// returned. Otherwise any result under 1 is raised to 1, so every other hit does at least 1.
    /// </summary>
    public virtual DamageResult GetSkillDamage(float attack)
    {
        var playerManager = Singleton<PlayerManager>.Instance;
        float def = playerManager.CharacterStats.GetStatsFinalValue(WeaponAffixesType.Defense);
        float realAttack = attack;
        realAttack = AppData.GetDamageRed(realAttack, def);
        if (playerManager.IsAbsorbingDamage == true)
        {
            playerManager.AbsorbedDamage += attack;
            return new DamageResult(0,false);
        }

        if (realAttack < 1)
        {
            return new DamageResult(1,false);
        }

        return new DamageResult(realAttack,false);
    }

    /// <summary>
    /// Rings are evenly spaced out to radius. Each ring holds floor(circumference / size) thorns,
    /// at least 1, spread evenly around it, and one ring appears every duration / layers seconds.
    /// For example, radius 3, 3 layers and size 0.5 give rings at 1, 2 and 3 units with 12, 25 and
    /// 37 thorns.
    /// </summary>
    public IEnumerator SpawnCircularThorns(Vector3 center, float radius, int layers, float size,
        float duration = 3f)
    {
        float timePerLayer = duration / layers;
        for (int layer = 1; layer <= layers; layer++)
        {
            // 当前圈半径（均分）
            float currentRadius = radius * layer / layers;

            float circumference = 2 * Mathf.PI * currentRadius;
            int count = Mathf.Max(1, Mathf.FloorToInt(circumference / size));
            float angleStep = 360f / count;

            for (int i = 0; i < count; i++)
            {
                float angleDeg = i * angleStep;
                float angleRad = angleDeg * Mathf.Deg2Rad;

                Vector3 pos = center + new Vector3(
                    Mathf.Cos(angleRad),
                    Mathf.Sin(angleRad),
                    0f
                ) * currentRadius;

                Quaternion rot = Quaternion.Euler(0f, angleDeg, 0f);

                var effect = SpawnThorn(pos, rot);
                var skillCollision = effect.AddComponent<BossSkillCollision>();
                skillCollision.enemyManager = this;
                skillCollision.GetDamage = () =>
                {
                    return GetSkillDamage(levelConfig.SkillDamage(Boss1000Skill.CircularSpike));
                };
            }

            yield return new WaitForSeconds(timePerLayer);
        }
    }

    /// <summary>
    /// All spike positions are drawn up front, within half the screen width of the player's centre,
    /// so they do not follow the player afterwards. Each spike gets its own 0.83 s warning before
    /// its thorn appears. After every 10 points the coroutine waits duration / (count / 10); for
    /// example, 30 spikes over 3 s come in batches of 10, one second apart.
    /// </summary>
    public IEnumerator SpawnFullScrrenThorns()
    {
        float duration = levelConfig.SkillDutation(Boss1000Skill.FullScreenSpike);
        float screenWidth = AppData.GetScreenWidth() / 2;
        List<Vector3> points = new List<Vector3>();
        for (int i = 0; i < levelConfig.fullScreenThornNum; i++)
        {
            Vector2 circle = UnityEngine.Random.insideUnitCircle * screenWidth;
            Vector3 point =
                Singleton<PlayerManager>.Instance.center.position + new Vector3(circle.x, circle.y, 0);
            points.Add(point);
        }

        int index = 0;
        //显示警告，然后生成对应的灼烧伤害（可以退化成生成地刺
        foreach (var point in points)
        {
            var warning = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Skill_Warning_0);
            warning.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            warning.transform.localScale = Vector3.one * 0.37f * 0.15f * 2;
            warning.transform.position = point;
            warning.GetComponent<BossSkillWarning>().StartWaring(0.83f, () =>
            {
                var effect = SpawnThorn(point, Quaternion.Euler(0, 0, 0),
                    -1);
                var skillCollision = effect.AddComponent<BossSkillCollision>();
                skillCollision.enemyManager = this;
                skillCollision.GetDamage = () =>
                {
                    return GetSkillDamage(levelConfig.SkillDamage(Boss1000Skill.FullScreenSpike));
                };
                UISingleton<EffectPool>.Instance.ReturnToPool(warning, EffectType.Skill_Warning_0);
            });
            index++;
            if (index >= 10)
            {
                index = 0;
                //延迟后生成剩下的
                yield return new WaitForSeconds(duration / (levelConfig.fullScreenThornNum / 10f));
            }
        }
    }

    /// <summary>
    /// An index of -1 picks one of the three thorn types at random, and 0–2 forces that type. Types
    /// 0 and 2 are shifted left along x by 0.156 and 0.05.
    /// </summary>
    GameObject SpawnThorn(Vector3 pos, Quaternion rot, int index = -1)
    {
        // 从列表中随机选一个
        List<EffectType> list = new List<EffectType>()
        {
            EffectType.ThornPrefabs_0,
            EffectType.ThornPrefabs_1,
            EffectType.ThornPrefabs_2
        };
        int rand = UnityEngine.Random.Range(0, list.Count);
        if (index != -1)
        {
            rand = index;
        }

        var thorn = UISingleton<EffectPool>.Instance.SpawnEffect(list[rand], 0.8f);
        thorn.transform.parent = UISingleton<GameManager>.Instance.effectLayer;

        Vector3 offset = Vector3.zero;
        if (rand == 0)
        {
            offset = new Vector3(-0.156f,0,0);
        }else if (rand == 2)
        {
            offset = new Vector3(-0.05f, 0, 0);
        }
        thorn.transform.position = pos + offset;
        AudioManager.Instance.PlaySound(AudioHash.Thorn);
        return thorn;
    }
}
