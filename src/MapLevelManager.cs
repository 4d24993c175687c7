/*
 * Runs enemy spawning and timed level events for a map level. Awake looks up the level's tuning
 * record, Start copies it into the fields, and once StartLevel sets the start flag, each Update
 * advances a game timer, recomputes difficulty, a sine-wave multiplier, caps and spawn rate, then
 * spawns common enemies from a fractional budget and elite, tank and ranged enemies inside wave
 * peaks. Two coroutines run beside it: one fires random level events at a fixed interval, the
 * other shifts gem drop chances from green toward purple and gold. StopLevel clears the flag and
 * stops every coroutine on this component. Spawn points come from GetCurSpawnEnemyPos, which
 * samples around the player and rejects blocked points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;




/// <summary>
/// Most serialized tuning fields below only hold inspector defaults, because Start overwrites them
/// from the level record before any spawning reads them.
/// </summary>
public class MapLevelManager : MonoBehaviour
{
 

    /// <summary>
    /// Set in Awake from the current map level and difficulty, so it exists before Start copies
    /// from it and before any spawn or event code reads its enemy id lists.
    /// </summary>
    private MapLevelData mapLevelData;

    /// <summary>
    /// Recomputed every frame in UpdateLogicData from the game timer, so values set in the
    /// inspector do not last.
    /// </summary>
    [Header("当前难度等级")] public int difficultyLevel;


    [Header("基础每秒出怪数量")]
    [SerializeField]
    private int baseSpawn = 3;

    [Header("出怪成长系数（针对不同难度，越大越多）")]
    [SerializeField]
    private float spawnGrowth = 0.8f;

    /// <summary>
    /// Derived each frame and used as a per-second rate that feeds spawnBudget; UpdateLogicData
    /// keeps it at 1 or more.
    /// </summary>
    [Header("当前每秒出怪数量")]
    [SerializeField]
    private int spawnCount;


    [Header("怪物属性成长倍率")]
    [SerializeField]
    private float statGrowth = 0.4f;


    [Header("场景中当前最大出怪数")]
    [SerializeField]
    private int baseCap = 80;

    [Header("每个难度提高的最大怪物数")]
    [SerializeField]
    private int capGrowth = 20;

    /// <summary>
    /// For elites this limits spawns per wave peak, not living elites, because TrySpawnElite
    /// compares it with eliteSpawnedCountThisPeak; tanks and ranged compare their caps with their
    /// list counts.
    /// </summary>
    [Header("精英 / 坦克 /远程怪 同屏数量上限")]
    [SerializeField]
    private int eliteMaxAlive = 1;

    [SerializeField]
    private int tankMaxAlive = 1;

    [SerializeField]
    private int rangeMaxAlive = 1;


    /// <summary>
    /// Derived each frame as baseCap plus capGrowth per difficulty level, clamped to 500; CanSpawn
    /// blocks common spawns once the scene enemy count reaches it.
    /// </summary>
    [Header("当前数量上线")]
    [SerializeField]
    private int maxEnemyCount;


    [Header("平滑补怪设置")]
    [SerializeField]
    private float maxSpawnPerSecond = 10f;

    [Header("每隔多少个 difficultyLevel，精英怪最大数量 +1")]
    [SerializeField]
    private int eliteCapIncreaseInterval = 6;

    [Header("波峰内每只精英怪之间的生成间隔（秒）")]
    [SerializeField]
    private float eliteSpawnInterval = 5f;

    /// <summary>
    /// TrySpawnElite and TrySpawnTank return early while gameTimerCount is below this, so with 180
    /// neither appears in the first three minutes; ranged enemies have no such delay.
    /// </summary>
    [Header("开局保护：前 N 秒不刷精英怪和坦克怪")]
    private float eliteTankGraceDuration = 180f;

    /// <summary>
    /// Holds the raw sine value in [-1, 1] from UpdateLogicData; waveMultiplier maps it linearly
    /// onto [0.7, 1.3].
    /// </summary>
    [Header("-1\t最轻松0（上升）压力开始+1最紧张（怪潮）0（下降）缓冲期")]
    [SerializeField]
    private float wave;

    /// <summary>
    /// Both start true, so no tank or ranged wave spawn happens until OnWaveChange clears them at
    /// the first wave boundary, when gameTimerCount reaches waveDuration.
    /// </summary>
    private bool tankSpawnedThisWave = true;
    private bool rangeSpawnedThisWave = true;
    /// <summary>
    /// Spawned elites and tanks are added here; the tank list count is checked against tankMaxAlive
    /// before more tanks spawn.
    /// </summary>
    [HideInInspector] public List<GameObject> curElites = new List<GameObject>();
    [HideInInspector] public List<GameObject> curTanks = new List<GameObject>();

    [HideInInspector]
    public List<GameObject> curRanges = new List<GameObject>();

    [Header("怪物属性成长")]
    [SerializeField]
    private float statMultiplier;


    [Header("每隔多少个 difficultyLevel，坦克怪最大数量 +1")]
    [SerializeField]
    private int tankCapIncreaseInterval = 4;

    [Header("每隔多少个 difficultyLevel，远程怪最大数量 +1")]
    [SerializeField]
    private int rangeCapIncreaseInterval = 4;

    [Header("每隔多少秒，难度 +1")]
    [SerializeField]
    private int difficultyLevelIntervalSeconds = 120;

    [Header("超时后每隔多少秒，难度 +1")]
    [SerializeField]
    private int difficultyLevelIntervalSecondsEx = 120;

    /// <summary>
    /// Thresholds compared with waveMultiplier, which only ranges from 0.7 to 1.3, so values
    /// outside that range make the peak or trough state unreachable.
    /// </summary>
    [Header("波峰系数0.7-1.3")]
    public float waveMultiplierPeak = 1.15f;
    [Header("波谷系数0.7-1.3")]
    public float waveMultiplierTrough = 0.85f;


    [Header("越热时间")]
    [SerializeField]
    private float warmupDuration = 30f;

    [Header("波段时长")]
    [SerializeField]
    private float waveDuration = 40f;


    [Header("波动倍率（实用值）")]
    [SerializeField]
    private float waveMultiplier;


    [Header("当前波段轮次")]
    [SerializeField]
    private int currentWaveIndex;

    /// <summary>
    /// Grows by spawnCount per second in SpawnTimerReady and drops by 1 per common spawn pass, so a
    /// budget of 1 or more permits a pass.
    /// </summary>
    [Header("刷怪预算 波段变化非常平滑")]
    [SerializeField]
    private float spawnBudget;

    private float nextSpawnTime;

    /// <summary>
    /// Per-peak elite state: the count and next time are reset on the rising edge of a peak in
    /// UpdateWavePeakState.
    /// </summary>
    private int eliteSpawnedCountThisPeak;
    private float nextEliteSpawnTime;
    private bool wasInWavePeak = false;

    private bool IsWaveLow => waveMultiplier < waveMultiplierTrough;
    private bool IsWaveMid => waveMultiplier >= waveMultiplierTrough && waveMultiplier <= waveMultiplierPeak;
    /// <summary>
    /// waveMultiplier equals 1 + 0.3 * wave, so with a peak threshold of 1.15 this holds while the
    /// sine exceeds 0.5, which is one third of each cycle; with waveDuration 40 that is about 13.3
    /// seconds per cycle.
    /// </summary>
    private bool IsWavePeak => waveMultiplier > waveMultiplierPeak;


    public float spawnRadius;




    void Awake()
    {
        this.mapLevelData =
            Singleton<DataSource>.Instance.mapLevelDatabase.GetData(AppData.curMapLevel,
                AppData.curMapLevelDifficulty);
    }

    void Start()
    {
        // The radius is half of (screen width + 2) around the player, used by every periodic spawn
        // call in Update.
        spawnRadius = (AppData.GetScreenWidth() + 2) / 2;
        this.baseCap = mapLevelData.BaseCap;
        this.capGrowth = mapLevelData.CapGrowth;
        this.baseSpawn = mapLevelData.BaseSpawn;
        this.spawnGrowth = mapLevelData.SpawnGrowth;
        this.statGrowth = mapLevelData.StatGrowth;
        this.eliteCapIncreaseInterval = mapLevelData.EliteCapIncreaseInterval;
        this.tankCapIncreaseInterval = mapLevelData.TankCapIncreaseInterval;
        this.rangeCapIncreaseInterval = mapLevelData.RangeCapIncreaseInterval;
        this.difficultyLevelIntervalSeconds = mapLevelData.DifficultyLevelIntervalSeconds;
        this.difficultyLevelIntervalSecondsEx = mapLevelData.DifficultyLevelIntervalSecondsEx;
        this.warmupDuration = mapLevelData.WarmupDuration;
        this.waveDuration = mapLevelData.WaveDuration;
        this.waveMultiplierPeak = mapLevelData.WaveMultiplierPeak;
        this.waveMultiplierTrough = mapLevelData.WaveMultiplierTrough;
        // Otherwise Update returns at once and nothing spawns until StartLevel is called.
        if (AppData.saveData.isGuideFinish1)
            StartLevel();
    }

    /// <summary>
    /// Picks one of the ids 3, 4 or 5 by weights that shift with difficulty progress. Example:
    /// CompletionTime 600 and interval 120 give a max level of 5; at difficulty 3, t is 0.6, so
    /// common weight is 64, elite weight 36, boss weight 0, and a pick up to 64 returns 3, above it
    /// 4.
    /// </summary>
    int GetCurEliteId()
    {
        // =============================
        // 1. 计算战力进度（0~1）
        // =============================
        float progress = (float)difficultyLevel;
        // Integer division, so 650 / 120 gives 5; Max keeps it at 1 or more so the division on the
        // next line never divides by zero.
        int maxDifficultyLevel = Mathf.Max(mapLevelData.CompletionTime / difficultyLevelIntervalSeconds, 1); // 通关时的等级
        float t = Mathf.Clamp01(progress / maxDifficultyLevel);

        // =============================
        // 2. 设计三个稀有度权重（包含变化）
        // =============================

        // ✔ 初始：杂兵怪权重高
        float commonWeight = Mathf.Lerp(100f, 40f, t);

        // ✔ 中期：精英怪出现（曲线上升）
        float eliteWeight = t < 0.3f ? 0f : (t - 0.3f) * 120f;

        // ✔ 后期：Boss怪比例稍微提高
        float bossWeight = t < 0.7f ? 0f : (t - 0.7f) * 60f;

        var probabilities = new List<(int Id, float Weight)>
        {
            (3, commonWeight), // 杂兵
            (4, eliteWeight), // 精英
            (5, bossWeight) // Boss
        };

        // =============================
        // 3. 随机选择权重区间
        // =============================
        float total = 0;
        foreach (var p in probabilities)
            total += Mathf.Max(0, p.Weight);

        if (total <= 0)
            return 3;

        // Range with floats includes both ends, and the comparison below uses <=, so a pick equal
        // to the total still lands on the last positive weight.
        float pick = UnityEngine.Random.Range(0f, total);
        float accum = 0;

        foreach (var p in probabilities)
        {
            accum += Mathf.Max(0, p.Weight);
            if (pick <= accum)
                return p.Id;
        }

        return 3;
    }

    public void StartLevel()
    {
        // The event coroutine is stored so StopLevelRand can stop it alone; the drop-rate
        // coroutine is not stored and only StopAllCoroutines in StopLevel ends it. Resetting
        // gameTimerCount restarts difficulty and warmup from zero.
        randEventTask = StartCoroutine(EnemyLevelRandEvent());
        StartCoroutine(DropRateRoutine());
        isStartLevel = true;
        gameTimerCount = 0;
    }

    public void StopLevel()
    {
        isStartLevel = false;
        // This also ends event coroutines started from EnemyLevelRandEvent, such as continuous
        // spawns, earthquakes and fire trails, since they run on this component.
        StopAllCoroutines();
    }

    Coroutine randEventTask;

    /// <summary>
    /// Stops only the event scheduler; event coroutines it already started keep running until they
    /// finish.
    /// </summary>
    public void StopLevelRand()
    {
        if (randEventTask != null)
        {
            StopCoroutine(randEventTask);
        }

        Debug.Log("StopLevelRand");
    }

    /// <summary>
    /// Percent chances read by GetDropGem; greenChance is not read there, since green is whatever
    /// is left after gold and purple.
    /// </summary>
    public float greenChance = 85f;
    public float purpleChance;
    public float goldChance;

    /// <summary>
    /// Moves drop chances through four stages after 300 seconds. Traced from 85/0/0: stage one
    /// takes 75 steps of 5 s to reach green 10, purple 75; stage two takes 10 steps of 10 s to
    /// reach green 0, gold 10; stage three takes 25 steps of 10 s to reach purple 50, gold 35;
    /// stage four takes 50 steps of 20 s to reach purple 0, gold 85, leaving 15 percent for green.
    /// </summary>
    IEnumerator DropRateRoutine()
    {
        // 开局 300 秒后开始调整
        yield return new WaitForSeconds(300f);

        // 🔵 紫色阶段（持续调整直到紫色达到 75）
        while (purpleChance < 75f)
        {
            // Green stops at 10 here, so it does not reach zero until the next stage.
            yield return new WaitForSeconds(5f);

            greenChance = Mathf.Max(greenChance - 1, 10);
            purpleChance = Mathf.Min(purpleChance + 1, 75f);
        }

        // 🟠 黄色阶段（循环直到绿色降到 0）
        while (greenChance > 0f)
        {
            yield return new WaitForSeconds(10f);

            greenChance = Mathf.Max(greenChance - 1, 0);
            goldChance = Mathf.Min(goldChance + 1, 35f);
        }

        // Runs until both gold reaches 35 and purple drops to 50; the clamps make each side stop
        // once it gets there while the other catches up.
        while (goldChance < 35f || purpleChance > 50f)
        {
            yield return new WaitForSeconds(10f);
            purpleChance = Mathf.Max(purpleChance - 1, 50f);
            goldChance = Mathf.Min(goldChance + 1, 35f);
        }
        while (goldChance < 85f)
        {
            yield return new WaitForSeconds(20f);
            // Purple is not clamped at zero, but it starts this stage at 50 and drops at most 50
            // times, so it ends at 0.
            if (purpleChance > 0f)
                purpleChance -= 1f;
            goldChance = Mathf.Min(goldChance + 1, 85f);
        }
    }

    /// <summary>
    /// Accumulates frame time and fires one random event each time the interval elapses; if the
    /// level has no events the loop never runs. The list count is rechecked every frame.
    /// </summary>
    IEnumerator EnemyLevelRandEvent()
    {
        while (mapLevelData.LevelRandEvents.Count > 0)
        {
            this.levelRandEventTime += Time.deltaTime;
            float randTime = mapLevelData.RandEventInterval;
            if (levelRandEventTime >= randTime)
            {
                float tipDuration = 3;
                int randIndex = UnityEngine.Random.Range(0, mapLevelData.LevelRandEvents.Count);
                var randEvent = mapLevelData.LevelRandEvents[randIndex];
                UISingleton<MapLevelEventTips>.Instance.Show(randEvent.EventTip, true);
                yield return new WaitForSeconds(tipDuration); //间隔 
                // Setting the timer to the tip duration counts the 3 second wait toward the next
                // interval, so with an interval of 60 the tips appear every 60 seconds rather than
                // every 63.
                levelRandEventTime = tipDuration; // 防止随机中断事件
                // Continuous, Earthquake and FireTrail unfold over time as separate coroutines, so
                // this scheduler goes on counting while they run; the other types finish within
                // this frame.
                switch (randEvent.Type)
                {
                    case LevelEventType.Directional:
                        LevelEvnetDirectional(randEvent);
                        break;
                    case LevelEventType.Surround:
                        LevelEvnetSurround(randEvent);
                        break;
                    case LevelEventType.Continuous:
                        StartCoroutine(LevelEvnetContinuous(randEvent));
                        break;
                    case LevelEventType.Elite:
                        LevelEvnetElite(randEvent);
                        break;
                    case LevelEventType.Boss:
                        LevelEvnetBoss(randEvent);
                        break;
                    case LevelEventType.Earthquake:
                        StartCoroutine(LevelEvnetEarthquake(randEvent));
                        break;
                    case LevelEventType.HeavyFog:
                        LevelEvnetHeavyFog(randEvent);
                        break;
                    case LevelEventType.FireTrail:
                        StartCoroutine(LevelEvnetFireTrail(randEvent));
                        break;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Splits [0, 100) into a gold band, then a purple band, then green. Example: gold 20 and
    /// purple 50 give gold below 20, purple from 20 to 70, and green from 70 up.
    /// </summary>
    public int GetDropGem()
    {
        float rand = UnityEngine.Random.Range(0f, 100f); // 0~100

        // 黄色判定
        if (rand < goldChance)
            return 2; // 黄

        // 紫色判定（紫色区间 = purpleChance）
        if (rand < goldChance + purpleChance)
            return 1; // 紫

        return 0; // 绿
    }


    /// <summary>
    /// The timer check runs first and adds to spawnBudget on every call, so the budget keeps
    /// growing while the cap or the frame-time check blocks spawning.
    /// </summary>
    bool CanSpawn()
    {
        if (!SpawnTimerReady())
            return false;

        if (IsMonsterCapReached())
            return false;

        if (!PerformanceSafe())
            return false;

        return true;
    }

    bool SpawnTimerReady()
    {
        // Example: spawnCount 6 at 60 frames per second adds 0.1 per frame, so the budget crosses
        // 1 after about ten frames.
        spawnBudget += spawnCount * Time.deltaTime;
        return spawnBudget >= 1f;
    }

    bool IsMonsterCapReached()
    {
        return ScenePlayerData.enemies.Count >= maxEnemyCount;
    }

    bool PerformanceSafe()
    {
        // A frame under 0.05 seconds means faster than 20 frames per second; slower frames skip
        // common spawns.
        return Time.deltaTime < 0.05f;
    }

    void UpdateLogicData()
    {
        // Everything below derives from the game timer alone, so the same timer value always gives
        // the same difficulty, wave and caps.
        float t = gameTimerCount;

        //  热身系数 (0 → 1)
        float warmupFactor = t < warmupDuration ? Mathf.Lerp(0.2f, 1f, t / warmupDuration) : 1f;

        //  难度等级
        float intervalTime = (float)difficultyLevelIntervalSeconds;

        // Before the completion time, difficulty rises every difficultyLevelIntervalSeconds; after
        // it, the level reached at completion is kept and the extra interval takes over. Example:
        // completion 600, interval 120, extra interval 60, t 750 gives 5 + floor(150 / 60) = 7.
        if (t <= mapLevelData.CompletionTime)
        {
            difficultyLevel = Mathf.FloorToInt(t / intervalTime);
        }
        else
        {
            int ceiliLevel = Mathf.FloorToInt(mapLevelData.CompletionTime / (float)difficultyLevelIntervalSeconds);
            int extraAwakeningLevel =
                Mathf.FloorToInt((t - mapLevelData.CompletionTime) /
                                 (float)difficultyLevelIntervalSecondsEx);
            difficultyLevel = ceiliLevel + extraAwakeningLevel;
        }

        //  波动 (-1 → 1)
        wave = Mathf.Sin(t / waveDuration * Mathf.PI * 2f);
        // At wave 1 this is 1.3, at -1 it is 0.7, and at 0 it is 1.0.
        waveMultiplier = Mathf.Lerp(0.7f, 1.3f, (wave + 1f) * 0.5f);


        //  场景怪物数量限制
        maxEnemyCount = baseCap + difficultyLevel * capGrowth;
        // Example: baseCap 80, capGrowth 20, difficulty 3 gives 140; the clamp caps it at 500.
        maxEnemyCount = Mathf.Min(maxEnemyCount, 500);


        //  每秒刷怪数量
        spawnCount = (int)((baseSpawn + difficultyLevel * spawnGrowth * waveMultiplier) * warmupFactor);
        // The cast truncates toward zero. Example: baseSpawn 3, difficulty 3, growth 0.8, wave
        // multiplier 1.3, warmup done gives 3 + 3.12 = 6.12, so 6; early warmup can bring it below
        // 1, which the Max turns back into 1.
        spawnCount = Mathf.Max(1, spawnCount);


        // A wave index changes once per full sine cycle, at the point where the sine crosses zero
        // rising, so each cycle's single peak window comes after the tank and ranged flags are
        // reset.
        int newWaveIndex = Mathf.FloorToInt(t / waveDuration);
        if (newWaveIndex != currentWaveIndex)
        {
            OnWaveChange();
            currentWaveIndex = newWaveIndex;
        }


        ///怪物属性
        float statBase = 1f + difficultyLevel * statGrowth;
        float waveStatBlend = Mathf.Lerp(0.9f, 1.15f, (wave + 1f) * 0.5f);
        // Example: difficulty 3 with statGrowth 0.4 gives a base of 2.2, and at the top of the
        // wave the blend of 1.15 raises it to 2.53.
        statMultiplier = statBase * waveStatBlend;


        //  精英怪上限
        eliteMaxAlive = mapLevelData.EliteMaxAlive + difficultyLevel / eliteCapIncreaseInterval;
        // Integer division adds one slot per full interval. Example: base 1, difficulty 13,
        // interval 6 gives 1 + 2 = 3.
        tankMaxAlive = mapLevelData.TankMaxAlive + difficultyLevel / tankCapIncreaseInterval;
        rangeMaxAlive = mapLevelData.RangeMaxAlive + difficultyLevel / rangeCapIncreaseInterval;
        UpdateWavePeakState();
    }

    /// <summary>
    /// Detects the rising edge of a wave peak and then resets the per-peak elite count and lets the
    /// first elite spawn at once.
    /// </summary>
    void UpdateWavePeakState()
    {
        bool inWavePeakNow = IsWavePeak;

        if (inWavePeakNow && !wasInWavePeak)
        {
            eliteSpawnedCountThisPeak = 0;
            nextEliteSpawnTime = Time.time;
        }

        wasInWavePeak = inWavePeakNow;
    }

    /// <summary>
    /// Lets TrySpawnTank and TrySpawnRange each run once more in the coming wave cycle.
    /// </summary>
    void OnWaveChange()
    {
        this.tankSpawnedThisWave = false;
        this.rangeSpawnedThisWave = false;
    }

    private bool isStartLevel = false;
    private float levelRandEventTime;
    private float levelEventContinueTime;
    private float levelEventContinueIntervalTime;

    private float gameTimerCount;

    /// <summary>
    /// Order matters: UpdateLogicData must run before the spawn checks, because caps, rates and the
    /// peak state they read are recomputed there.
    /// </summary>
    void Update()
    {
        if (!isStartLevel)
            return;

        gameTimerCount += Time.deltaTime;
        UpdateLogicData();

        // CanSpawn is evaluated before the time check, so the budget grows every frame even while
        // nextSpawnTime is in the future.
        if (CanSpawn() && Time.time >= nextSpawnTime)
        {
            // 剩余怪物比例 0~1
            float remainRatio = 1f - (float)ScenePlayerData.enemies.Count / maxEnemyCount;

            // 剩余越少，spawnInterval 越小（刷得越快）
            float spawnInterval = Mathf.Lerp(0.5f, 0.05f, remainRatio);
            // Fewer living enemies give a shorter interval. Example: cap 140 with 35 alive gives a
            // ratio of 0.75 and an interval of 0.5 - 0.45 * 0.75 = 0.1625 seconds.
            nextSpawnTime = Time.time + spawnInterval;
            spawnBudget -= 1f;

            //暂时限制一次刷怪数量
            int maxPicCount = 3;
            // Each pass spawns up to three enemies but takes only 1 from the budget.
            int realCount = Mathf.Min(spawnCount, maxPicCount);
            
            for (int i = 0; i < realCount; i++)
            {
                Vector3 pos = GetCurSpawnEnemyPos(spawnRadius);
                var enemyIds = mapLevelData.CommonEnemyIds;
                // Picks a common enemy id uniformly from the level's list.
                EnemyCreate.CreateEnemy(enemyIds[UnityEngine.Random.Range(0, enemyIds.Count)], pos, this.statMultiplier);
            }
        }

        TrySpawnElite();
        TrySpawnTank();
        TrySpawnRange();
    }


    /// <summary>
    /// Runs at most once per wave cycle during the peak and tops up ranged enemies to the cap.
    /// Example: cap 2 with 1 alive spawns 1.
    /// </summary>
    void TrySpawnRange()
    {
        if (rangeSpawnedThisWave)
            return;
        if (!IsWavePeak)
            return;
        if (curRanges.Count >= rangeMaxAlive)
            return;

        int realCount = rangeMaxAlive - curRanges.Count;
        for (int i = 0; i < realCount; i++)
        {
            Vector3 pos = GetCurSpawnEnemyPos(spawnRadius);
            var enemyIds = mapLevelData.RangeEnemyIds;
            EnemyManager enemy = EnemyCreate.CreateEnemy(enemyIds[UnityEngine.Random.Range(0, enemyIds.Count)], pos,
                statMultiplier);
            curRanges.Add(enemy.gameObject);
        }

        rangeSpawnedThisWave = true;
    }

    /// <summary>
    /// Spawns one elite every eliteSpawnInterval during a peak until eliteMaxAlive have spawned in
    /// that peak. With a peak of about 13.3 seconds and an interval of 5, at most three fit: at the
    /// start, after 5 and after 10 seconds.
    /// </summary>
    void TrySpawnElite()
    {
        if (gameTimerCount < eliteTankGraceDuration)
        {
            return;
        }
        // 不是波峰 → 不刷精英
        if (!IsWavePeak)
            return;

        // 当前波峰已经刷满精英 → 不刷
        if (eliteSpawnedCountThisPeak >= eliteMaxAlive)
            return;

        // 没到下一只精英的刷怪时间
        if (Time.time < nextEliteSpawnTime)
            return;


        // 开始刷精英
        Vector3 spawnPos = GetCurSpawnEnemyPos(spawnRadius);
        // Vector3.zero is the failure result of GetCurSpawnEnemyPos; returning without moving
        // nextEliteSpawnTime makes the next frame try again.
        if (spawnPos == Vector3.zero)
            return;

        // GetWeightedRandomId favors earlier ids in the list.
        EnemyManager enemy = EnemyCreate.CreateEnemy(GetWeightedRandomId(mapLevelData.EliteEnemyIds), spawnPos,
            statMultiplier);

        curElites.Add(enemy.gameObject);
        eliteSpawnedCountThisPeak++;
        nextEliteSpawnTime = Time.time + eliteSpawnInterval;
    }

    /// <summary>
    /// Same once-per-cycle top-up as TrySpawnRange, plus the opening grace period.
    /// </summary>
    void TrySpawnTank()
    {
        if (gameTimerCount < eliteTankGraceDuration)
        {
            return;
        }

        if (tankSpawnedThisWave)
            return;

        if (!IsWavePeak)
            return;

        if (curTanks.Count >= tankMaxAlive)
            return;

        int realCount = tankMaxAlive - curTanks.Count;
        for (int i = 0; i < realCount; i++)
        {
            Vector3 pos = GetCurSpawnEnemyPos(spawnRadius);
            var enemyIds = mapLevelData.TankEnemyIds;
            EnemyManager enemy = EnemyCreate.CreateEnemy(enemyIds[UnityEngine.Random.Range(0, enemyIds.Count)], pos,
                statMultiplier);
            curTanks.Add(enemy.gameObject);
        }

        tankSpawnedThisWave = true;
    }


    public Vector3 GetCurSpawnEnemyPos(float radius)
    {
        // Randomizing the radius from 95 to 115 percent keeps spawns from lining up on one circle.
        radius = UnityEngine.Random.Range(radius * 0.95f, radius * 1.15f);
        int maxTries = 10; // 最多尝试次数

        // The move direction is read once, so every retry uses the same heading.
        Vector2 moveDir = Singleton<PlayerManager>.Instance.GetCurMoveDirection();

        for (int i = 0; i < maxTries; i++)
        {
            Vector3 pos = Vector3.zero;

            // 如果玩家静止 → 随机生成在玩家周围任意方向
            if (moveDir.sqrMagnitude <= 0.01f)
            {
                Vector2 randomDir = UnityEngine.Random.insideUnitCircle.normalized * radius;
                pos = Singleton<PlayerManager>.Instance.transform.position + new Vector3(randomDir.x, randomDir.y, 0);
            }
            else
            {
                // 玩家移动中 → 在移动方向 ±135° 范围内生成
                float playerAngle = Mathf.Atan2(moveDir.y, moveDir.x);

                // 随机偏移：-135° 到 +135°，排除背后 90°
                float offset = UnityEngine.Random.Range(-135f, 135f) * Mathf.Deg2Rad;

                // The offset spans 270 degrees around the heading, which leaves a 90 degree arc
                // behind the player where nothing spawns.
                float finalAngle = playerAngle + offset;

                Vector3 dir = new Vector3(Mathf.Cos(finalAngle), Mathf.Sin(finalAngle), 0);
                pos = Singleton<PlayerManager>.Instance.transform.position + dir * radius;
            }


            // 障碍物检测
            if (!AppData.IsPositionBlocked(pos))
                return pos;
        }

        // Returned after ten blocked tries; callers that need to detect failure must compare the
        // result with Vector3.zero.
        return Vector3.zero;
    }


    /// <summary>
    /// Places 400 warnings at random points within half a screen width of the player's center, in
    /// batches of ten. After 0.83 each warning turns into a thorn dealing 15 damage and goes back
    /// to the pool.
    /// </summary>
    IEnumerator LevelEvnetEarthquake(LevelEvent levelEvent)
    {
        float duration = levelEvent.Duration;
        // 屏幕全屏生成荆棘
        // 屏幕宽高（考虑你相机大小）
        float radius = AppData.GetScreenWidth() / 2;

        int fullScreenThornNum = 400; // 屏幕荆棘数量
        int waitCount = 0;

        for (int i = 0; i < fullScreenThornNum; i++)
        {
            Vector2 rand = UnityEngine.Random.insideUnitCircle * radius;
            Vector3 point = Singleton<PlayerManager>.Instance.center.position +
                            new Vector3(rand.x, rand.y, 0);

            GameObject warning = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Skill_Warning_0);
            warning.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            warning.transform.localScale = Vector3.one * 0.37f * 0.15f * 2f;
            warning.transform.position = point;


            // The point and warning are declared inside the loop body, so each callback captures
            // its own pair.
            warning.GetComponent<BossSkillWarning>().StartWaring(0.83f, () =>
            {
                GameObject thorn = SpawnThorn(point, Quaternion.Euler(0, 0, 0), -1);
                thorn.AddComponent<MapEventHurtCollision>().damage = 15;
                UISingleton<EffectPool>.Instance.ReturnToPool(warning, EffectType.Skill_Warning_0);
            });

            waitCount++;
            if (waitCount == 10)
            {
                waitCount = 0;
                // 400 / 10 is integer division giving 40 batches. Example: a duration of 20 waits
                // 0.5 seconds after each batch, so the field fills over about 20 seconds.
                yield return new WaitForSeconds(duration / (fullScreenThornNum / 10));
            }
        }
    }

    /// <summary>
    /// Places four fog effects on the main canvas at four corner offsets around its anchor; the
    /// duration is passed to the pool, which presumably uses it for each fog's lifetime.
    /// </summary>
    void LevelEvnetHeavyFog(LevelEvent levelEvent)
    {
        float duration = levelEvent.Duration;
        float w = 216;
        float h = 128;

        List<Vector2> anchs = new List<Vector2>();
        anchs.Add(new Vector2(-w, -h));
        anchs.Add(new Vector2(w,
            -h));
        anchs.Add(new Vector2(-w,
            h));
        anchs.Add(new Vector2(w,
            h));
        foreach (var anch in anchs)
        {
            GameObject fogRoot = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Map_Fog_Effect, duration);
            fogRoot.transform.parent = UISingleton<GameManager>.Instance.mainCanvas;
            fogRoot.transform.localScale = Vector3.one * 36;
            fogRoot.GetComponent<RectTransform>().anchoredPosition = anch;
        }
    }


    IEnumerator LevelEvnetFireTrail(LevelEvent levelEvent)
    {
        float duration = levelEvent.Duration;

        // Runs once per second while the counter is below the duration, so a duration of 5.5 gives
        // six fire patches.
        for (int time = 0; time < duration; time++)
        {
            GameObject warning = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Skill_Warning_0);
            warning.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            warning.transform.localScale = Vector3.one * 0.17f;
            // The warning marks where the player stands now, so the fire lands on the path the
            // player has already walked.
            warning.transform.position = Singleton<PlayerManager>.Instance.transform.position;


            warning.GetComponent<BossSkillWarning>().StartWaring(0.83f, () =>
            {
                GameObject effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Map_Fire_Effect, 0.9f);

                effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
                effect.transform.position = warning.transform.position;
                // GetOrAddComponent reuses the collision component if the pooled effect already
                // has one, then sets its damage to 8.
                effect.GetOrAddComponent<MapEventHurtCollision>().damage = 8;
                UISingleton<EffectPool>.Instance.ReturnToPool(warning, EffectType.Skill_Warning_0);
            });

            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Uses a random thorn prefab unless index names one; -1 means random. Prefabs 0 and 2 get
    /// small horizontal offsets.
    /// </summary>
    GameObject SpawnThorn(Vector3 pos, Quaternion rot, int index = -1)
    {
        List<EffectType> effectPrefabList = new List<EffectType>
        {
            EffectType.ThornPrefabs_0,
            EffectType.ThornPrefabs_1,
            EffectType.ThornPrefabs_2,
        };

        int randIndex = UnityEngine.Random.Range(0, effectPrefabList.Count);
        if (index != -1)
            randIndex = index;
        GameObject effect =
            UISingleton<EffectPool>.Instance.SpawnEffect(effectPrefabList[randIndex], 0.8f);

        effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        Vector3 offset = Vector3.zero;
        if (randIndex == 0)
        {
            offset = new Vector3(-0.156f, 0, 0);
        }

        if (randIndex == 2)
        {
            offset = new Vector3(-0.05f, 0, 0);
        }

        effect.transform.position = pos + offset;

        // The sound plays once per thorn, so an earthquake plays it up to 400 times.
        AudioManager.Instance.PlaySound(AudioHash.Thorn);
        return effect;
    }


    /// <summary>
    /// Spawns a pack of enemies just outside the screen diagonally from the player, all sent toward
    /// where the player stood when the event fired.
    /// </summary>
    void LevelEvnetDirectional(LevelEvent levelEvent)
    {
        float curScreenWith = AppData.GetScreenWidth();
        float screenWidth = curScreenWith; // 屏幕总宽
        float screenHeight = curScreenWith; // 屏幕总高

        float halfW = screenWidth / 2f;
        float halfH = screenHeight / 2f;

        // CrossDistance：屏幕对角线一半 + 0.3
        float crossDistance = Mathf.Sqrt(curScreenWith * curScreenWith + screenHeight * screenHeight) / 2f + 0.3f;

        // 左上角，右上角，左下角，右下角
        Vector3[] candidateDirs = new Vector3[]
        {
            new Vector3(-halfW, halfH, 0).normalized, // 左上
            new Vector3(halfW, halfH, 0).normalized, // 右上
            new Vector3(-halfW, -halfH, 0).normalized, // 左下
            new Vector3(halfW, -halfH, 0).normalized // 右下
        };

        // 随机选一个方向
        int index = UnityEngine.Random.Range(0, candidateDirs.Length);
        Vector3 randomDir = candidateDirs[index];

        // 怪物初始出生坐标–不能在屏幕内
        Vector3 startPos = Singleton<PlayerManager>.Instance.transform.position + randomDir * crossDistance;

        // 生成批量怪物坐标（椭圆带边界检测）
        List<Vector2> points = GetDirectionalPointsEllipticalAutoExpand(
            startPos,
            randomDir,
            levelEvent.SpawnCount,
            horizontalRadius: 1f,
            verticalRadius: 0.5f,
            scatterAmount: 0.05f,
            minDistance: 0.1f,
            maxTries: 20,
            expandStep: 0.2f
        );

        // 实例化怪物
        Vector3 dirValue = (Singleton<PlayerManager>.Instance.transform.position - startPos);

        for (int i = 0; i < points.Count; i++)
        {
            EnemyDirectional enemy =
                EnemyCreate.CreateEnemy<EnemyDirectional>(levelEvent.EnemyIds[0], points[i], statMultiplier);
            enemy.duration = levelEvent.Duration;
            enemy.direction = dirValue;
        }
    }


    /// <summary>
    /// Spawns SpawnCount enemies on a ring half a screen width plus 0.5 from the player.
    /// Wall-crossing enemies may land on blocked points; other enemies skip blocked points, so
    /// fewer may appear. These calls omit the stat multiplier.
    /// </summary>
    void LevelEvnetSurround(LevelEvent levelEvent)
    {
        float curScreenWith = AppData.GetScreenWidth() / 2;
        List<Vector3> posList =
            AppData.GetCirclePoints(levelEvent.SpawnCount, curScreenWith + 0.5f,
                Singleton<PlayerManager>.Instance.transform.position);
        for (int index = 0; index < posList.Count; index++)
        {
            Vector3 pos = posList[index];
            int enemyId = levelEvent.EnemyIds[0];
            if (Singleton<DataSource>.Instance.enemiesDatabase.GetData(enemyId).CanCrossWall)
            {
                EnemyCreate.CreateEnemy(enemyId, pos);
            }
            else
            {
                if (!AppData.IsPositionBlocked(pos))
                    EnemyCreate.CreateEnemy(enemyId, pos);
            }
        }
    }

    /// <summary>
    /// Spawns a burst every SpawnInterval seconds for Duration seconds, counted in whole-second
    /// steps. Example: Duration 10 and interval 3 spawn bursts at 0, 3, 6 and 9 seconds.
    /// </summary>
    IEnumerator LevelEvnetContinuous(LevelEvent levelEvent)
    {
        float halfHeight = AppData.GetScreenHeight() / 2;

        levelEventContinueTime = 0;
        levelEventContinueIntervalTime = 0;
        while (levelEventContinueTime < levelEvent.Duration)
        {
            if (levelEventContinueIntervalTime <= 0)
            {
                for (int i = 0; i < levelEvent.SpawnCount; i++)
                {
                    float level = halfHeight + 1.5f;
                    // Each enemy gets up to ten tries on a ring just past half the screen height
                    // with 0.3 of jitter; if all are blocked that enemy is skipped.
                    for (int j = 0; j < 10; j++)
                    {
                        Vector2 dir = UnityEngine.Random.insideUnitCircle.normalized * level
                                      + UnityEngine.Random.insideUnitCircle * 0.3f;
                        Vector3 pos = Singleton<PlayerManager>.Instance.transform.position +
                                      new Vector3(dir.x, dir.y, 0);

                        if (!AppData.IsPositionBlocked(pos))
                        {
                            EnemyCreate.CreateEnemy(levelEvent.EnemyIds[0], pos, statMultiplier);
                            break;
                        }
                    }
                }

                levelEventContinueIntervalTime = levelEvent.SpawnInterval;
            }

            yield return new WaitForSeconds(1);
            levelEventContinueTime += 1;
            levelEventContinueIntervalTime -= 1;
        }
    }


    /// <summary>
    /// Spawns SpawnCount enemies on a ring at half the screen height, each with a random id from
    /// the event's list, with up to ten tries apiece.
    /// </summary>
    void LevelEvnetElite(LevelEvent levelEvent)
    {
        float halfHeight = AppData.GetScreenHeight() / 2;
        for (int m = 0; m < levelEvent.SpawnCount; m++)
        {
            float level = halfHeight;
            for (int j = 0; j < 10; j++)
            {
                Vector2 dir = UnityEngine.Random.insideUnitCircle.normalized * level
                              + UnityEngine.Random.insideUnitCircle * 0.3f;
                Vector3 pos = Singleton<PlayerManager>.Instance.transform.position +
                              new Vector3(dir.x, dir.y, 0);

                if (!AppData.IsPositionBlocked(pos))

                {
                    int rand = UnityEngine.Random.Range(0, levelEvent.EnemyIds.Count);
                    EnemyCreate.CreateEnemy(levelEvent.EnemyIds[rand], pos, statMultiplier);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Spawns a single enemy from the first id at half the screen height, with up to ten tries; if
    /// all are blocked, no boss appears. No stat multiplier is passed.
    /// </summary>
    void LevelEvnetBoss(LevelEvent levelEvent)
    {
        float halfHeight = AppData.GetScreenHeight() / 2;
        for (int j = 0; j < 10; j++)
        {
            Vector2 dir = UnityEngine.Random.insideUnitCircle.normalized * halfHeight
                          + UnityEngine.Random.insideUnitCircle * 0.3f;
            Vector3 pos = Singleton<PlayerManager>.Instance.transform.position +
                          new Vector3(dir.x, dir.y, 0);

            if (!AppData.IsPositionBlocked(pos))

            {
                EnemyCreate.CreateEnemy(levelEvent.EnemyIds[0], pos);
                return;
            }
        }
    }

    /// <summary>
    /// Places count points inside an ellipse centered on pos with its horizontal axis turned along
    /// dir, each at least minDistance from the others. If any point fails maxTries times, all
    /// points are thrown away and the ellipse grows by expandStep, keeping its aspect ratio. The
    /// loop repeats until every point fits; a count of 0 returns an empty list at once.
    /// </summary>
    List<Vector2> GetDirectionalPointsEllipticalAutoExpand(
        Vector2 pos, Vector2 dir, int count, float horizontalRadius = 1f, float verticalRadius = 0.5f,
        float scatterAmount = 0.05f, float minDistance = 0.1f, int maxTries = 20, float expandStep = 0.2f
    )
    {
        List<Vector2> points = new List<Vector2>();
        dir = dir.normalized;
        Quaternion rotation = Quaternion.FromToRotation(Vector2.right, dir);

        float curHorizontal = horizontalRadius;
        float curVertical = verticalRadius;

        while (true)
        {
            points.Clear();
            bool success = true;

            for (int i = 0; i < count; i++)
            {
                Vector2 attempt = Vector2.zero;
                bool foundSpot = false;

                // 尝试当前半径下摆放
                for (int t = 0; t < maxTries; t++)
                {
                    float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2);
                    // Taking the square root of a uniform value spreads the points evenly over the
                    // area instead of bunching them at the center.
                    float r = Mathf.Sqrt(UnityEngine.Random.value);
                    float x = Mathf.Cos(angle) * curHorizontal * r;
                    float y = Mathf.Sin(angle) * curVertical * r;

                    attempt = new Vector2(x, y) + UnityEngine.Random.insideUnitCircle * scatterAmount;
                    attempt = rotation * new Vector3(attempt.x, attempt.y, 0) + (Vector3)pos;

                    foundSpot = true;

                    foreach (var p in points)
                    {
                        if (Vector2.Distance(p, attempt) < minDistance)
                        {
                            foundSpot = false;
                            break;
                        }
                    }


                    if (foundSpot)
                        break;
                }

                if (foundSpot)
                    points.Add(attempt);
                else
                {
                    success = false;
                    break;
                }
            }

            if (success)
                break;
            else
            {
                // 增大椭圆再尝试
                curHorizontal += expandStep;
                // Scaling by the radius ratio keeps the shape; with radii 1 and 0.5, the vertical
                // radius grows by 0.1 for each 0.2 of horizontal growth.
                curVertical += expandStep * (verticalRadius / horizontalRadius);
            }
        }

        return points;
    }

    /// <summary>
    /// Gives the ids falling weights n, n-1, ..., 1 by list position. Example: with three ids the
    /// total is 6, and draws 1 to 3 pick the first (50 percent), 4 to 5 the second, and 6 the
    /// third.
    /// </summary>
    public int GetWeightedRandomId(List<int> idList)
    {
        if (idList == null || idList.Count == 0)
            return -1;

        if (idList.Count == 1)
            return idList[0];

        int n = idList.Count;

        // 如果 n = 3，权重为 3,2,1
        // 最大总权重 = n*(n+1)/2
        int maxWeightSum = n * (n + 1) / 2;

        // 随机选一个总权重值
        int randValue = UnityEngine.Random.Range(1, maxWeightSum + 1);

        // 逐步减去权重，找到落在哪个区间
        int accum = 0;

        for (int i = 0; i < n; i++)
        {
            // 当前元素权重
            int weight = n - i;

            accum += weight;
            if (randValue <= accum)
            {
                return idList[i];
            }
        }

        return idList[0]; // fallback（理论不会走到这里）
    }
}
