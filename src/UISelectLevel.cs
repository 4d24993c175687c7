/*
 * Drives the level selection screen by keeping the chosen map (AppData.curMapIndex, 0 to 2), the
 * mode on that map and the level number (AppData.curMapLevel) in step, and by turning the
 * parameter components' summed values into a disease level for the left board. Start restores the
 * last played level, and SetMode, NextLevel and PreviousLevel move the selection and then rerun
 * the parameter, lock-icon and display refreshes. CheckDisease writes the disease level to
 * MapLevelStageConfig and AppData, and GameStart hands it to AppData.SetLevelInfo before loading
 * the game scene. Levels form seven-level chapters: positions 1-3 are map 0, 4-6 are map 1 and 7
 * is map 2.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UISelectLevel : UISingleton<UISelectLevel>
{
    [SerializeField]
    TextMeshProUGUI levelName;
    [SerializeField]
    UISelectLevelLeft leftBoard;

    [SerializeField]
    UISelectLevelBoard level_easy;
    [SerializeField]
    UISelectLevelBoard level_normal;
    [SerializeField]
    UISelectLevelBoard level_hard;

    [SerializeField]
    UISelectLevelParams[] level_params;

    [SerializeField]
    Image mask;
    [SerializeField]
    Image locked1;
    [SerializeField]
    Image locked2;
    [SerializeField]
    Image locked3;
    [SerializeField]
    Image locked4;
    [SerializeField]
    private Image board2;
    [SerializeField]
    private Image board3;
    [SerializeField]
    private TextMeshProUGUI demoText2;
    [SerializeField]
    private TextMeshProUGUI demoText3;

    /// <summary>
    /// Running total of the parameter components' mutation values, which CheckDisease maps onto the
    /// stage bands. When the total is rebuilt, each ParamSlotIndex is counted once.
    /// </summary>
    private int buffLevel;
    /// <summary>
    /// Result of the last CheckDisease; GameStart passes it to AppData.SetLevelInfo.
    /// </summary>
    private int diseaseLevel;
    /// <summary>
    /// Guards GameStart against re-entry while it runs; Enter is disabled at the same time.
    /// </summary>
    private bool isGameStarting=false;

    public int currentMode;

    [SerializeField]
    private GameObject TopObject;
    [SerializeField]
    private GameObject RewardObject;
    [SerializeField]
    private GameObject DiseaseObject;
    [SerializeField]
    private GameObject RewardInfomationObject;

    [SerializeField]
    private GameObject mapObject1;
    [SerializeField]
    private GameObject mapObject2;
    [SerializeField]
    private GameObject mapObject3;
    [SerializeField]
    private GameObject mapObject4;
    [SerializeField]
    private TextMeshProUGUI levelDesc;

    [SerializeField]
    Button Enter;

    /// <summary>
    /// Set by UpdateDiseaseUnlock. While false, CheckDisease forces disease level 0 whatever
    /// buffLevel holds.
    /// </summary>
    bool canSelectDisease = false;

    [SerializeField]
    private TextMeshProUGUI mapId1;
    [SerializeField]
    private TextMeshProUGUI mapId2;
    [SerializeField]
    private TextMeshProUGUI mapId3;

    /// <summary>
    /// Map index at which the current mode was last applied. SetMode compares against it, so a map
    /// change forces a full refresh even when the mode number stays the same.
    /// </summary>
    private int lastMapIndex = -1;

    private void Start()
    {
        // A missing or zero save value falls back to level 1, so the index math below never sees
        // level 0.
        int lastLevel = AppData.saveData.lastPlayLevel;
        if (lastLevel < 1) lastLevel = 1;

        // Mode comes from the level's position in its chapter. For example, level 5 gives
        // ((5-1)%7)%3 = 1, normal. For level 7, ((7-1)%7)%3 = 0.
        int modeFromLevel = GetModeByLevel(lastLevel);

        // Level 12 lands on map 1 with mode 1, and GetLevelByMapIndexAndMode(1, 1, 12) gives 12
        // back, so the derived pair points at the same level.
        AppData.curMapIndex = GetMapIndexByLevel(lastLevel);
        currentMode = modeFromLevel;
        AppData.curMapLevel = lastLevel;
        // Recording the map here lets a first SetMode call for the same map and mode return early.
        lastMapIndex = AppData.curMapIndex;

        level_easy.SetActive(currentMode == 0);
        level_normal.SetActive(currentMode == 1);
        level_hard.SetActive(currentMode == 2);

        SetLevelName();

        // Demo builds hide the second and third mode boards and show their demo text instead;
        // SetMode likewise refuses any mode but 0.
        if (AppData.isDemo)
        {
            if (board2 != null) board2.gameObject.SetActive(false);
            if (board3 != null) board3.gameObject.SetActive(false);
            if (demoText2 != null) demoText2.gameObject.SetActive(true);
            if (demoText3 != null) demoText3.gameObject.SetActive(true);
        }
        else
        {
            if (board2 != null) board2.gameObject.SetActive(true);
            if (board3 != null) board3.gameObject.SetActive(true);
            if (demoText2 != null) demoText2.gameObject.SetActive(false);
            if (demoText3 != null) demoText3.gameObject.SetActive(false);
        }

        // Each parameter component loads its values for the restored level before the total below
        // is read from them.
        foreach (var param in GetAllLevelParamComponents())
        {
            if (param == null) continue;
            param.InitData(lastLevel);
        }

        buffLevel = 0;
        // GetComponentsInChildren can return several components that share a slot. HashSet.Add
        // returns false for a repeat, so each slot's value is added once: two components on slot 2
        // add only the first one's value.
        HashSet<int> countedIndexes = new HashSet<int>();
        foreach (var param in GetAllLevelParamComponents())
        {
            if (param == null) continue;
            if (!countedIndexes.Add(param.ParamSlotIndex)) continue;
            buffLevel += param.GetCurrentMutationValue();
        }

        // Lock icons must be set before CheckDisease, because UpdateMapIdTexts, run at its end,
        // skips any map id text that UpdateLockedIcons left hidden.
        UpdateLockedIcons();
        UpdateMapIndexDisplayObjects();
        // canSelectDisease has to be current before CheckDisease reads it; isInit = true is passed
        // on to the left board.
        UpdateDiseaseUnlock();
        CheckDisease(true);
    }

    private void Update()
    {

    }

    public void Close()
    {
        UISingleton<UIManager>.Instance.CloseTopUI();
    }

    /// <summary>
    /// Finds which level lists the current level (at difficulty 0) among its MapOpenLevels and
    /// shows that level's label appended to the needPassData prompt for two seconds. When there is
    /// no such entry, or no prompt under that key, it falls back to the other prompt key. If that
    /// prompt is missing too, nothing is shown.
    /// </summary>
    public void ShowUnlockTips()
    {
        string unlockTip = BuildUnlockTipsForLevel(AppData.curMapLevel, 0);

        if (string.IsNullOrEmpty(unlockTip))
        {
            var failData = Singleton<DataSource>.Instance.promptsDatabase.GetData("未解锁");
            if (failData != null)
            {
                InfoPromptManager.Instance.Show(failData.Content, 2f);
            }
            return;
        }

        var needPassData = Singleton<DataSource>.Instance.promptsDatabase.GetData("需通关");
        if (needPassData != null)
        {
            InfoPromptManager.Instance.Show(needPassData.Content + unlockTip, 2f);
            return;
        }

        var lockedFallbackData = Singleton<DataSource>.Instance.promptsDatabase.GetData("未解锁");
        if (lockedFallbackData != null)
        {
            InfoPromptManager.Instance.Show(lockedFallbackData.Content, 2f);
        }
    }

    /// <summary>
    /// Scans mapLevelDatabase in index order and returns the label of the first entry whose
    /// MapOpenLevels contains the target level and difficulty. Entries with null data or no open
    /// list are skipped, and no match or no database gives an empty string.
    /// </summary>
    private string BuildUnlockTipsForLevel(int targetLevel, int targetDifficulty)
    {
        var db = Singleton<DataSource>.Instance.mapLevelDatabase;
        if (db == null) return string.Empty;

        for (int i = 0; i < db.Count; i++)
        {
            var data = db.GetDataAt(i);
            if (data?.MapOpenLevels == null) continue;

            foreach (var unlockInfo in data.MapOpenLevels)
            {
                if (unlockInfo.Level == targetLevel && unlockInfo.DifficultyLevel == targetDifficulty)
                {
                    return FormatLevelUnlockTip(data.Level, data.DifficultyLevel);
                }
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Builds the map-mode-difficulty label that the map id texts also use. Level 5 at difficulty 3
    /// has map index 1, shown as 2, and mode 1, shown as rank 2, giving "2-L2-D3".
    /// </summary>
    private string FormatLevelUnlockTip(int levelId, int difficultyIndex)
    {
        int mapIndex = GetMapIndexByLevel(levelId);
        int modeRank = GetModeByLevel(levelId) + 1;
        return string.Format("{0}-L{1}-D{2}", mapIndex + 1, modeRank, difficultyIndex);
    }

    /// <summary>
    /// 开始游戏
    /// </summary>
    public void GameStart()
    {
        // Blocks a second press while this call runs; both early returns below reset the flag and
        // re-enable Enter.
        if (isGameStarting) return;
        isGameStarting = true;
        if (Enter != null)
        {
            Enter.interactable = false;
        }

        // curMapLevel is 1-based and levelRecords is 0-based, so level 1 reads record 0. An index
        // outside the records is treated like a locked level.
        int levelIndex = AppData.curMapLevel - 1;
        if (levelIndex < 0 || levelIndex >= AppData.saveData.levelRecords.Count)
        {
            ShowUnlockTips();
            isGameStarting = false;
            Enter.interactable = true;
            return;
        }

        if (!AppData.saveData.levelRecords[levelIndex].unlocked)
        {
            ShowUnlockTips();
            isGameStarting = false;
            Enter.interactable = true;
            return;
        }
       ShopSellBagGrid.Instance.ClearBag();
       TempBagGrid.Instance.ClearBag();
        // The selected level and the disease level from the last CheckDisease become the level
        // info for the game scene.
        AppData.SetLevelInfo(AppData.curMapLevel, diseaseLevel);

        if (mask != null)
        {
            // DOKill(true) completes any running tween on the mask first, so an older fade cannot
            // overwrite the alpha reset below.
            mask.DOKill(true);
            Color c = mask.color;
            c.a = 0;
            mask.color = c;
            mask.gameObject.SetActive(true);
            // The 0.3 s fade to opaque uses unscaled time through SetUpdate(true), so it still
            // runs when timeScale is 0. The scene load waits for its OnComplete.
            mask.DOFade(1, 0.3f).SetEase(Ease.OutQuad).SetUpdate(true).OnComplete(() =>
            {

                AppData.LoadingScene(SceneName.GameScene);
            });
        }
        else
        {
            // Without a mask, the scene loads at once.
            AppData.LoadingScene(SceneName.GameScene);
        }
        isGameStarting = false;
    }

    private void OnEnable()
    {
        // Rebuilds the view from the shared AppData selection on each enable. Visibility is
        // refreshed before the map id texts and CheckDisease, which read it.
        SetLevelName();
        UpdateDiseaseUnlock();
        UpdateMapIndexDisplayObjects();
        RefreshAllBoardBossIcons();
        UpdateMapIdVisibility();
        UpdateMapIdTexts();
        CheckDisease(true);
    }

    public void SetMode(int mode)
    {
        // Demo builds only allow mode 0.
        if (AppData.isDemo && mode != 0)
        {
            return;
        }
        // Returns early only when both the map and the mode are unchanged since the last applied
        // selection. NextLevel and PreviousLevel change curMapIndex first, so their SetMode(0)
        // goes through even when mode 0 was already selected.
        if (AppData.curMapIndex == lastMapIndex && currentMode == mode)
            return;

        lastMapIndex = AppData.curMapIndex;
        currentMode = mode;

       
        level_easy.SetActive(mode == 0);
        level_normal.SetActive(mode == 1);
        level_hard.SetActive(mode == 2);

        // The new level stays in the chapter of the current level: curMapLevel 10 with map 1 and
        // mode 2 becomes 7 + 2 + 4 = 13.
        AppData.curMapLevel = GetLevelByMapIndexAndMode(AppData.curMapIndex, mode, AppData.curMapLevel);
        ClearSaveDataLevelFactorsZero();
        // Parameter components reload for the new level before ResetDisease rebuilds buffLevel
        // from them.
        foreach (var param in GetAllLevelParamComponents())
        {
            if (param == null) continue;
            param.InitData(AppData.curMapLevel);
        }
        // The unlock state of the new level is read first, so ResetDisease and its CheckDisease
        // use it.
        UpdateDiseaseUnlock();
        ResetDisease();
      
        RefreshLevelParamsButtons();
    }

    private int GetMapIndexByLevel(int level)
    {
        // Position in the seven-level chapter, 1 to 7; levels below 1 count as 1. Level 10 gives
        // (9 % 7) + 1 = 3, which is map 0, and level 14 gives 7, which is map 2.
        int normalizedLevel = (Mathf.Max(level, 1) - 1) % 7 + 1;
        if (normalizedLevel <= 3) return 0;
        if (normalizedLevel <= 6) return 1;
        return 2;
    }

    /// <summary>
    /// The mode (0-2) of a level, from its position in its 7-level chapter.
    /// </summary>
    public static int GetModeByLevel(int level)
    {
        // Positions 1-3 and 4-6 each give 0, 1, 2, so a level's mode matches its slot on maps 0
        // and 1. For level 0 the result is -1, since C#'s % keeps the dividend's sign.
        return ((level - 1) % 7) % 3;
    }

    private int GetLevelByMapIndexAndMode(int mapIndex, int mode, int fallbackLevel)
    {
        // chapterBase is the last level of the previous chapter: fallbackLevel 10 gives (9 / 7) *
        // 7 = 7, so map 0 with mode 0 becomes 8 and map 2 becomes 14. Map 2 ignores the mode, and
        // modes outside 0-2 are clamped.
        int chapterBase = (Mathf.Max(fallbackLevel, 1) - 1) / 7 * 7;
        int normalizedMode = Mathf.Clamp(mode, 0, 2);

        if (mapIndex <= 0) return chapterBase + normalizedMode + 1;
        if (mapIndex == 1) return chapterBase + normalizedMode + 4;
        return chapterBase + 7;
    }

    private UISelectLevelParams[] GetAllLevelParamComponents()
    {
        // The true argument includes inactive children, so parameters on hidden boards are still
        // initialised and counted. The serialized array is used only when none are found, and the
        // result is never null, though entries may be.
        UISelectLevelParams[] runtimeComponents = GetComponentsInChildren<UISelectLevelParams>(true);
        if (runtimeComponents != null && runtimeComponents.Length > 0)
        {
            return runtimeComponents;
        }

        return level_params ?? System.Array.Empty<UISelectLevelParams>();
    }

    private void ClearSaveDataLevelFactorsZero()
    {
      
    }




    public void NextLevel()
    {
        // Demo builds block map changes with a prompt.
        if (AppData.isDemo)
        {
            PromptData data = Singleton<DataSource>.Instance.promptsDatabase.GetData("Demo版本暂不开放");
            InfoPromptManager.Instance.Show(data.Content, 2f);
            return;
        }
        // The map index stays within 0-2; on the last map the call does nothing.
        if (AppData.curMapIndex < 2)
        {
            AppData.curMapIndex++;

        
            // SetMode(0) moves curMapLevel onto the new map before the name, lock icons and
            // map-specific objects are refreshed from it.
            SetMode(0);
            SetLevelName();
            UpdateLockedIcons();
            UpdateMapIndexDisplayObjects();
            RefreshAllBoardBossIcons();
        }
    }

    public void PreviousLevel()
    {
        if (AppData.isDemo)
        {
            PromptData data = Singleton<DataSource>.Instance.promptsDatabase.GetData("Demo版本暂不开放");
            InfoPromptManager.Instance.Show(data.Content, 2f);
            return;
        }
        if (AppData.curMapIndex > 0)
        {
            AppData.curMapIndex--;

         
            // Same order as NextLevel: the level is recomputed before anything reads it.
            SetMode(0);
            SetLevelName();
            UpdateLockedIcons();
            UpdateMapIndexDisplayObjects();
            RefreshLevelParamsButtons();
            RefreshAllBoardBossIcons();
        }
    }

    public void SetLevelName()
    {
        // Reads the stage entry of the current level. The name always shows; the description shows
        // only on map 2, where its two placeholders take the fixed strings "45" and "10".
        MapLevelStageData data = Singleton<DataSource>.Instance.mapLevelStageDatabase.GetData(AppData.curMapLevel);
        levelName.text = data.Name;
        if (AppData.curMapIndex == 2)
        {
            levelDesc.text = string.Format(data.Desc, "45", "10");
        }
        else
        {
            levelDesc.text = string.Empty;
        }
    }

    public void AddBuff(int buff)
    {
        // Adjusts the running total by a step and recomputes the disease level at once; MinusBuff
        // subtracts the same way.
        buffLevel += buff;
        CheckDisease();
    }

    public void MinusBuff(int buff)
    {
        buffLevel -= buff;
        CheckDisease();
    }

    /// <summary>
    /// 检查疾病
    /// </summary>
    public void CheckDisease(bool isInit = false)
    {
        // Converts buffLevel into a disease level and a fill fraction for the left board by
        // walking the current level's stage bands in order. upgradeScal carries what is left after
        // each passed band's UpgradeExp is taken off. The first band whose Exp exceeds buffLevel
        // gives the level, and the fraction is the remainder divided by its UpgradeExp, rounded to
        // two places.
        MapLevelStageData data = Singleton<DataSource>.Instance.mapLevelStageDatabase.GetData(AppData.curMapLevel);
        float upgradePercent = 0;
        diseaseLevel = 0;

        float upgradeScal = buffLevel;

        // Levels not yet cleared get disease level 0 and an empty fill. The config, AppData and
        // the board are still written, so earlier values are replaced.
        if (!canSelectDisease)
        {
            MapLevelStageConfig.Stage = diseaseLevel;
            AppData.curMapLevelDifficulty = diseaseLevel;
            leftBoard.SetModeLevel(AppData.curMapLevel, diseaseLevel, upgradePercent, isInit);
            UpdateMapIdTexts();
            return;
        }

        // Example with bands {Exp 10, UpgradeExp 10, Level 1} and {Exp 25, UpgradeExp 15, Level
        // 2}: buffLevel 14 passes band 0 with a carry of 14 - 10 = 4, then 14 < 25 gives level 2
        // and 4 / 15 = 0.27. buffLevel 25 fails both tests but equals the last band's Exp, which
        // gives level 2 and 15 / 15 = 1.
        for (int i = 0; i < data.LevelStageExps.Count; i++)
        {

            // 难度0：无加成，最低默认难度
            if (buffLevel == 0)
            {
                upgradePercent = 0;
                break;
            }


            // 情况1：buffLevel 小于当前区间经验值
            if (buffLevel < data.LevelStageExps[i].Exp)
            {
                diseaseLevel = data.LevelStageExps[i].Level;
                upgradePercent = (float)System.Math.Round(upgradeScal / data.LevelStageExps[i].UpgradeExp, 2);
                break;
            }
            // 情况2：遍历到最后一个区间，且buffLevel 等于当前经验值
            if (i == data.LevelStageExps.Count - 1 && buffLevel == data.LevelStageExps[i].Exp)
            {
                diseaseLevel = data.LevelStageExps[i].Level;
                upgradePercent = (float)System.Math.Round(upgradeScal / data.LevelStageExps[i].UpgradeExp, 2);
                break;
            }
            // 仅当 buffLevel >= 当前区间经验值 且 不是最终满值情况，才减去当前区间经验
            upgradeScal -= data.LevelStageExps[i].UpgradeExp;

        }


        // Both the stage config and AppData receive the result; ComputeDiseaseLevelForLevel reads
        // AppData.curMapLevelDifficulty back for the selected level.
        MapLevelStageConfig.Stage = diseaseLevel;
        AppData.curMapLevelDifficulty =diseaseLevel;
        // UpdateMapIdTexts runs last, so the current level's label shows the new value.
        leftBoard.SetModeLevel(AppData.curMapLevel, diseaseLevel, upgradePercent, isInit);
        UpdateMapIdTexts();
    }

    public void RefreshAllBoardBossIcons()
    {
        // Each board reloads its sprite and boss icon from the shared AppData selection;
        // unassigned boards are skipped.
        if (level_easy != null)
        {
            level_easy.RefreshMapSprite();
            level_easy.RefreshBossIconVisibility();
        }
        if (level_normal != null)
        {
            level_normal.RefreshMapSprite();
            level_normal.RefreshBossIconVisibility();
        }
        if (level_hard != null)
        {
            level_hard.RefreshMapSprite();
            level_hard.RefreshBossIconVisibility();
        }
    }

    /// <summary>
    /// 重置疾病机制
    /// </summary>
    void ResetDisease()
    {
        // On map 2, the saved factors of the current level and every parameter go to zero, so that
        // level starts with no disease. On maps 0 and 1, the parameter values just loaded are kept
        // and only the total is rebuilt.
        if (AppData.curMapIndex == 2)
        {
            ClearCurrentLevelLastPlayFactors();
            foreach (var param in GetAllLevelParamComponents())
            {
                if (param == null) continue;
                param.ResetParamsToZero();
            }
            buffLevel = 0;
            diseaseLevel = 0;
            CheckDisease();
            RefreshLevelParamsButtons();
            return;
        }

        buffLevel = 0;
        HashSet<int> countedIndexes = new HashSet<int>();
        foreach (var param in GetAllLevelParamComponents())
        {
            if (param == null) continue;
            if (!countedIndexes.Add(param.ParamSlotIndex)) continue;
            buffLevel += param.GetCurrentMutationValue();
        }
        CheckDisease();
    }

    private void ClearCurrentLevelLastPlayFactors()
    {
        // Zeroes the five saved factors of the current level and writes the record back through
        // RecordLastPlayInfo. These are the fields ComputeDiseaseLevelForLevel sums for levels
        // other than the selected one.
        LastPlayInfo info = AppData.GetLastPlayInfo(AppData.curMapLevel);
        info.curLevel = AppData.curMapLevel;
        info.curEnemyAttack = 0;
        info.curEnemyHp = 0;
        info.curExpReduce = 0;
        info.curDamageReduce = 0;
        info.curHpReduce = 0;
        AppData.RecordLastPlayInfo(info);
    }

    /// <summary>
    /// 更新疾病解锁
    /// </summary>
    void UpdateDiseaseUnlock()
    {
        // Disease selection unlocks only after the current level has been cleared.
        canSelectDisease = AppData.IsClearLevel(AppData.curMapLevel);
    }

 
    /// <summary>
    /// 刷新参数按钮
    /// </summary>
    void RefreshLevelParamsButtons()
    {
        foreach (var param in GetAllLevelParamComponents())
        {
            if (param != null)
            {
                param.CheckBtn();
            }
        }
    }

    private void UpdateMapIndexDisplayObjects()
    {
        // Map 2 swaps the mode and disease panels for the reward set; each object is toggled only
        // if assigned.
        bool isMapIndex2 = (AppData.curMapIndex == 2);
        if (RewardObject != null) RewardObject.SetActive(isMapIndex2);
        if (RewardInfomationObject != null) RewardInfomationObject.SetActive(isMapIndex2);
        if (mapObject4 != null) mapObject4.SetActive(isMapIndex2);
        if (TopObject != null) TopObject.SetActive(!isMapIndex2);
        if (DiseaseObject != null) DiseaseObject.SetActive(!isMapIndex2);
        if (mapObject1 != null) mapObject1.SetActive(!isMapIndex2);
        if (mapObject2 != null) mapObject2.SetActive(!isMapIndex2);
        if (mapObject3 != null) mapObject3.SetActive(!isMapIndex2);
    }

    /// <summary>
    /// 更新锁定图标
    /// </summary>
    void UpdateLockedIcons()
    {
        // Demo模式：当前难度解锁，其余锁定
        if (AppData.isDemo)
        {
            // In demo builds only the first slot on map 0 is open. Maps 1 and 2 lock all four
            // icons, so their map id texts hide too.
            if (AppData.curMapIndex == 0)
            {
                locked1.gameObject.SetActive(false);
                locked2.gameObject.SetActive(true);
                locked3.gameObject.SetActive(true);
                locked4.gameObject.SetActive(true);
            }
            else if (AppData.curMapIndex == 1)
            {
                locked1.gameObject.SetActive(true);
                locked2.gameObject.SetActive(true);
                locked3.gameObject.SetActive(true);
                locked4.gameObject.SetActive(true);
            }
            else if (AppData.curMapIndex == 2)
            {
                locked1.gameObject.SetActive(true);
                locked2.gameObject.SetActive(true);
                locked3.gameObject.SetActive(true);
                locked4.gameObject.SetActive(true);
            }
            UpdateMapIdVisibility();
            return;
        }

        // 正常模式：按章节显示
        if (AppData.curMapIndex == 0)
        {
            // Normal builds read the unlock flags from save data: record index i is expected to
            // hold level i + 1. For example, the second slot on map 1 checks record 4 for level 5.
            UpdateSingleLockedIcon(0, 1, locked1);
            UpdateSingleLockedIcon(1, 2, locked2);
            UpdateSingleLockedIcon(2, 3, locked3);
        }
        else if (AppData.curMapIndex == 1)
        {
            UpdateSingleLockedIcon(3, 4, locked1);
            UpdateSingleLockedIcon(4, 5, locked2);
            UpdateSingleLockedIcon(5, 6, locked3);
        }
        else if (AppData.curMapIndex == 2)
        {
            // Map 2 has a single slot, shown by locked4.
            UpdateSingleLockedIcon(6, 7, locked4);
        }

        // Visibility of the map id texts follows the lock icons, so it must run after them.
        UpdateMapIdVisibility();
    }

    private void UpdateSingleLockedIcon(int recordIndex, int expectedLevelId, Image lockedIcon)
    {
        // An index past the save records counts as locked.
        if (recordIndex < 0 || recordIndex >= AppData.saveData.levelRecords.Count)
        {
            lockedIcon.gameObject.SetActive(true);
            return;
        }

        LevelRecord record = AppData.saveData.levelRecords[recordIndex];
        // The fast path trusts position. If the record at recordIndex holds another level, the
        // list is searched by levelId instead, and a level with no record stays locked.
        if (record.levelId == expectedLevelId)
        {
            lockedIcon.gameObject.SetActive(!record.unlocked);
            return;
        }

        LevelRecord matched = AppData.saveData.levelRecords.FirstOrDefault(l => l.levelId == expectedLevelId);
        if (matched != null)
        {
            lockedIcon.gameObject.SetActive(!matched.unlocked);
        }
        else
        {
            lockedIcon.gameObject.SetActive(true);
        }
    }

    private void UpdateMapIdVisibility()
    {
        SetMapIdVisibility(mapId1, locked1);
        SetMapIdVisibility(mapId2, locked2);
        SetMapIdVisibility(mapId3, locked3);
    }

    private void SetMapIdVisibility(TextMeshProUGUI mapId, Image locked)
    {
        if (mapId == null || locked == null) return;
        // A map id text shows only where its lock icon is hidden. activeSelf is used, so the
        // result does not depend on parent objects being active.
        mapId.gameObject.SetActive(!locked.gameObject.activeSelf);
    }

    private void UpdateMapIdTexts()
    {
        // The three texts stand for modes 0, 1 and 2 of the current map.
        UpdateSingleMapIdText(mapId1, 0);
        UpdateSingleMapIdText(mapId2, 1);
        UpdateSingleMapIdText(mapId3, 2);
    }

    private void UpdateSingleMapIdText(TextMeshProUGUI mapId, int mode)
    {
        // Hidden texts are skipped, and on map 2 the texts keep whatever they show.
        if (mapId == null || !mapId.gameObject.activeSelf) return;

        if (AppData.curMapIndex == 2)
        {
            return;
        }


        // Example: on map 0 with curMapLevel 2, the mode 1 text targets level 2 and reads "1-L2-D"
        // followed by that level's disease level.
        int levelId = GetLevelByMapIndexAndMode(AppData.curMapIndex, mode, AppData.curMapLevel);
        int modeRank = GetModeByLevel(levelId) + 1;
        int diseaseLevel = ComputeDiseaseLevelForLevel(levelId);
        mapId.text = string.Format("{0}-L{1}-D{2}", AppData.curMapIndex + 1, modeRank, diseaseLevel);
    }

    private int ComputeDiseaseLevelForLevel(int levelId)
    {
        // The selected level uses the live value from CheckDisease; other levels are rebuilt from
        // their saved factors.
        if (levelId == AppData.curMapLevel)
        {
            return AppData.curMapLevelDifficulty;
        }

        var info = AppData.GetLastPlayInfo(levelId);
        // The five factors are summed and matched against the band Exp values directly, with no
        // carry. Bands with Exp 10 and 25 and a total of 12 give the second band's Level, and a
        // zero total gives 0.
        int totalUpgrade = info.curEnemyAttack + info.curEnemyHp + info.curExpReduce + info.curDamageReduce + info.curHpReduce;
        var data = Singleton<DataSource>.Instance.mapLevelStageDatabase.GetData(levelId);
        int result = 0;

        for (int i = 0; i < data.LevelStageExps.Count; i++)
        {
            if (totalUpgrade == 0)
            {
                break;
            }

            if (totalUpgrade < data.LevelStageExps[i].Exp)
            {
                result = data.LevelStageExps[i].Level;
                break;
            }

            if (i == data.LevelStageExps.Count - 1 && totalUpgrade == data.LevelStageExps[i].Exp)
            {
                result = data.LevelStageExps[i].Level;
                break;
            }
        }

        return result;
    }
}
