/*
 * Shows the end-of-run result panel and commits the run's outcome to the save. On each enable it
 * picks the title sprite, blocks UIManager key input, starts ShowAnimation, records the level
 * clear and unlocks unless the run ended early, and has DoWin credit currencies and items from
 * ScenePlayerData and save. ShowAnimation reveals the rows in turn and finally pops btnGoBack.
 * Once that button is active, Update lets the south button call OnClickToVillage, which resets
 * player and run state and loads the village scene. PrepareTitle must run before enabling, since
 * OnEnable reads the flag and OnDisable clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIGameWin : UISingleton<UIGameWin>
{
    /// <summary>
    /// Result rows revealed in order by ShowAnimation: index 0 is level progress, 1 kills, 2 damage
    /// and 3 coins, so at least four entries are needed.
    /// </summary>
    [SerializeField] private List<GameObject> rows = new List<GameObject>();
    [SerializeField] private Image imgTitle;
    [SerializeField] private GameObject btnGoBack;
    [SerializeField] private TextMeshProUGUI txtLevelProgress;
    [SerializeField] private TextMeshProUGUI txtKillEnemy;
    [SerializeField] private TextMeshProUGUI txtTotalDamage;
    [SerializeField] private TextMeshProUGUI txtPickItemCount;
    [SerializeField] private TextMeshProUGUI txtCoin;
    [SerializeField] private TextMeshProUGUI txtSoulThread;
    [SerializeField] private TextMeshProUGUI txtSoulIngot;
    [SerializeField] private TextMeshProUGUI txtSoulDust;
    [SerializeField] private TextMeshProUGUI txtCrystal;

    /// <summary>胜利标题图（仅本局生效，胜利面板关闭后恢复为通关）</summary>
    [SerializeField] private Sprite spriteTitleEn;
    [SerializeField] private Sprite spriteTitleLeaveEn;
    [SerializeField] private Sprite spriteTitle;
    [SerializeField] private Sprite spriteTitleLeave;

    /// <summary>
    /// Set on the first OnClickToVillage and reset on each enable; it stops Update and repeated
    /// clicks from running the return sequence twice.
    /// </summary>
    private bool isReturning;
    /// <summary>
    /// Chooses the early-leave title and skips ClearLevel and the run-end achievement check; set by
    /// PrepareTitle, cleared in OnDisable.
    /// </summary>
    private bool isEarlyLeave;

    /// <summary>
    /// Only stores the flag. Call it before the panel is enabled, because OnEnable reads it to pick
    /// the title and to decide whether the level counts as cleared.
    /// </summary>
    public void PrepareTitle(bool earlyLeave)
    {
        isEarlyLeave = earlyLeave;
    }

    private void ApplyTitleSprite()
    {
        // Both Simplified and Traditional Chinese use the Chinese sprites; every other language
        // uses the En sprites.
        bool isChinese = AppData.saveData.currentLanguage == LanguageManager.Language.Chinese ||
                         AppData.saveData.currentLanguage == LanguageManager.Language.ChineseTraditional;
        Sprite s;
        if (isEarlyLeave)
        {
            s = isChinese ? spriteTitleLeave : spriteTitleLeaveEn;
        }
        else
        {
            s = isChinese ? spriteTitle : spriteTitleEn;
        }

        // An unassigned leave sprite falls back to the normal title of the same language, e.g. an
        // early leave in English with no spriteTitleLeaveEn shows spriteTitleEn.
        if (s == null)
        {
            s = isChinese ? spriteTitle : spriteTitleEn;
        }

        // If even the fallback is unassigned, the image keeps whatever sprite it had;
        // SetNativeSize resizes the image to the chosen sprite.
        if (s != null)
        {
            imgTitle.sprite = s;
            imgTitle.SetNativeSize();
        }
    }
    
    private void Start()
    {
        // Start runs after the first OnEnable, so on first activation the title is applied twice
        // with the same result.
        ApplyTitleSprite();
    }

    private void OnDisable()
    {
        // Restores the mine-cart grid title when the panel closes; the check covers the grid being
        // absent.
        if (MineCartBagGrid.Instance)
        {
            MineCartBagGrid.Instance.SetShowTitle(true);
        }

        // Clearing here makes the next win default to a normal clear unless PrepareTitle is called
        // again.
        isEarlyLeave = false;
    }

    private void OnEnable()
    {
        isReturning = false;
        ApplyTitleSprite();
        // Blocks UIManager key handling while the panel is up; OnClickToVillage sets it back to
        // false.
        UISingleton<UIManager>.Instance.disableKeydown = true;
        // Zero scale hides the return button until the final PopAnimation in ShowAnimation scales
        // it up.
        btnGoBack.transform.localScale =  Vector3.zero;
        // StartCoroutine runs ShowAnimation up to its first yield before returning, so its reward
        // totals are computed before DoWin below.
        StartCoroutine(ShowAnimation());
        if (!isEarlyLeave)
        {
            //第一张图通关修改解锁
            if (AppData.curMapIndex == 0 &&
                !AppData.saveData.isCharacterAdvUnlock && AppData.curMapLevel == 2 &&
                AppData.curMapLevelDifficulty == 0)
            {
                // One-time unlock: clearing map index 0, level 2, difficulty 0 while the unlock
                // flag is still false sets both flags, and the flag check keeps it from firing
                // again.
                AppData.saveData.isTriggerCharaterAdv = true;
                AppData.saveData.isCharacterAdvUnlock = true;
            }

            // Runs only for full clears; an early leave still gets its rewards credited in DoWin,
            // but nothing is marked cleared or unlocked.
            ClearLevel(AppData.curMapLevel, AppData.curMapLevelDifficulty);
            AchieveManager.CheckRunEndAchievements();
        }

        // Rewards are credited on every enable, early leave or not, and saved at the end of DoWin.
        DoWin();
    }

    /// <summary>
    /// 关卡通关
    /// </summary>
    /// <param name="levelId"></param>
    /// <param name="difficultyIndex"></param>
    public void ClearLevel(int levelId, int difficultyIndex)
    {
        // Clearing level 3 or 6 on difficulty index 2 triggers the MapClear achievement with id 0
        // or 1; every other combination gives no achievement here.
        switch (levelId)
        {
            case 3 when difficultyIndex == 2:
                AchieveManager.CheckAchieve(AchieveType.MapClear, 0);
                break;
            case 6 when difficultyIndex == 2:
                AchieveManager.CheckAchieve(AchieveType.MapClear, 1);
                break;
        }

        // levelId is 1-based and difficultyIndex 0-based: levelId 3 with difficulty 2 reads
        // levelRecords[2].difficultyRecords[2]; out-of-range values throw.
        LevelRecord curLevelRecord = AppData.saveData.levelRecords[levelId - 1];
        DifficultyRecord curDifficultyRecord = curLevelRecord.difficultyRecords[difficultyIndex];

        //通关
        curDifficultyRecord.cleared = true;
        // Kill count and total damage are overwritten with this run's values, not kept as a best.
        curDifficultyRecord.killCount = ScenePlayerData.killEnemyNum;
        curDifficultyRecord.totalDamage = ScenePlayerData.totalDamage;

        curLevelRecord.difficultyRecords[difficultyIndex].cleared = true;

        //解锁后续地图
        MapLevelData clearMapLevelData = Singleton<DataSource>.Instance.mapLevelDatabase.GetData(levelId, difficultyIndex);
        // Each MapOpenLevel entry names a 1-based level and a difficulty index that clearing this
        // one opens.
        foreach (MapOpenLevel mapOpenLevel in clearMapLevelData.MapOpenLevels)
        {
            LevelRecord curOpenLevelRecord = AppData.saveData.levelRecords[mapOpenLevel.Level - 1];
            DifficultyRecord difficultyRecord = curOpenLevelRecord.difficultyRecords[mapOpenLevel.DifficultyLevel];
            //只解锁对应难度
            if (!difficultyRecord.unlocked)
            {
                // Only the listed difficulty is unlocked; other difficulties of that level keep
                // their state.
                difficultyRecord.unlocked = true;
            }
            //解锁关卡
            if (!curOpenLevelRecord.unlocked)
            {
                // The level itself is unlocked and reported to InsertNewLeveOpen only on its first
                // unlock, so repeated clears don't report it again.
                curOpenLevelRecord.unlocked = true;
                AppData.InsertNewLeveOpen(curOpenLevelRecord.levelId);
            }

            Debug.Log($"ClearLevel:{curOpenLevelRecord.levelId} {mapOpenLevel.DifficultyLevel}");
        }
    }
    
     /// <summary>
     /// Scales obj from zero to full size over 0.2 s with a bounce ease and a sound.
     /// SetUpdate(true) runs the tween on unscaled time, matching WaitForSecondsRealtime, so it
     /// plays even with Time.timeScale at zero.
     /// </summary>
     private IEnumerator PopAnimation(GameObject obj)
    {
        var animationTime = 0.2f;
        obj.transform.localScale = Vector3.zero;
        obj.transform.DOScale(1, animationTime).SetEase(Ease.OutBounce).SetUpdate(true);
        AudioManager.Instance.PlaySound(AudioHash.Exp_Pick);
        yield return new WaitForSecondsRealtime(animationTime);
    }
    /// <summary>
    /// Tweens a float from from to to over 0.3 s on unscaled time, passing each value to cb. The
    /// coroutine waits the same real time, so a caller yielding on it starts the next step only
    /// after the count-up ends.
    /// </summary>
    private IEnumerator ProgressAnimation(float from, float to, Action<float> cb)
    {
        var animationTime = 0.3f;
        float current = from;
        DOTween.To(() => current, x =>
        {
            current = x;
            
            cb.Invoke(current);
        }, to,animationTime).SetEase(Ease.OutQuad).SetUpdate(true);
        yield return new WaitForSecondsRealtime(animationTime);
    }

    
    private IEnumerator ShowAnimation()
    {
        MapLevelData mapLevelData = Singleton<DataSource>.Instance.mapLevelDatabase.GetData(AppData.curMapLevel, AppData.curMapLevelDifficulty);
          
        // Capping at CompletionTime keeps the progress ratio at most 1: CompletionTime 300 with
        // fightDuration 360 gives 300/300 = 1, and fightDuration 150 gives 0.5.
        float useTime = Math.Min(ScenePlayerData.fightDuration, mapLevelData.CompletionTime);

        // 计算最终金币
        float goldGainRate =
            Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.GoldGainRate, -1);
        // Same formula as DoWin, so the displayed coin total matches what is credited: goinNum
        // 200, rate 0.5 and DropCoinBonus 0.2 give 200 × 0.5 × 1.2 = 120, truncated to long.
        long exGoldNum = (long)(ScenePlayerData.goinNum * goldGainRate * (1 + MapLevelStageConfig.mapLevelStageReward.DropCoinBonus));

        //关卡进度
        yield return StartCoroutine(PopAnimation(rows[0]));
        yield return StartCoroutine(ProgressAnimation(0,useTime/mapLevelData.CompletionTime, (float value) =>
        {
         txtLevelProgress.text =    AppData.ToPercentString(value);
        }));
        
        //击杀数
        yield return StartCoroutine(PopAnimation(rows[1]));
        yield return StartCoroutine(ProgressAnimation(0,ScenePlayerData.killEnemyNum, (float value) =>
        {
            txtKillEnemy.text =  ((int)value).ToString() ;
        }));
        
        //总伤害
        yield return StartCoroutine(PopAnimation(rows[2]));
        yield return StartCoroutine(ProgressAnimation(0,ScenePlayerData.totalDamage, (float value) =>
        {
            txtTotalDamage.text =  ((int)value).ToString() ;
        }));
        
        //金币
        yield return StartCoroutine(PopAnimation(rows[3]));
        // The coin row counts up from zero to the coins picked up in the run, then on to that sum
        // plus the bonus, e.g. 200 and then 320.
        yield return StartCoroutine(ProgressAnimation(0,ScenePlayerData.goinNum, (float value) =>
        {
            txtCoin.text =  Mathf.Floor(value).ToString("F0") ;
        }));
        yield return StartCoroutine(ProgressAnimation(0,ScenePlayerData.goinNum, (float value) =>
        {
            txtCoin.text =  Mathf.Floor(value).ToString("F0") ;
        }));
        // Skipped when the bonus truncates to zero or less, leaving the text at the base coin
        // count.
        if (exGoldNum > 0)
        {
            yield return StartCoroutine(ProgressAnimation(ScenePlayerData.goinNum,ScenePlayerData.goinNum + exGoldNum, (float value) =>
            {
                txtCoin.text =  Mathf.Floor(value).ToString("F0") ;
            }));
        }
        
        //战魂晶砂
        yield return StartCoroutine(ProgressAnimation(0,ScenePlayerData.SoulDust, (float value) =>
        {
            txtSoulDust.text = Mathf.Floor(value).ToString("F0") ;
        }));
     
        //战魂晶块
        yield return StartCoroutine(ProgressAnimation(0,ScenePlayerData.SoulIngot, (float value) =>
        {
            txtSoulIngot.text = Mathf.Floor(value).ToString("F0") ;
        }));
      
        //战魂晶丝
        yield return StartCoroutine(ProgressAnimation(0,ScenePlayerData.SoulThread, (float value) =>
        {
            txtSoulThread.text = Mathf.Floor(value).ToString("F0") ;
        }));

        // Like the currencies above, the crystal count-up shows floored whole values and has no
        // row pop.
        yield return StartCoroutine(ProgressAnimation(0,ScenePlayerData.Crystal, (float value) =>
        {
            txtCrystal.text = Mathf.Floor(value).ToString("F0") ;
        }));
        
        // Update accepts the south button only while btnGoBack is active, and this is where it is
        // activated.
        btnGoBack.SetActive(true);
        yield return StartCoroutine(PopAnimation(btnGoBack));
    }

    private void Update()
    {
        // Polls the south button only while no return is in progress and the return button is
        // active in the hierarchy.
        if (isReturning)
        {
            return;
        }

        if (btnGoBack == null || !btnGoBack.activeInHierarchy)
        {
            return;
        }

        if (GameInput.ButtonSouthPressedThisFrame())
        {
            OnClickToVillage();
        }
    }

    public void DoWin()
    {
        float goldGainRate =
            Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.GoldGainRate, -1);
        long exGoldNum = (long)(ScenePlayerData.goinNum * goldGainRate * (1 + MapLevelStageConfig.mapLevelStageReward.DropCoinBonus));
        Debug.Log($"OnClickToVillage:{goldGainRate} {exGoldNum}");
        // Credits base coins plus the bonus in one call; the four currencies below are added
        // unchanged, with no gain rate applied.
        AppData.AddPlayerGold(ScenePlayerData.goinNum + exGoldNum);
   
        AppData.saveData.SoulDust += ScenePlayerData.SoulDust;
        AppData.saveData.SoulIngot += ScenePlayerData.SoulIngot;
        AppData.saveData.SoulThread += ScenePlayerData.SoulThread;
        AppData.saveData.Crystal += ScenePlayerData.Crystal;

        //矿车物品
        if (ScenePlayerData.mineCarSaveItems.Count > 0)
        {
            // Items that already carry a saved position are stored as they are, with page clamped
            // to 0..3. Only when there are none are the loose mineCarItems placed afresh.
            foreach (var saveItemData  in ScenePlayerData.mineCarSaveItems)
            {
                saveItemData.page = Mathf.Clamp(saveItemData.page, 0, 3);
                AppData.saveData.MineCartItems.Add(saveItemData);
            }
        }
        else
        {
            foreach (var itemData in ScenePlayerData.mineCarItems)
            {
                // Searches 3 pages of a 5×5 grid in the saved mine cart for room; items with no
                // free spot are not added.
                if (AppData.TryFindPlaceForNewItem(AppData.saveData.MineCartItems, 3, new Vector2Int(5, 5), itemData,
                        out int page, out Vector2Int place))
                {
                    SaveItemData saveItemData = new SaveItemData(place, 0, page, itemData);
                    AppData.saveData.MineCartItems.Add(saveItemData);
                }
            }
        }
        //传送物品
        foreach (var itemData in ScenePlayerData.teleportItems)
        {
            // Teleported items go to storage, searching all storage pages of a 10×11 grid; when ok
            // is false the item is not stored.
            bool ok = AppData.TryFindPlaceForNewItem(AppData.saveData.StorageItems, AppData.GetStorageTotalPage(), new Vector2Int(10, 11), itemData, out int page, out Vector2Int place);
            Debug.Log($"传送的道具:{ok}");

            if (ok)
            {
                SaveItemData saveItemData = new SaveItemData(place, 0, page, itemData);
                AppData.saveData.StorageItems.Add(saveItemData);
            }
        }
        
        //保存玩家数据
        PlayerBagGrid.Instance.SaveItems();
        QuickBagGrid.Instance.SaveItems();
        AppData.saveData.curFreeRefreshShopTimes = 0;
        AppData.SaveData();
    }
    public void OnClickToVillage()
    {
        if (isReturning)
        {
            return;
        }

        // Set before any reset work so a second call in the same or a later frame returns at once.
        isReturning = true;

        AppData.isDeadBack = true;

        // 清空上次关卡残留的 cooldown / 位移 / 跳跃状态
        Singleton<PlayerManager>.Instance.Character.playerWeaponAttackBase?.InitData();
        Singleton<PlayerManager>.Instance.ClearMagic();
        Singleton<SkillManager>.Instance.ClearSkill();
        // Revive animation, zero Rigidbody2D velocity and zero speed leave the character standing
        // still before the scene change.
        Singleton<PlayerManager>.Instance.Character.PlayReviveAnimation();
        Singleton<PlayerManager>.Instance.gameObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        Singleton<PlayerManager>.Instance.Character.SetSpeed(0);

        // Player data, the temp bag and ScenePlayerData are reset only here, after DoWin and
        // ShowAnimation have read the run values.
        Singleton<PlayerManager>.Instance.InitData();
        TempBagGrid.Instance.ClearBag();
        ScenePlayerData.InitData();
        UISingleton<UIManager>.Instance.CloseAllUI();
        // Undoes the key block set in OnEnable, after all UI is closed.
        UISingleton<UIManager>.Instance.disableKeydown = false;
        Singleton<PlayerManager>.Instance.PrepareForVillageReturn();
        // Scene loading is the last step, after the player has been prepared for the village.
        AppData.LoadingScene(SceneName.VillageScene);
    }
}
