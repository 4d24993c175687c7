/*
 * Runs a boss enemy through three top-level states (Normal, Diving and Enraged), which OnMove
 * advances every frame. In Normal, a nested combat phase cycles Idle, Telegraph, Casting and an
 * optional tentacle-spawning beat. A cast starts in BeginTelegraph, moves to Casting only when
 * OnPrepareAttackFinish is called, runs one of four ink skill coroutines and ends in
 * FinishCastCycle, whose counters drive tentacle beats and dive requests. Dive and enrage are
 * first queued in pendingTransition and applied only while the boss is idle and not busy, so they
 * never cut into a charge or cast. The skills share helpers that spawn pooled effects, aim the two
 * nozzle transforms and tween projectiles with DOTween, and each hit gets its damage from
 * GetSkillDamage.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

public class EnemyBoss1001 : EnemyManager
{
    public enum BossState
    {
        Normal,
        Diving,
        Enraged
    }

    public enum CombatPhase
    {
        Idle,
        Telegraph,
        Casting,
        TentacleBeat,
        PostStateIdle,
    }

    /// <summary>
    /// Top-level state chosen by OnMove. Only the Enter/Exit methods below change it, and each of
    /// them also resets stateTimer.
    /// </summary>
    public BossState curState;

    /// <summary>
    /// Reference point for the horizontal sweep rows, which are placed below its y, and for the
    /// crossfire fallback aim.
    /// </summary>
    [SerializeField]
    private Transform bottomPoint;

    /// <summary>
    /// Left nozzle. AimNozzle rotates it, and NozzleForIndex picks it for even indices.
    /// </summary>
    [SerializeField]
    private Transform leftPoint;

    [SerializeField]
    private Transform rightPoint;

    /// <summary>
    /// Seconds spent in the current BossState. The dive fallback, dive duration and enrage duration
    /// all compare against it.
    /// </summary>
    private float stateTimer;
    /// <summary>
    /// Seconds spent in the current CombatPhase. Every phase change resets it to 0.
    /// </summary>
    private float phaseTimer;
    /// <summary>
    /// Read once in OnInitData, so the cooldown stays fixed for the whole fight.
    /// </summary>
    private float curSkillCooldown;

    public EnemyBoss1001Config levelConfig;

    /// <summary>
    /// Starts in PostStateIdle, so the first cast waits postStateIdleDuration and then
    /// phaseIdleDuration.
    /// </summary>
    private CombatPhase combatPhase = CombatPhase.PostStateIdle;
    /// <summary>
    /// Guardian tentacles that spawn after a warning. When this list empties after at least one
    /// guardian has spawned, enrage is allowed.
    /// </summary>
    private readonly List<EnemyManager> activeTentacles = new List<EnemyManager>();
    /// <summary>
    /// Cage tentacles spawned during a dive. The dive ends once all of them are dead.
    /// </summary>
    private readonly List<EnemyManager> activeLockTentacles = new List<EnemyManager>();

    /// <summary>
    /// Last skill picked. PickNextSkill removes it from the candidates, so no skill is cast twice
    /// in a row.
    /// </summary>
    public Boss1001Skill curCastSkillTag;

    /// <summary>
    /// Lowest damage a boss skill deals after defense, unless the player is absorbing damage.
    /// </summary>
    private const float MinBossSkillDamage = 15f;
    private const float InkLandingWarningScale = 0.11100001f;

    private float InkSpitRange => levelConfig.inkSpitRange;

    /// <summary>
    /// Set from BeginTelegraph until FinishCastCycle, and for the length of a tentacle beat. While
    /// it is set, IsBusy blocks new casts and transitions.
    /// </summary>
    private bool isActioning;
    /// <summary>
    /// Casts finished since the last dive or enrage exit. TryQueueDive compares it with
    /// skillsBeforeDive.
    /// </summary>
    private int completedSkillCount;
    /// <summary>
    /// Casts since the last tentacle beat. It resets to 0 only when a beat actually starts.
    /// </summary>
    private int tentacleBeatSkillCounter;
    private float tentacleRegenTimer;
    private float horizontalSweepTimer;

    /// <summary>
    /// Makes the enrage check run about once per second of idle time instead of every frame.
    /// </summary>
    private float enrageCheckTimer;
    /// <summary>
    /// Time idle since the last cast. It must reach curSkillCooldown before the next telegraph.
    /// </summary>
    private float postCastCooldownTimer;
    /// <summary>
    /// Stays false until the first guardian lands, so enrage cannot trigger before any guardian has
    /// existed.
    /// </summary>
    private bool guardiansEverSpawned;
    /// <summary>
    /// A transition requested during Normal and held until the boss is idle and not busy.
    /// </summary>
    private enum PendingTransition
    {
        None,
        Dive,
        Enrage,
    }

    private PendingTransition pendingTransition = PendingTransition.None;
    /// <summary>
    /// Flips after every wiper cast, so consecutive wipers sweep in opposite directions.
    /// </summary>
    private bool wiperReverseNext;
    private Coroutine activeSkillCoroutine;
    private Coroutine phaseCoroutine;

    /// <summary>
    /// Half the play-area width: screen width times 1.3, divided by 2. The horizontal sweep uses it
    /// for its start, end and row spacing.
    /// </summary>
    public float areaRadius;

    /// <summary>
    /// True while charging or casting. Transitions, telegraphs and the hurt animation wait while it
    /// is true.
    /// </summary>
    private bool IsBusy => isActioning
        || activeSkillCoroutine != null
        || combatPhase == CombatPhase.Telegraph
        || combatPhase == CombatPhase.Casting;

    public override void OnInitData()
    {
        base.OnInitData();

        // With curSkillCooldown 4, casts that follow a normal cast are at least 4 s apart. The
        // timer in EnterNormalIdle skips this wait after a state change.
        curSkillCooldown = levelConfig.SkillCoolDown();

        UISingleton<GameManager>.Instance.uIBossHud.bossManager = this;
        UISingleton<GameManager>.Instance.uIBossHud.gameObject.SetActive(true);

        AudioManager.Instance.PlaySound(AudioHash.Boss1001_Create, 1f, 1f);

        // Makes the arena 1.3 screen widths wide, which matches the 1.3x camera zoom below.
        float backgroundWidth = AppData.GetScreenWidth() * 1.3f;
        areaRadius = backgroundWidth / 2f;

        var cam = Camera.main;
        float originalSize = cam.orthographicSize;
        // Zooms the orthographic camera out to 1.3 times its current size over 1 s.
        cam.DOOrthoSize(originalSize * 1.3f, 1f);

        SpriteRenderer.sortingLayerName = SortLayerTag.Enemy.ToString();

        // Fills the arena to maxTentacles at the start. These spawns also set guardiansEverSpawned
        // once their warnings finish.
        SpawnInitialTentacles(levelConfig.maxTentacles);

        EnemyStats.Hp = levelConfig.GetMaxHp();

        // A fresh fight begins with the post-state wait, just like returning from a dive or
        // enrage.
        combatPhase = CombatPhase.PostStateIdle;
        phaseTimer = 0f;
    }

    /// <summary>
    /// Tweens the pixel-perfect camera's assets PPU to 60 over 0.6 s with an ease-out curve.
    /// </summary>
    public void ZoomOutFields()
    {
        PixelPerfectCamera p_camera = Camera.main.GetComponent<PixelPerfectCamera>();
        DOTween.To(() => p_camera.assetsPPU,(a)=>p_camera.assetsPPU=a, 60, 0.6f).SetEase(Ease.OutQuad);
    }
    /// <summary>
    /// Overridden with an empty body, so it does no facing work for this boss.
    /// </summary>
    public override void LookAtPlayer()
    {
       
    }

    public override void OnMove()
    {
        // The timer runs in every state. Each Enter/Exit method sets it back to 0.
        stateTimer += Time.deltaTime;

        switch (curState)
        {
            case BossState.Normal:
                HandleNormalState();
                break;
            case BossState.Diving:
                HandleDivingState();
                break;
            case BossState.Enraged:
                HandleEnragedState();
                break;
        }
    }

    private void HandleNormalState()
    {
        // Set every frame, so any invincibility left over from Diving clears on the first Normal
        // frame.
        invincible = false;
        PruneTentacleLists();
        // Runs before the transition checks, so a telegraph that starts this frame makes IsBusy
        // true and delays the transition.
        UpdateCombatPhase();

        // Transitions are requested only from the true Idle phase. PostStateIdle and TentacleBeat
        // never queue a dive or enrage.
        if (!IsBusy && combatPhase == CombatPhase.Idle)
        {
            enrageCheckTimer += Time.deltaTime;
            if (enrageCheckTimer >= 1f)
            {
                enrageCheckTimer = 0f;
                // Runs before TryQueueDive, so enrage wins when both could apply in the same
                // frame.
                TryQueueEnrage();
            }

            if (pendingTransition == PendingTransition.None)
            {
                TryQueueDive();
            }
        }

        // Checked again because UpdateCombatPhase or the queueing above may have changed the phase
        // this frame.
        if (!IsBusy && combatPhase == CombatPhase.Idle)
        {
            TryConsumePendingTransition();
        }
    }

    private void UpdateCombatPhase()
    {
        // A busy boss or a running tentacle beat freezes phaseTimer. Those phases end on their own
        // through coroutines.
        if (IsBusy || combatPhase == CombatPhase.TentacleBeat)
        {
            return;
        }

        phaseTimer += Time.deltaTime;

        switch (combatPhase)
        {
            case CombatPhase.Idle:
                // Counts only in Idle. With phaseIdleDuration 1.5 and cooldown 4, a cast that
                // follows a normal cast waits 4 s, and the first cast after EnterNormalIdle waits
                // 1.5 s.
                postCastCooldownTimer += Time.deltaTime;
                if (phaseTimer >= levelConfig.phaseIdleDuration 
                    && postCastCooldownTimer >= curSkillCooldown)
                {
                    BeginTelegraph();
                }
                break;

            case CombatPhase.PostStateIdle:
                if (phaseTimer >= levelConfig.postStateIdleDuration)
                {
                    EnterNormalIdle();
                }
                break;
        }
    }

    private void HandleDivingState()
    {
        // Set every frame while diving, so the boss cannot be damaged until ExitDiveMode hands
        // control back to HandleNormalState.
        invincible = true;
        PruneTentacleLists();

        activeLockTentacles.RemoveAll(t => t == null || !t.IsAlive);

        // If every cage position was blocked, the list starts empty and the dive ends on its first
        // frame.
        if (activeLockTentacles.Count == 0)
        {
            ExitDiveMode();
            return;
        }

        if (stateTimer >= levelConfig.diveDuration)
        {
            ExitDiveMode();
        }
    }

    private void HandleEnragedState()
    {
        invincible = false;
        // Enraged takes triple damage. It is reapplied every frame, and ExitEnrageMode restores 1.
        damageTakenMul = 3f;

        horizontalSweepTimer += Time.deltaTime;
        // EnterEnrageMode starts the timer one second short of the interval, so the first sweep
        // fires about 1 s after enraging and then every enrageSweepInterval.
        if (horizontalSweepTimer >= levelConfig.enrageSweepInterval)
        {
            horizontalSweepTimer = 0f;
            CastSkillHovSweep();
        }

        if (stateTimer >= levelConfig.enrageDuration)
        {
            ExitEnrageMode();
        }
    }

    private void EnterNormalIdle()
    {
        combatPhase = CombatPhase.Idle;
        phaseTimer = 0f;
        // Sets the cooldown to already elapsed, so after a state change only phaseIdleDuration
        // delays the next cast.
        postCastCooldownTimer = curSkillCooldown;
    }

    private void BeginTelegraph()
    {
        // Guards against double starts. It also stops a telegraph if the state changed this frame.
        if (IsBusy || curState != BossState.Normal)
        {
            return;
        }

        combatPhase = CombatPhase.Telegraph;
        phaseTimer = 0f;
        isActioning = true;
        animator.SetBool("IsCharging", true);
        // Stored so StopPhaseCoroutines can cancel the charge wait when a dive or enrage begins.
        phaseCoroutine = StartCoroutine(TelegraphRoutine());
    }

    private IEnumerator TelegraphRoutine()
    {
        // Only fires the ReleaseSkill trigger. The switch to Casting happens when
        // OnPrepareAttackFinish is called.
        yield return new WaitForSeconds(levelConfig.chargingDuration);
        animator.SetTrigger("ReleaseSkill");
    }

    /// <summary>
    /// Ends a cast and chooses the next phase. A tentacle beat starts only if the flag is set,
    /// enough casts have passed and guardians are below the cap. Otherwise the boss returns to Idle
    /// with the cooldown restarted.
    /// </summary>
    private void FinishCastCycle(bool triggerTentacleBeat)
    {
        isActioning = false;
        activeSkillCoroutine = null;
        completedSkillCount++;
        tentacleBeatSkillCounter++;

        // With tentacleBeatEveryNSkills 3, the third cast starts a beat. If guardians are at the
        // cap, the counter keeps growing, and the first cast after a guardian dies starts the
        // beat.
        if (triggerTentacleBeat
            && tentacleBeatSkillCounter >= levelConfig.tentacleBeatEveryNSkills
            && activeTentacles.Count < levelConfig.maxTentacles)
        {
            tentacleBeatSkillCounter = 0;
            combatPhase = CombatPhase.TentacleBeat;
            phaseTimer = 0f;
            StartCoroutine(TentacleBeatRoutine());
        }
        else
        {
            combatPhase = CombatPhase.Idle;
            phaseTimer = 0f;
            postCastCooldownTimer = 0f;
        }
    }

    /// <summary>
    /// Spawns guardians around the player one after another and holds isActioning, so no cast or
    /// transition starts meanwhile. It returns to Idle with a full cooldown afterwards.
    /// </summary>
    private IEnumerator TentacleBeatRoutine()
    {
        isActioning = true;

        var points = GetScatteredPointsAroundPlayer(levelConfig.tentacleBeatSpawnCount);

        for (int i = 0; i < points.Count; i++)
        {
            // SpawnOneTentacle adds to activeTentacles only when its 0.83 s warning ends. This cap
            // check therefore counts landed guardians, not pending ones.
            if (activeTentacles.Count >= levelConfig.maxTentacles)
            {
                break;
            }

            SpawnOneTentacle(points[i]);

            // No delay after the last spawn. The 1 s wait below covers the tail instead.
            if (i < points.Count - 1)
            {
                yield return new WaitForSeconds(0.45f);
            }
        }

        yield return new WaitForSeconds(1f);

        isActioning = false;
        combatPhase = CombatPhase.Idle;
        phaseTimer = 0f;
        postCastCooldownTimer = 0f;
    }

    /// <summary>
    /// Enrage needs at least one guardian to have landed at some point and none alive now. An empty
    /// list before the first landing does not qualify.
    /// </summary>
    private void TryQueueEnrage()
    {
        if (pendingTransition != PendingTransition.None)
        {
            return;
        }

        if (!guardiansEverSpawned)
        {
            return;
        }

        if (activeTentacles.Count > 0)
        {
            return;
        }

        pendingTransition = PendingTransition.Enrage;
    }

    /// <summary>
    /// A dive is requested after skillsBeforeDive finished casts, or once the boss has been in
    /// Normal for diveFallbackInterval seconds, whichever comes first.
    /// </summary>
    private void TryQueueDive()
    {
        if (pendingTransition != PendingTransition.None)
        {
            return;
        }

        if (completedSkillCount >= levelConfig.skillsBeforeDive
            || stateTimer >= levelConfig.diveFallbackInterval)
        {
            pendingTransition = PendingTransition.Dive;
        }
    }

    /// <summary>
    /// Applies the queued transition. Enrage is checked first, so it takes priority.
    /// </summary>
    private void TryConsumePendingTransition()
    {
        if (pendingTransition == PendingTransition.Enrage)
        {
            pendingTransition = PendingTransition.None;
            EnterEnrageMode();
            return;
        }

        if (pendingTransition == PendingTransition.Dive)
        {
            pendingTransition = PendingTransition.None;
            EnterDiveMode();
        }
    }

    /// <summary>
    /// Picks uniformly among the four ink skills, leaving out the last one cast. Three candidates
    /// remain, which rules out repeats.
    /// </summary>
    private Boss1001Skill PickNextSkill()
    {
        var skills = new List<Boss1001Skill>
            {
                Boss1001Skill.InkCrossfire,
                Boss1001Skill.InkWiper,
                Boss1001Skill.InkHoming,
                Boss1001Skill.InkSpit_Falling,
            };

        if (curCastSkillTag != Boss1001Skill.None)
        {
            skills.Remove(curCastSkillTag);
        }

        // Keeps Random.Range from being called with an empty range, since its int overload
        // excludes the upper bound.
        if (skills.Count == 0)
        {
            skills.Add(Boss1001Skill.InkCrossfire);
        }
        return skills[Random.Range(0, skills.Count)];
        
    }

    /// <summary>
    /// Only reached from an idle, non-busy Normal frame, so no cast is running. Counters reset so
    /// the next dive needs a full new count.
    /// </summary>
    private void EnterDiveMode()
    {
        curState = BossState.Diving;
        stateTimer = 0f;
        completedSkillCount = 0;
        tentacleBeatSkillCounter = 0;
        pendingTransition = PendingTransition.None;

        // Cancels any leftover charge wait or skill routine and clears the charging animation
        // before the boss vanishes.
        StopPhaseCoroutines();

        // Kills every guardian, so guardiansEverSpawned stays true while the list is empty. Enrage
        // can then queue after the dive unless new guardians spawn.
        ClearGuardianTentacles();

        animator.SetTrigger("Disappear");
        // Fades to 20% alpha over 1 s while the cage tentacles hold the player.
        SpriteRenderer.DOFade(0.2f, 1f);
        // Spawns the lock tentacles that HandleDivingState watches, along with their ink barrage.
        CastSkillTentacleCage();
    }

    /// <summary>
    /// Runs on timeout or when every lock tentacle is dead. It restores visibility and returns to
    /// Normal through the PostStateIdle wait.
    /// </summary>
    private void ExitDiveMode()
    {

        curState = BossState.Normal;
        stateTimer = 0f;
        SpriteRenderer.DOFade(1f, 1f);
        animator.SetTrigger("Appear");
        // Kills any surviving lock tentacles when the dive times out.
        ClearLockTentacles();

        combatPhase = CombatPhase.PostStateIdle;
        phaseTimer = 0f;
        postCastCooldownTimer = 0f;
        pendingTransition = PendingTransition.None;
    }

    private void EnterEnrageMode()
    {
        curState = BossState.Enraged;
        stateTimer = 0f;
        // Starts one second short of the interval, so the first sweep fires about 1 s after
        // entering.
        horizontalSweepTimer = levelConfig.enrageSweepInterval - 1f;
        pendingTransition = PendingTransition.None;

        StopPhaseCoroutines();
        // Cleared here because StopPhaseCoroutines cancels the routines that would normally reset
        // these flags in FinishCastCycle.
        isActioning = false;
        activeSkillCoroutine = null;

        animator.SetBool("IsEnraged", true);
    }

    private void ExitEnrageMode()
    {
        damageTakenMul = 1f;
        curState = BossState.Normal;
        stateTimer = 0f;
        animator.SetBool("IsEnraged", false);

        // Removes any guardians before the new set spawns below.
        ClearGuardianTentacles();

        // The new guardians land after their warnings and refill activeTentacles, so another
        // enrage needs them all killed first.
        StartCoroutine(SpawnEnrageExitTentacles());

        combatPhase = CombatPhase.PostStateIdle;
        phaseTimer = 0f;
        postCastCooldownTimer = 0f;
        // Both counters restart, so the next dive or beat counts from this exit.
        completedSkillCount = 0;
        tentacleBeatSkillCounter = 0;
    }

    /// <summary>
    /// Spawns enrageExitTentacleCount guardians, waiting enrageTentacleSpawnDelay after each one,
    /// the last included. Blocked positions can make the count smaller.
    /// </summary>
    private IEnumerator SpawnEnrageExitTentacles()
    {
        var points = GetScatteredPointsAroundPlayer(levelConfig.enrageExitTentacleCount);
        for (int i = 0; i < points.Count; i++)
        {
            SpawnOneTentacle(points[i]);
            yield return new WaitForSeconds(levelConfig.enrageTentacleSpawnDelay);
        }
    }

    /// <summary>
    /// Stops the telegraph and current skill routines that this class tracks and clears the
    /// charging animation flag.
    /// </summary>
    private void StopPhaseCoroutines()
    {
        if (phaseCoroutine != null)
        {
            StopCoroutine(phaseCoroutine);
            phaseCoroutine = null;
        }

        if (activeSkillCoroutine != null)
        {
            StopCoroutine(activeSkillCoroutine);
            activeSkillCoroutine = null;
        }

        animator.SetBool("IsCharging", false);
    }

    public override void OnDeath()
    {
        base.OnDeath();
        AchieveManager.CheckAchieve(AchieveType.KillBoss,1001);

        // Grants the SpeedBoss check only while ScenePlayerData.firstMineCartSpawned is still
        // false.
        if (!ScenePlayerData.firstMineCartSpawned)
        {
            AchieveManager.CheckAchieve(AchieveType.SpeedBoss);
        }
        // Calls ClearRangeFires on the MapBuilding14 component of the scene's exit building.
        ScenePlayerData.exitBuilding.GetComponent<MapBuilding14>().ClearRangeFires();
    }

    public override void OnTakeDamage()
    {
        base.OnTakeDamage();

        // Skipped while charging or casting, so the Hurt trigger is never set then.
        if (!IsBusy)
        {
            animator.SetTrigger("Hurt");
        }
    }

    /// <summary>
    /// Subtracts the player's final Defense stat from the configured skill damage, with a floor of
    /// MinBossSkillDamage. Skill 40 against defense 30 gives 10, raised to 15. Skill 60 against
    /// defense 20 gives 40.
    /// </summary>
    public DamageResult GetSkillDamage(Boss1001Skill skillTag)
    {
        var skillDamage = levelConfig.SkillDamage(skillTag);
        var playerDefence = Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.Defense);
        var finalDamage = skillDamage - playerDefence;

        // While absorbing, the full pre-defense damage is added to AbsorbedDamage and the hit
        // deals 0. The minimum floor does not apply.
        if (Singleton<PlayerManager>.Instance.IsAbsorbingDamage)
        {
            Singleton<PlayerManager>.Instance.AbsorbedDamage += skillDamage;
            return new DamageResult(0, false);
        }

        if (finalDamage < MinBossSkillDamage)
        {
            return new DamageResult(MinBossSkillDamage, false);
        }

        return new DamageResult(finalDamage, false);
    }

    /// <summary>
    /// Moves Telegraph to Casting and starts the chosen skill. Outside Normal or Telegraph it
    /// returns without effect, so a late or repeated call does nothing.
    /// </summary>
    public void OnPrepareAttackFinish()
    {
        if (curState != BossState.Normal || combatPhase != CombatPhase.Telegraph)
        {
            return;
        }

        animator.SetBool("IsCharging", false);
        curCastSkillTag = PickNextSkill();
        LogCastSkill(curCastSkillTag);
        combatPhase = CombatPhase.Casting;

        activeSkillCoroutine = StartCoroutine(ExecuteCurrentSkill());
    }

    private void LogCastSkill(Boss1001Skill skill)
    {
        // Logs the skill's name and its integer enum value.
        Debug.Log($"[Boss1001] 释放技能: {skill} (tag={(int)skill})");
    }

    /// <summary>
    /// Runs one skill to completion, then always calls FinishCastCycle. A tag outside the four
    /// cases finishes at once.
    /// </summary>
    private IEnumerator ExecuteCurrentSkill()
    {
        Debug.Log($"[Boss1001] 执行技能协程: {curCastSkillTag}");
        switch (curCastSkillTag)
        {
            case Boss1001Skill.InkSpit_Falling:
                yield return DoFalling(levelConfig.fallingWaveCount, levelConfig.fallingPerWave);
                break;

            case Boss1001Skill.InkCrossfire:
                yield return DoCrossfire();
                break;

            case Boss1001Skill.InkWiper:
                yield return DoWiper();
                break;

            case Boss1001Skill.InkHoming:
                yield return DoHomingOrbs();
                break;
        }

        FinishCastCycle(true);
    }

    private void PruneTentacleLists()
    {
        // A destroyed Unity object compares equal to null, so both destroyed and dead tentacles
        // are removed.
        activeTentacles.RemoveAll(t => t == null || !t.IsAlive);
        activeLockTentacles.RemoveAll(t => t == null || !t.IsAlive);
    }

    /// <summary>
    /// Kills each living guardian with ToDead(false) and empties the list, whether or not the
    /// entries were alive.
    /// </summary>
    private void ClearGuardianTentacles()
    {
        foreach (var tentacle in activeTentacles)
        {
            if (tentacle != null && tentacle.IsAlive)
            {
                tentacle.ToDead(false);
            }
        }

        activeTentacles.Clear();
    }

    private void ClearLockTentacles()
    {
        foreach (var tentacle in activeLockTentacles)
        {
            if (tentacle != null && tentacle.IsAlive)
            {
                tentacle.ToDead(false);
            }
        }

        activeLockTentacles.Clear();
    }

    /// <summary>
    /// Uses rejection sampling in a ring around the player and makes at most count × 25 attempts,
    /// so 3 points get 75 tries. It may return fewer points than requested, or none.
    /// </summary>
    private List<Vector2> GetScatteredPointsAroundPlayer(int count)
    {
        var points = new List<Vector2>();
        if (count <= 0)
        {
            return points;
        }

        var playerPos = (Vector2)Singleton<PlayerManager>.Instance.center.position;
        float minRadius = levelConfig.tentacleSpawnMinRadius;
        float maxRadius = levelConfig.tentacleSpawnMaxRadius;
        float minSeparation = levelConfig.tentacleMinSeparation;
        int attempts = 0;
        int maxAttempts = count * 25;

        while (points.Count < count && attempts < maxAttempts)
        {
            attempts++;
            float angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
            // The radius is picked uniformly between min and max rather than by area, so points
            // cluster toward the inner radius.
            float radius = Random.Range(minRadius, maxRadius);
            var candidate = playerPos + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
            // Positions that AppData marks as blocked are skipped, and the attempt still counts.
            if (AppData.IsPositionBlocked(candidate))
            {
                continue;
            }

            bool tooClose = false;
            // Rejects a candidate closer than tentacleMinSeparation to any point already accepted.
            for (int i = 0; i < points.Count; i++)
            {
                if (Vector2.Distance(points[i], candidate) < minSeparation)
                {
                    tooClose = true;
                    break;
                }
            }

            if (tooClose)
            {
                continue;
            }

            points.Add(candidate);
        }

        return points;
    }

    private void SpawnInitialTentacles(int count)
    {
        var points = GetScatteredPointsAroundPlayer(count);
        for (int i = 0; i < points.Count; i++)
        {
            SpawnOneTentacle(points[i]);
        }
    }

    /// <summary>
    /// Creates a lock tentacle at once, with no warning, and tracks it for the dive exit checks.
    /// </summary>
    private void SpawnOneTentacleLock(Vector2 pos)
    {
        EnemyManager tentacle = EnemyCreate.CreateEnemy(1003, pos);
        activeLockTentacles.Add(tentacle);
    }

    /// <summary>
    /// Shows a landing warning and creates the guardian only when the 0.83 s warning completes. The
    /// callback adds it to activeTentacles, sets guardiansEverSpawned and returns the warning to
    /// the pool.
    /// </summary>
    private void SpawnOneTentacle(Vector2 pos)
    {
        var warning = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Skill_Warning_0);
        warning.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        warning.transform.localScale = Vector3.one * InkLandingWarningScale;
        warning.transform.position = pos;

        warning.GetComponent<BossSkillWarning>().StartWaring(0.83f, () =>
        {
            EnemyManager tentacle = EnemyCreate.CreateEnemy(1002, pos);
            activeTentacles.Add(tentacle);
            guardiansEverSpawned = true;

            UISingleton<EffectPool>.Instance.ReturnToPool(warning, EffectType.Skill_Warning_0);
        });
    }

    /// <summary>
    /// Fires three horizontal lasers across the arena, with one row always placed at the player's
    /// current height.
    /// </summary>
    public void CastSkillHovSweep()
    {
        // 决定水平激光的数量 (比如 3 条)
        int sweepCount = 3;
        List<float> laserPool = new List<float>();
        // With areaRadius 6, spacingY is 2. The base rows sit 1, 3 and 5 units below bottomPoint,
        // and each is jittered by up to ±0.4.
        float spacingY = areaRadius / sweepCount;
        // 生成坐标池：确保激光均匀覆盖屏幕，但上下稍微错开增加不可预测性
        for (int i = 0; i < sweepCount; i++)
        {
            // 基础纵向位置，加入小范围的随机上下浮动 (防止绝对平行)
            float randomOffset = Random.Range(-spacingY * 0.2f, spacingY * 0.2f);

            // 底部点 - 当前切片的基础Y偏移 + 随机浮动
            float yPos = bottomPoint.position.y - (i * spacingY + spacingY * 0.5f) + randomOffset;

            laserPool.Add(yPos);
        }

        // 打乱坐标池顺序 (Fisher-Yates 洗牌)
        for (int i = 0; i < laserPool.Count; i++)
        {
            // Random.Range(int, int) excludes its upper bound, so indices i through Count−1 can be
            // picked.
            int randomIndex = Random.Range(i, laserPool.Count);
            float temp = laserPool[i];
            laserPool[i] = laserPool[randomIndex];
            laserPool[randomIndex] = temp;
        }

        // Overwrites whichever row was shuffled into slot 0 with the player's y. That guarantees a
        // laser at the player and drops one jittered row.
        laserPool[0] = Singleton<PlayerManager>.Instance.transform.position.y;

        for (int i = 0; i < laserPool.Count; i++)
        {
            // Even indices start at the right and odd at the left. Launches are 0.3 s apart, so
            // with three lasers the right-side lasers come at 0 s and 0.6 s and the left one at
            // 0.3 s.
            bool fromRight = (i % 2 == 0);
            StartCoroutine(FireHovSweep(laserPool[i], i * 0.3f, fromRight));
        }
    }

    /// <summary>
    /// Waits the given delay, then slides one laser across the arena. It travels 2 × areaRadius in
    /// 3 s at constant speed, relative to the boss's x at spawn time.
    /// </summary>
    private IEnumerator FireHovSweep(float posY, float time, bool isFromRight)
    {
        yield return new WaitForSeconds(time);
        float warnTime = 3f;
        var laser = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Boss1001_CS_2, warnTime);
        laser.transform.parent = UISingleton<GameManager>.Instance.effectLayer;

        // 同样调整起始和结束X坐标
        float startX = isFromRight ? transform.position.x + areaRadius : transform.position.x - areaRadius;
        float endX = isFromRight ? transform.position.x - areaRadius : transform.position.x + areaRadius;

        laser.transform.position = new Vector3(startX, posY, 0);

        if (!isFromRight)
        {
            // 获取预制体在编辑器设置好的原始 Scale，只改X轴，防止Y轴和Z轴被覆盖（虽然是2D，但稳妥起见）
            laser.transform.localScale = new Vector3(
                -Mathf.Abs(laser.transform.localScale.x),
                laser.transform.localScale.y,
                laser.transform.localScale.z
            );
        }
        else 
        {
            // Positive x scale for lasers from the right. Lasers from the left are mirrored with a
            // negative x.
            laser.transform.localScale = new Vector3(
                Mathf.Abs(laser.transform.localScale.x),
                laser.transform.localScale.y,
                laser.transform.localScale.z
            );
        }

        laser.GetOrAddComponent<BossSkillCollision>().enemyManager = this;
        // Damage is computed when the hit occurs, so the player's defense at hit time applies.
        laser.GetOrAddComponent<BossSkillCollision>().GetDamage = () => GetSkillDamage(Boss1001Skill.HorizontalSweep);

        laser.transform.DOMove(new Vector3(endX, posY, 0), warnTime).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Angle in degrees, counterclockwise from +x. So 0 points right, 90 up and −90 down.
    /// </summary>
    private static Vector2 DirectionFromAngle(float angleDeg)
    {
        float rad = angleDeg * Mathf.Deg2Rad;
        return new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
    }

    private float AimAngleToward(Vector2 from, Vector2 to)
    {
        // Returns the degree angle from one point to another. It matches the convention of
        // DirectionFromAngle.
        return Mathf.Atan2(to.y - from.y, to.x - from.x) * Mathf.Rad2Deg;
    }

    private float GetInkTravelTime(Vector2 origin, Vector2 target, float speed)
    {
        // Travel time is distance over speed, clamped to 0.5–1.5 s. Distance 6 at speed 3 gives 2,
        // clamped to 1.5.
        return Mathf.Clamp(Vector2.Distance(origin, target) / speed, 0.5f, 1.5f);
    }

    private float GetFallingInkTravelTime(Vector2 origin, Vector2 target)
    {
        return Mathf.Clamp(
            Vector2.Distance(origin, target) / levelConfig.fallingTravelSpeed,
            levelConfig.fallingTravelTimeMin,
            levelConfig.fallingTravelTimeMax);
    }

    /// <summary>
    /// Arc height grows with distance up to 7 units, plus ±0.35 of random jitter. At distance 3.5,
    /// t is 0.5, so the base is halfway between the configured min and max.
    /// </summary>
    private float GetFallingJumpPower(Vector2 origin, Vector2 target)
    {
        float t = Mathf.Clamp01(Vector2.Distance(origin, target) / 7f);
        return Mathf.Lerp(levelConfig.fallingJumpPowerMin, levelConfig.fallingJumpPowerMax, t) + Random.Range(-0.35f, 0.35f);
    }

    /// <summary>
    /// Sets the nozzle's z rotation. Null nozzles are skipped, so a missing reference does not
    /// throw.
    /// </summary>
    private void AimNozzle(Transform nozzle, float angleDeg)
    {
        if (nozzle != null)
        {
            nozzle.rotation = Quaternion.Euler(0f, 0f, angleDeg);
        }
    }

    private void ResetNozzleAim()
    {
        AimNozzle(leftPoint, 0f);
        AimNozzle(rightPoint, 0f);
    }

    /// <summary>
    /// Places a rectangular warning centered halfway along the beam direction, rotated to the beam
    /// angle. It starts with an x scale of 0.02, so it begins as a thin sliver.
    /// </summary>
    private GameObject CreateBeamWarning(Vector2 origin, float angleDeg, float length, float width)
    {
        var warning = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Skill_Warning_Rect);
        warning.transform.parent = UISingleton<GameManager>.Instance.effectLayer;

        Vector2 dir = DirectionFromAngle(angleDeg);
        warning.transform.position = origin + dir * (length * 0.5f);
        warning.transform.rotation = Quaternion.Euler(0f, 0f, angleDeg);
        warning.transform.localScale = new Vector3(0.02f, width, 1f);
        return warning;
    }

    private IEnumerator ExpandBeamWarning(GameObject warning, float length, float width, float duration)
    {
        if (warning == null)
        {
            yield break;
        }

        // Kills any tween still on this pooled object, then scales x out to the full length while
        // keeping the width.
        warning.transform.DOKill();
        warning.transform.DOScale(new Vector3(length, width, 1f), duration).SetEase(Ease.OutQuad);
        yield return new WaitForSeconds(duration);
    }

    private void ReturnBeamWarning(GameObject warning)
    {
        if (warning != null)
        {
            warning.transform.DOKill();
            UISingleton<EffectPool>.Instance.ReturnToPool(warning, EffectType.Skill_Warning_Rect);
        }
    }

    private GameObject CreateNozzleGlow(Vector2 pos)
    {
        var glow = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Skill_Warning_0);
        glow.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        glow.transform.position = pos;
        glow.transform.localScale = Vector3.one * InkLandingWarningScale * 0.85f;
        return glow;
    }

    /// <summary>
    /// Puddles and homing orbs use the same pooled effect type. This undoes what LaunchHomingOrb
    /// changes: scale, tint, disabled animator and enabled homing component.
    /// </summary>
    private void ResetBoss1001PoisonVisual(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        obj.transform.DOKill();
        obj.transform.localScale = Vector3.one;

        var sr = obj.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.DOKill();
            sr.color = Color.white;
        }

        var anim = obj.GetComponent<Animator>();
        if (anim != null)
        {
            anim.enabled = true;
        }

        var homing = obj.GetComponent<Boss1001HomingInk>();
        if (homing != null)
        {
            homing.enabled = false;
        }
    }

    /// <summary>
    /// Sends one damaging ink blob in a straight line from origin to target over travelTime. Its
    /// collider is on during the flight.
    /// </summary>
    private void FireInkPuddle(Vector2 origin, Vector2 target, float travelTime, Boss1001Skill skill)
    {
        const float expandDup = 0.5f;
        // Asks for travelTime plus 0.5 s, longer than the flight. It returns early if the pool
        // gives nothing.
        var ink = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Boss1001_Posion, travelTime + expandDup);
        if (ink == null)
        {
            return;
        }

        ResetBoss1001PoisonVisual(ink);
        ink.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        ink.transform.position = origin;

        var col = ink.GetComponent<Collider2D>();
        if (col != null)
        {
            col.enabled = true;
        }

        var dmgComp = ink.GetOrAddComponent<BossSkillCollision>();
        dmgComp.enemyManager = this;
        dmgComp.GetDamage = () => GetSkillDamage(skill);

        ink.transform
            .DOMove(target, travelTime)
            .SetEase(Ease.Linear)
            .OnComplete(() =>
            {
            });
    }

    /// <summary>
    /// Aims at the player's center. If no player instance exists, it uses a point 3 units below
    /// bottomPoint.
    /// </summary>
    private Vector2 GetCrossfireCrossPoint()
    {
        if (Singleton<PlayerManager>.Instance == null)
        {
            return (Vector2)bottomPoint.position + Vector2.down * 3f;
        }

        return (Vector2)Singleton<PlayerManager>.Instance.center.position;
    }

    /// <summary>
    /// Builds a beam from chained puddles. Each one flies from the previous landing point, and the
    /// next launches after travelTime × overlap. With range 12 and 6 segments, each step is 2
    /// units; at speed 8 that takes 0.25 s, and overlap 0.6 makes launches 0.15 s apart.
    /// </summary>
    private IEnumerator FireCrossfireBeam(Vector2 origin, Vector2 aimPoint, float range, int segments, Boss1001Skill skill, System.Action onComplete = null)
    {
        Vector2 dir = (aimPoint - origin).normalized;
        // A zero-length direction ends the beam immediately, but still reports completion so
        // DoCrossfire is not left waiting.
        if (dir.sqrMagnitude < 0.0001f)
        {
            onComplete?.Invoke();
            yield break;
        }

        float speed = levelConfig.crossfireTravelSpeed;
        float overlap = levelConfig.crossfireSegmentOverlap;
        float stepLen = range / segments;
        Vector2 from = origin;

        for (int i = 0; i < segments; i++)
        {
            Vector2 land = from + dir * stepLen;
            float travelTime = stepLen / speed;
            FireInkPuddle(from, land, travelTime, skill);

            yield return new WaitForSeconds(travelTime * overlap);
            from = land;
        }

        onComplete?.Invoke();
    }

    private IEnumerator DoCrossfire()
    {
        Vector2 cross = GetCrossfireCrossPoint();
        Vector2 leftStart = (Vector2)leftPoint.position;
        Vector2 rightStart = (Vector2)rightPoint.position;

        // Range is at least 1.5 units past the cross point from either nozzle. With config 8 and a
        // left distance of 7, the range becomes 8.5.
        float range = Mathf.Max(levelConfig.crossfireBeamRange,
            Vector2.Distance(leftStart, cross) + 1.5f,
            Vector2.Distance(rightStart, cross) + 1.5f);
        int segments = levelConfig.crossfireBeamSegments;

        AimNozzle(leftPoint, AimAngleToward(leftStart, cross));
        AimNozzle(rightPoint, AimAngleToward(rightStart, cross));

        bool leftDone = false;
        bool rightDone = false;

        // Both beams run at the same time, and each sets its flag when done. The WaitUntil below
        // holds the cast until both have finished.
        StartCoroutine(FireCrossfireBeam(leftStart, cross, range, segments, Boss1001Skill.InkCrossfire, () => leftDone = true));
        StartCoroutine(FireCrossfireBeam(rightStart, cross, range, segments, Boss1001Skill.InkCrossfire, () => rightDone = true));

        yield return new WaitUntil(() => leftDone && rightDone);
        yield return new WaitForSeconds(0.35f);
        ResetNozzleAim();
    }

    /// <summary>
    /// Each nozzle sweeps a fan of puddles through an arc centered straight down (−90°), after a
    /// warning that grows along the starting angle.
    /// </summary>
    private IEnumerator DoWiper()
    {
        float arcSpan = levelConfig.wiperArcSpan;
        float warnDur = levelConfig.wiperWarnDuration;
        float sweepDur = levelConfig.wiperSweepDuration;
        float interval = levelConfig.wiperSprayInterval;
        float speed = levelConfig.inkTravelSpeed * 0.75f;

        // With arcSpan 40, the left nozzle sweeps from −130 to −50 and the right from −50 to −130,
        // so the two sweeps mirror each other.
        float leftStart = -90f - arcSpan;
        float leftEnd = -90f + arcSpan;
        float rightStart = -90f + arcSpan;
        float rightEnd = -90f - arcSpan;

        if (wiperReverseNext)
        {
            (leftStart, leftEnd) = (leftEnd, leftStart);
            (rightStart, rightEnd) = (rightEnd, rightStart);
        }

        wiperReverseNext = !wiperReverseNext;

        AimNozzle(leftPoint, leftStart);
        AimNozzle(rightPoint, rightStart);

        // The warning covers only half of InkSpitRange, while the puddles fly the full range.
        float warnLen = InkSpitRange * 0.5f;
        var warnL = CreateBeamWarning(leftPoint.position, leftStart, warnLen, levelConfig.crossfireBeamWidth);
        var warnR = CreateBeamWarning(rightPoint.position, rightStart, warnLen, levelConfig.crossfireBeamWidth);
        StartCoroutine(ExpandBeamWarning(warnL, warnLen, levelConfig.crossfireBeamWidth, warnDur));
        StartCoroutine(ExpandBeamWarning(warnR, warnLen, levelConfig.crossfireBeamWidth, warnDur));
        yield return new WaitForSeconds(warnDur);

        ReturnBeamWarning(warnL);
        ReturnBeamWarning(warnR);

        // With sweepDur 2 and interval 0.25 this gives 8 steps. The loop includes both ends, so 9
        // volleys fire, each from both nozzles.
        int steps = Mathf.Max(1, Mathf.RoundToInt(sweepDur / interval));

        for (int step = 0; step <= steps; step++)
        {
            float t = (float)step / steps;
            // LerpAngle takes the shortest path between the two angles. That matches a direct
            // sweep as long as the arc is under 180°.
            float angleL = Mathf.LerpAngle(leftStart, leftEnd, t);
            float angleR = Mathf.LerpAngle(rightStart, rightEnd, t);

            AimNozzle(leftPoint, angleL);
            AimNozzle(rightPoint, angleR);

            Vector2 origL = (Vector2)leftPoint.position;
            Vector2 origR = (Vector2)rightPoint.position;
            Vector2 dirL = DirectionFromAngle(angleL);
            Vector2 dirR = DirectionFromAngle(angleR);

            Vector2 landL = origL + dirL * InkSpitRange;
            Vector2 landR = origR + dirR * InkSpitRange;

            FireInkPuddle(origL, landL, GetInkTravelTime(origL, landL, speed), Boss1001Skill.InkWiper);
            FireInkPuddle(origR, landR, GetInkTravelTime(origR, landR, speed), Boss1001Skill.InkWiper);

            if (step < steps)
            {
                yield return new WaitForSeconds(interval);
            }
        }

        yield return new WaitForSeconds(0.35f);
        ResetNozzleAim();
    }

    /// <summary>
    /// Fires one homing orb from each nozzle. The cast ends after 0.4 s while the orbs keep flying.
    /// </summary>
    private IEnumerator DoHomingOrbs()
    {
        Vector2 leftPos = (Vector2)leftPoint.position;
        Vector2 rightPos = (Vector2)rightPoint.position;

        LaunchHomingOrb(leftPos, true, Boss1001Skill.InkHoming);
        LaunchHomingOrb(rightPos, false, Boss1001Skill.InkHoming);

        yield return new WaitForSeconds(0.4f);
        ResetNozzleAim();
    }

    /// <summary>
    /// Turns a pooled poison effect into a homing orb. It disables the animator and the
    /// BossSkillCollision component and configures Boss1001HomingInk. ResetBoss1001PoisonVisual
    /// undoes these changes when the object is reused as a puddle.
    /// </summary>
    private void LaunchHomingOrb(Vector2 origin, bool fromLeftNozzle, Boss1001Skill skill)
    {
        float lifetime = levelConfig.homingOrbLifetime;
        var orb = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Boss1001_Posion, lifetime);
        orb.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        orb.transform.position = origin;
        orb.transform.localScale = Vector3.one * 1.3f;
        orb.transform.DOKill();

        var anim = orb.GetComponent<Animator>();
        if (anim != null)
        {
            anim.enabled = false;
        }

        var bossCollision = orb.GetComponent<BossSkillCollision>();
        if (bossCollision != null)
        {
            bossCollision.enabled = false;
        }

        var col = orb.GetComponent<Collider2D>();
        if (col != null)
        {
            col.enabled = true;
        }

        var homing = orb.GetOrAddComponent<Boss1001HomingInk>();
        homing.enabled = true;
        homing.enemyManager = this;
        homing.GetDamage = () => GetSkillDamage(skill);
        homing.speed = levelConfig.homingOrbSpeed;
        homing.turnRateDeg = levelConfig.homingTurnRate;
        homing.lifetime = lifetime;
        homing.divergeSpeed = levelConfig.homingDivergeSpeed;
        homing.divergeDuration = levelConfig.homingDivergeDuration;
        homing.ghostInterval = levelConfig.homingGhostInterval;
        homing.ghostFadeDuration = levelConfig.homingGhostFade;
        homing.ghostTrailOffset = levelConfig.homingGhostTrailOffset;
        homing.orbColor = levelConfig.homingOrbColor;
        homing.ghostColor = levelConfig.homingGhostColor;

        var orbSr = orb.GetComponent<SpriteRenderer>();
        if (orbSr != null)
        {
            orbSr.DOKill();
            orbSr.color = levelConfig.homingOrbColor;
        }

        // The left nozzle's orb starts moving left and the right nozzle's orb moves right.
        Vector2 initialDir = fromLeftNozzle ? Vector2.left : Vector2.right;
        homing.Launch(initialDir);
    }

    /// <summary>
    /// Even indices give the left nozzle and odd ones the right, so a running counter alternates
    /// between them.
    /// </summary>
    private Transform NozzleForIndex(int index)
    {
        return (index & 1) == 0 ? leftPoint : rightPoint;
    }

    /// <summary>
    /// The square root spreads points evenly over the ring's area. With inner 0.4 and outer 4.5, r
    /// = sqrt(u × 20.09 + 0.16), which runs from 0.4 at u = 0 to 4.5 at u = 1.
    /// </summary>
    private List<Vector2> GetRandomPointsInAnnulus(Vector2 center, float innerRadius, float outerRadius, float startAngle, float angleRange, int n)
    {
        var pts = new List<Vector2>();
        for (int i = 0; i < n; i++)
        {
            float r = Mathf.Sqrt(Random.value * (outerRadius * outerRadius - innerRadius * innerRadius) + innerRadius * innerRadius);
            float alpha = (startAngle + Random.value * angleRange) * Mathf.Deg2Rad;
            pts.Add(new Vector2(center.x + r * Mathf.Cos(alpha), center.y + r * Mathf.Sin(alpha)));
        }
        return pts;
    }

    /// <summary>
    /// Runs the falling barrage on its own. It does not go through FinishCastCycle and does not
    /// change combat phase or counters.
    /// </summary>
    public void CastSkillInkSpitFalling()
    {
        StartCoroutine(DoFalling(levelConfig.fallingWaveCount, levelConfig.fallingPerWave));
    }

    private IEnumerator DoFalling(int waveCount, int perWave)
    {
        // The player position is taken once, so every wave targets where the player stood when the
        // skill began.
        Vector2 playerCenter = (Vector2)Singleton<PlayerManager>.Instance.center.position;
        int nozzleIdx = 0;
        int waves = waveCount;

        for (int i = 0; i < waves; i++)
        {
            const int centerPoints = 1;
            // With perWave 5, four points scatter in a ring 0.4–4.5 units around the player and
            // one lands within 0.35 of the center.
            int scatterPoints = perWave - centerPoints;

            var scatterPos = GetRandomPointsInAnnulus(
                playerCenter,
                innerRadius: 0.4f,
                outerRadius: 4.5f,
                startAngle: 0,       
                angleRange: 360f,
                n: scatterPoints);

            for (int c = 0; c < centerPoints; c++)
            {
                Vector2 offset = Random.insideUnitCircle * 0.35f;
                scatterPos.Add(playerCenter + offset);
            }

            foreach (var targetPos in scatterPos)
            {
                // The nozzle index carries across waves, so shots alternate left and right through
                // the whole barrage.
                Transform n = NozzleForIndex(nozzleIdx++);
                StartCoroutine(FireFallingInkSpit(n.position, targetPos));
            }

            yield return new WaitForSeconds(levelConfig.fallingWaveDelay);
        }

        yield return new WaitForSeconds(1.2f);
    }

    /// <summary>
    /// Lobs one ink blob in an arc to the target, with a landing warning there that lasts as long
    /// as the flight.
    /// </summary>
    private IEnumerator FireFallingInkSpit(Vector3 origin, Vector2 targetPos)
    {
        Vector2 from = (Vector2)origin;
        float travelTime = GetFallingInkTravelTime(from, targetPos);
        float jumpPower = GetFallingJumpPower(from, targetPos);

        var warning = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Skill_Warning_0);
        if (warning != null)
        {
            warning.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            warning.transform.localScale = Vector3.one * InkLandingWarningScale;
            warning.transform.position = targetPos;
            warning.GetComponent<BossSkillWarning>()?.StartWaring(travelTime, () =>
            {
                UISingleton<EffectPool>.Instance.ReturnToPool(warning, EffectType.Skill_Warning_0);
            });
        }

        const float durationDup = 0.4f;
        // SpawnEffect gets travelTime plus 0.4 s, longer than the flight.
        var ink = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Boss1001_Posion, travelTime + durationDup);
        if (ink == null)
        {
            yield break;
        }

        ResetBoss1001PoisonVisual(ink);
        ink.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        ink.transform.position = origin;

        var col = ink.GetComponent<Collider2D>();
        // The collider stays off while the blob is in the air, so only the landed puddle can deal
        // damage.
        if (col != null) col.enabled = false;

        var dmgComp = ink.GetOrAddComponent<BossSkillCollision>();
        dmgComp.enemyManager = this;
        dmgComp.GetDamage = () => GetSkillDamage(Boss1001Skill.InkSpit_Falling);

        ink.transform.DOKill();
        // One jump arc, with height from GetFallingJumpPower. The collider is re-enabled on
        // completion.
        ink.transform.DOJump(targetPos, jumpPower, 1, travelTime)
            .SetEase(Ease.OutQuad)
            .OnComplete(() =>
            {
                if (col != null) col.enabled = true;
            });

        yield return new WaitForSeconds(travelTime);
    }
    /// <summary>
    /// Rings the player with lock tentacles 1.8 units away at equal angles, so a count of 6 places
    /// them 60° apart. Blocked positions are skipped.
    /// </summary>
    public void CastSkillTentacleCage()
    {
        Vector2 playerCenter = (Vector2)Singleton<PlayerManager>.Instance.center.position;
        float cageRadius = 1.8f;

        int count = levelConfig.cageTentacleCount;
        for (int i = 0; i < count; i++)
        {
            float angle = i * (360f / count) * Mathf.Deg2Rad;
            Vector2 spawnPos = playerCenter + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * cageRadius;

            if (AppData.IsPositionBlocked(spawnPos))
            {
                continue;
            }

            SpawnOneTentacleLock(spawnPos);
        }

        StartCoroutine(CageInnerAttack(playerCenter, levelConfig.cageInkDuration));
    }

    /// <summary>
    /// Lobs ink at random points within 1.2 units of the cage center every cageInkInterval. It
    /// stops when the duration runs out, the boss leaves Diving, or every lock tentacle is dead.
    /// </summary>
    private IEnumerator CageInnerAttack(Vector2 center, float duration)
    {
        float elapsed = 0;
        while (elapsed < duration && curState == BossState.Diving)
        {
            activeLockTentacles.RemoveAll(t => t == null || !t.IsAlive);
            if (activeLockTentacles.Count == 0)
            {
                break;
            }

            Vector2 targetPos = center + Random.insideUnitCircle * 1.2f;
            // elapsed grows by one interval per shot, so this index is the shot count and the
            // nozzles alternate 0, 1, 0, 1.
            Transform n = NozzleForIndex(Mathf.FloorToInt(elapsed / levelConfig.cageInkInterval) & 1);
            StartCoroutine(FireFallingInkSpit(n.position, targetPos));

            yield return new WaitForSeconds(levelConfig.cageInkInterval);
            elapsed += levelConfig.cageInkInterval;
        }
    }
}
