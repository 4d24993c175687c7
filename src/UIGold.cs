/*
 * Drives the in-run HUD: currency counters, the level countdown and used/total counts for four
 * building types. OnEnable subscribes the handlers to EventBus and OnDisable removes them. Start
 * then fires every currency event once so the texts fill in, and each handler shows
 * ScenePlayerData values in battle and saveData values outside it. Awake seeds the countdown from
 * the level's CompletionTime. In battle, SecondUpdate ticks once a second, counting down to zero
 * and then counting overtime upward, and GetFightTime turns the counter back into elapsed seconds.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class UIGold : MonoBehaviour
{
    /// <summary>
    /// Index 1 is the colour used once the countdown reaches zero, so the list needs at least two
    /// entries.
    /// </summary>
    [SerializeField] private List<Color> timerColors = new List<Color>();
    [SerializeField] private TextMeshProUGUI txtTimer;
    [SerializeField] private TextMeshProUGUI txtGold;
    [SerializeField] private TextMeshProUGUI txtSoulThread;
    [SerializeField] private TextMeshProUGUI txtSoulIngot;
    [SerializeField] private TextMeshProUGUI txtSoulDust;
    [SerializeField] private TextMeshProUGUI txtCrystal;

    [SerializeField] private TextMeshProUGUI txtBuilding2;
    [SerializeField] private TextMeshProUGUI txtBuilding3;
    [SerializeField] private TextMeshProUGUI txtBuilding7;
    [SerializeField] private TextMeshProUGUI txtBuilding11;
    
    /// <summary>
    /// Seconds left while counting down, then overtime seconds counted up from zero. With
    /// completionTime 180, 30 ticks in it is 150 and GetFightTime gives 30; 5 ticks into overtime
    /// it is 5 and GetFightTime gives 185.
    /// </summary>
    private float levelTimerCount;
    /// <summary>
    /// Level length in seconds; replaced by the guide time while the first guide is unfinished.
    /// </summary>
    private int completionTime;

    /// <summary>
    /// Public switch read by SecondUpdate: true makes each tick count overtime up instead of
    /// counting down.
    /// </summary>
    public bool isGameTimeStopped;

    private void Awake()
    {
        MapLevelData mapLevelData = Singleton<DataSource>.Instance.mapLevelDatabase.GetData(AppData.curMapLevel, AppData.curMapLevelDifficulty);
        completionTime = mapLevelData.CompletionTime;
        // Seeded in Awake so the counter holds the full time before Start begins ticking.
        levelTimerCount = completionTime;
    }

    private void Start()
    {
        MapLevelData mapLevelData = Singleton<DataSource>.Instance.mapLevelDatabase.GetData(AppData.curMapLevel, AppData.curMapLevelDifficulty);
        // The timer is hidden on gift levels and outside battle; the building counters below are
        // hidden only for gift levels in battle.
        if (mapLevelData.IsGiftLevel || !AppData.isInBattle)
        {
            txtTimer.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            txtTimer.transform.parent.gameObject.SetActive(true);
        }

        if (AppData.isInBattle)
        {
            // The tick loop starts only in battle, so outside battle the timer never changes.
            StartCoroutine(SecondUpdate());
        }

        
        //刷新一下货币
        EventBus.GoldChanged();
        EventBus.CrystalChanged();
        EventBus.SoulDustChanged();
        EventBus.SoulIngotChanged();
        EventBus.SoulThreadChanged();
     
       //开场建立初始化
        if (AppData.isInBattle)
        {
            if (mapLevelData.IsGiftLevel)
            {
                txtBuilding2.transform.parent.gameObject.SetActive(false);
                txtBuilding3.transform.parent.gameObject.SetActive(false);
                txtBuilding7.transform.parent.gameObject.SetActive(false);
                txtBuilding11.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                StartCoroutine(DelayRefreshBuilding());
            }
        }
    }

    IEnumerator DelayRefreshBuilding()
    {
        // Waits 0.3 s of scaled time, then raises BuildingUseChanged, which reaches
        // OnBuildingUseChange through the subscription.
        yield return new WaitForSeconds(0.3f);
        EventBus.BuildingUseChanged();
    }

    private void OnEnable()
    {
        EventBus.AddGoldChangeEvent(OnGoldChange);
        EventBus.AddSoulDustChangeEvent(OnSoulDustChange);
        EventBus.AddSoulIngotChangeEvent(OnSoulIngotChange);
        EventBus.AddSoulThreadChangeEvent(OnSoulThreadChange);
        EventBus.AddCrystalChangeEvent(OnCrustalChange);
        EventBus.AddBuildingUseChangeEvent(OnBuildingUseChange);
    }

    private void OnDisable()
    {
        EventBus.RemoveGoldChangeEvent(OnGoldChange);
        EventBus.RemoveSoulDustChangeEvent(OnSoulDustChange);
        EventBus.RemoveSoulIngotChangeEvent(OnSoulIngotChange);
        EventBus.RemoveSoulThreadChangeEvent(OnSoulThreadChange);
        EventBus.RemoveCrystalChangeEvent(OnCrustalChange);
        EventBus.RemoveBuildingUseChangeEvent(OnBuildingUseChange);
    }

    public void OnBuildingUseChange()
    {
        // Shows used/total for building ids 2, 3, 7 and 11, e.g. 1 used of 3 reads "1/3".
        txtBuilding2.text = UISingleton<GameManager>.Instance.mapManager.GetBuildingUseCount(2).ToString()+"/" + UISingleton<GameManager>.Instance.mapManager.GetBuildingTotalCount(2).ToString();
        txtBuilding3.text = UISingleton<GameManager>.Instance.mapManager.GetBuildingUseCount(3).ToString()+"/" +UISingleton<GameManager>.Instance.mapManager.GetBuildingTotalCount(3).ToString();
        txtBuilding7.text = UISingleton<GameManager>.Instance.mapManager.GetBuildingUseCount(7).ToString()+"/" +UISingleton<GameManager>.Instance.mapManager.GetBuildingTotalCount(7).ToString();
        txtBuilding11.text = UISingleton<GameManager>.Instance.mapManager.GetBuildingUseCount(11).ToString()+"/" +UISingleton<GameManager>.Instance.mapManager.GetBuildingTotalCount(11).ToString();
    }
    public void OnCrustalChange()
    {
        // Each currency handler shows the run's ScenePlayerData value in battle and the saved
        // total otherwise.
        txtCrystal.text = AppData.isInBattle ? ScenePlayerData.Crystal.ToString() : AppData.saveData.Crystal.ToString() ;
    }

    public void OnGoldChange()
    {
        long curGoldNum = AppData.isInBattle ? ScenePlayerData.goinNum : AppData.saveData.playerGold;
        txtGold.text = curGoldNum.ToString();
    }

    public void OnSoulDustChange()
    {
        txtSoulDust.text =  AppData.isInBattle ? ScenePlayerData.SoulDust.ToString() : AppData.saveData.SoulDust.ToString();
    }

    public void OnSoulThreadChange()
    {
        var curSoulThreadNum = AppData.isInBattle ? ScenePlayerData.SoulThread : AppData.saveData.SoulThread;
        txtSoulThread.text = curSoulThreadNum.ToString() ;
    }

    public void OnSoulIngotChange()
    {
      
        txtSoulIngot.text = AppData.isInBattle ? ScenePlayerData.SoulIngot.ToString() :  AppData.saveData.SoulIngot.ToString();
    }

    IEnumerator SecondUpdate()
    {
        while (true)
        {
            
            // WaitForSeconds uses scaled time, so ticks stop while Time.timeScale is zero.
            yield return new WaitForSeconds(1);

            if (!isGameTimeStopped)
            {
                //第一关引导 倒计时使用引导时间
                if (!AppData.saveData.isGuideFinish1)
                {
                    // While the first guide is unfinished, each tick resets both counters to the
                    // guide time, so the countdown, fightDuration and timer text stay unchanged.
                    levelTimerCount = UISingleton<GuideManager>.Instance.guideLevelTime;
                    completionTime = UISingleton<GuideManager>.Instance.guideLevelTime;
                }
                else
                {
                    levelTimerCount -= 1;
                    // Reaching zero clamps the counter, stops time both here and in
                    // ScenePlayerData and recolours the text; later ticks take the overtime
                    // branch.
                    if (levelTimerCount <= 0)
                    {
                        levelTimerCount = 0;
                        isGameTimeStopped = true;
                        ScenePlayerData.isGameTimeStopped = true;
                        txtTimer.color = timerColors[1];
                    }

                    txtTimer.text = FormatTime(levelTimerCount);
                    // fightDuration grows on every countdown tick, including the one that reaches
                    // zero.
                    ScenePlayerData.fightDuration += 1;
                    if (!ScenePlayerData.isStopTimer)
                    {
                        MapLevelData mapLevelData = AppData.GetCurLevelData();
                        // Progress is fightDuration over completionTime. It is skipped while
                        // ScenePlayerData.isStopTimer is set or on gift levels.
                        if (!mapLevelData.IsGiftLevel)
                        {
                            UISingleton<GameManager>.Instance.uIBattleProgress.SetProgress(ScenePlayerData.fightDuration /
                                                                                           completionTime);
                        }
                    }
                }
            }
            else
            {
                // Overtime: the counter rises from zero, so three ticks after time stops the text
                // reads 00:03.
                levelTimerCount += 1;
                txtTimer.text = FormatTime(levelTimerCount);

            }
        }
    }

    void Update()
    {
    }
    
    string FormatTime(float timeInSeconds)
    {
        // Rounds up before splitting, so 125.2 becomes 126 and formats as "02:06"; 100 minutes or
        // more print extra digits.
        timeInSeconds = Mathf.Ceil(timeInSeconds);
        int minutes = Mathf.FloorToInt(timeInSeconds / 60);
        int seconds = Mathf.FloorToInt(timeInSeconds % 60);
        return string.Format("{0:00}:{1:00}", minutes, seconds);
    }

    /// <summary>
    /// 获取战斗时间
    /// </summary>
    /// <returns></returns>
    public int GetFightTime()
    {
        // Elapsed seconds; after overtime starts levelTimerCount counts the extra seconds.
        return isGameTimeStopped ? (int)(completionTime + levelTimerCount) : (int)(completionTime - levelTimerCount);
    }
}
