/*
 * Runs the game-over screen in three stages. OnEnable resets the panel and shows the player bag
 * beside the fail cart bag, where clicking an item moves it to the other bag. OnClickEnter hides
 * both bags and starts ShowAnimation, which counts up run statistics and currencies, pops in kept
 * item icons and only then reveals the go-back button. OnClickToVillage pays rewards from the
 * static ScenePlayerData into AppData.saveData, resets run state, saves and loads the village
 * scene.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UIGameOver : UISingleton<UIGameOver>, IGamepadNorthPrimaryAction
{
    [SerializeField] private Image imgTitle;
    [SerializeField] private List<GameObject> rows = new List<GameObject>();
    [SerializeField] private GameObject btnEnter;
    [SerializeField] private GameObject infoBox;
    [SerializeField] private GameObject btnGoBack;
    [SerializeField] private TextMeshProUGUI txtDiePrompt;
    [SerializeField] private TextMeshProUGUI txtLevelProgress;
    [SerializeField] private TextMeshProUGUI txtKillEnemy;
    [SerializeField] private TextMeshProUGUI txtTotalDamage;
    [SerializeField] private TextMeshProUGUI txtCoin;
    [SerializeField] private TextMeshProUGUI txtSoulThread;
    [SerializeField] private TextMeshProUGUI txtSoulIngot;
    [SerializeField] private TextMeshProUGUI txtSoulDust;
    [SerializeField] private TextMeshProUGUI txtCrystal;
    [SerializeField] private Sprite spriteTitleEn;
    [SerializeField] private GameObject itemPrefab;
    [SerializeField] private Transform obtainedItem;
    // 防止重复点击返回村庄
    private bool isReturning;

    private void Start()
    {
        // Runs once in Start; any language other than Chinese gets the alternate title sprite,
        // resized to its native size.
        if (AppData.saveData.currentLanguage != LanguageManager.Language.Chinese)
        {
            imgTitle.GetComponent<Image>().sprite = spriteTitleEn;
            imgTitle.GetComponent<Image>().SetNativeSize();
        }
    }

    private void OnDisable()
    {
        // Turns the MineCartBagGrid title back on when the panel goes away, if that grid exists.
        if (MineCartBagGrid.Instance)
        {
            MineCartBagGrid.Instance.SetShowTitle(true);
        }
    }
    
    private void OnEnable()
    {
        // Cleared on every opening so one return is allowed per showing; rows start at zero scale
        // so PopAnimation can grow them.
        isReturning = false;
        foreach (GameObject data in rows)
        {
            data.transform.localScale = Vector3.zero;
        }

        UISingleton<UIManager>.Instance.disableKeydown = false;
        btnGoBack.SetActive(false);
        btnEnter.SetActive(true);
        infoBox.SetActive(false);

        if (PlayerBagGrid.Instance)
        {
            PlayerBagGrid.Instance.ShowType = PlayerBagGridShowType.GameOver;
            PlayerBagGrid.Instance.Show(new Vector2(-72, -10), false, .3f);

            // The source item is removed and destroyed only after placement is allowed and
            // TransferItem succeeds, so a failed move leaves it where it was.
            PlayerBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                if (FailCartBagGrid.Instance.CanPlaceItemHandle(bagItem))
                {
                    if (FailCartBagGrid.Instance.TransferItem(bagItem))
                    {
                        PlayerBagGrid.Instance.RemoveItem(bagItem);
                        Destroy(bagItem.gameObject);
                    }
                }
            };
        }

        if (FailCartBagGrid.Instance)
        {
            FailCartBagGrid.Instance.Show(new Vector2(105, -5), false, .3f);
            // The reverse direction relies only on TransferItem's result, with no separate
            // placement check.
            FailCartBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                if (PlayerBagGrid.Instance.TransferItem(bagItem))
                {
                    FailCartBagGrid.Instance.RemoveItem(bagItem);
                    Destroy(bagItem.gameObject);
                }
            };
        }

        RefreshDiePrompt();
    }

    private void RefreshDiePrompt()
    {
        string template = Singleton<DataSource>.Instance.promptsDatabase.GetData("死亡后选择物品带回去").Content;
        // Base of 3 plus the talent bonus; with a bonus of 2, the template's {0} shows 5.
        int cap = 3 + TalentManager.talentBonus.takeMoreItemWithDead;
        txtDiePrompt.text = string.Format(template, cap);
    }

    #region Animation
    /// <summary>
    /// Scales 0 to 1 over 0.2 s using unscaled time, and waits in realtime, so it plays regardless
    /// of Time.timeScale.
    /// </summary>
    IEnumerator PopAnimation(GameObject obj)
    {
        float time = 0.2f;
        obj.transform.localScale = Vector3.zero;
        obj.transform.DOScale(1, time).SetEase(Ease.OutBack).SetUpdate(true);
        AudioManager.Instance.PlaySound(AudioHash.Exp_Pick, 1, 1);
        yield return new WaitForSecondsRealtime(time);
    }

    /// <summary>
    /// Tweens linearly from from to to over 0.3 s, passing each intermediate value to cb; the
    /// coroutine waits the same realtime span, so the next step starts once the count ends.
    /// </summary>
    IEnumerator ProgressAnimation(float from, float to, System.Action<float> cb)
    {
        float time = 0.3f;
        float current = from;
        DOTween.To(() => current, x =>
        {
            current = x;
            cb.Invoke(current);
        }, to, time).SetEase(Ease.Linear).SetUpdate(true);
        yield return new WaitForSecondsRealtime(time);
    }

    IEnumerator ShowAnimation()
    {
        var mapLevelData = Singleton<DataSource>.Instance.mapLevelDatabase.GetData(AppData.curMapLevel, AppData.curMapLevelDifficulty);
        // Fight time is capped at the level's CompletionTime so the progress ratio stays at most
        // 1. Example: 150 s against 120 shows 100%, 60 s shows 50%.
        float useTime = System.Math.Min(ScenePlayerData.fightDuration, (float)mapLevelData.CompletionTime);

        // 计算额外加成的金币
        float goldGainRate = Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.GoldGainRate, -1f);
        // Bonus gold = coins × GoldGainRate × (1 + DropCoinBonus), truncated. Example: 200 coins,
        // rate 0.5, bonus 0.2 gives 120. OnClickToVillage uses the same formula, so the shown
        // total matches what is paid.
        long exGoldNum = (long)(ScenePlayerData.goinNum * goldGainRate * (1f + MapLevelStageConfig.mapLevelStageReward.DropCoinBonus));
        
        // rows 0–3 are the progress, kill, damage and coin rows, so the list needs at least four
        // entries; the currency counters below have no row pop.
        yield return StartCoroutine(PopAnimation(rows[0]));
        yield return StartCoroutine(ProgressAnimation(0, useTime / mapLevelData.CompletionTime, (value) =>
        {
            txtLevelProgress.text = AppData.ToPercentString(value);
        }));
        yield return StartCoroutine(PopAnimation(rows[1]));
        yield return StartCoroutine(ProgressAnimation(0, ScenePlayerData.killEnemyNum, (value) =>
        {
            // Flooring hides the fractional values the tween passes through.
            txtKillEnemy.text = Mathf.Floor(value).ToString("F0");
        }));
        yield return StartCoroutine(PopAnimation(rows[2]));
        yield return StartCoroutine(ProgressAnimation(0, ScenePlayerData.totalDamage, (value) =>
        {
            txtTotalDamage.text = Mathf.Floor(value).ToString("F0");
        }));
        yield return StartCoroutine(PopAnimation(rows[3]));
        yield return StartCoroutine(ProgressAnimation(0, ScenePlayerData.goinNum, (value) =>
        {
            txtCoin.text = Mathf.Floor(value).ToString("F0");
        }));

        if (exGoldNum > 0)
        {
            // Continues counting from the base coins, so the text ends at coins plus bonus.
            yield return StartCoroutine(ProgressAnimation(ScenePlayerData.goinNum, ScenePlayerData.goinNum + exGoldNum, (value) =>
            {
                txtCoin.text = Mathf.Floor(value).ToString("F0");
            }));
        }

        yield return StartCoroutine(ProgressAnimation(0, ScenePlayerData.SoulDust, (value) =>
        {
            txtSoulDust.text = Mathf.Floor(value).ToString("F0");
        }));
        yield return StartCoroutine(ProgressAnimation(0, ScenePlayerData.SoulIngot, (value) =>
        {
            txtSoulIngot.text = Mathf.Floor(value).ToString("F0");
        }));
        yield return StartCoroutine(ProgressAnimation(0, ScenePlayerData.SoulThread, (value) =>
        {
            txtSoulThread.text = Mathf.Floor(value).ToString("F0");
        }));

        yield return StartCoroutine(ProgressAnimation(0, ScenePlayerData.Crystal, (value) =>
        {
            txtCrystal.text = Mathf.Floor(value).ToString("F0");
        }));
        // Kept items appear one at a time, each scaling in over 0.3 s before the next is created.
        foreach (BagItemBase item in ScenePlayerData.keepItems)
        {
            var obj = Instantiate(itemPrefab, obtainedItem);
            obj.SetActive(true);
            obj.GetComponent<ObtainedItem>().SetIcon(item);
            obj.transform.localScale = Vector3.zero;
            obj.transform.DOScale(1, .3f).SetUpdate(true);
            yield return new WaitForSecondsRealtime(0.3f);
        }

        btnGoBack.SetActive(true);
        yield return StartCoroutine(PopAnimation(btnGoBack));
    }
    #endregion

    public void OnClickEnter()
    {
        // The bags and die prompt are hidden before the counting starts, and the enter button is
        // removed so the animation cannot be restarted.
        infoBox.SetActive(true);
        PlayerBagGrid.Instance.Hide(false, true, false);
        FailCartBagGrid.Instance.Hide(false, true, false);

        btnEnter.SetActive(false);
        txtDiePrompt.gameObject.SetActive(false);
        StartCoroutine(ShowAnimation());
    }

    /// <summary>GameOver 结算结束并点击返回：清理当局背包，结算奖励并写档后切回村庄场景。</summary>
    public void OnClickToVillage()
    {
        if (isReturning)
        {
            return;
        }

        isReturning = true;
        // Weapon data, magic, skills and both bags are reset first; the player bag is then
        // refilled only with the kept items further down.
        Singleton<PlayerManager>.Instance.Character.playerWeaponAttackBase?.InitData();
        Singleton<PlayerManager>.Instance.ClearMagic();
        Singleton<SkillManager>.Instance.ClearSkill();
        PlayerBagGrid.Instance.ClearBag();
        QuickBagGrid.Instance.ClearBag();
        AppData.isDeadBack = true;
        Singleton<PlayerManager>.Instance.Character.PlayReviveAnimation();
        // Stops any remaining player motion before the scene change.
        Singleton<PlayerManager>.Instance.gameObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        Singleton<PlayerManager>.Instance.Character.SetSpeed(0);

        float goldGainRate = Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.GoldGainRate, -1f);
        long exGoldNum = (long)(ScenePlayerData.goinNum * goldGainRate * (1f + MapLevelStageConfig.mapLevelStageReward.DropCoinBonus));

        AppData.AddPlayerGold(ScenePlayerData.goinNum + exGoldNum, true);
        AppData.saveData.SoulDust += ScenePlayerData.SoulDust;
        AppData.saveData.SoulIngot += ScenePlayerData.SoulIngot;
        AppData.saveData.SoulThread += ScenePlayerData.SoulThread;
        AppData.saveData.Crystal += ScenePlayerData.Crystal;

        PlayerBagGrid.Instance.AddItemsWithBacktrackingPlacement(ScenePlayerData.keepItems);
        if (ScenePlayerData.mineCarSaveItems.Count > 0)
        {
            foreach (SaveItemData v in ScenePlayerData.mineCarSaveItems)
            {
                // Pages are clamped into 0..3 before saving; a page of 5 is stored as 3.
                v.page = Mathf.Clamp(v.page, 0, 3);
                AppData.saveData.MineCartItems.Add(v);
            }
        }
        foreach (BagItemBase item in ScenePlayerData.teleportItems)
        {
            // Teleported items go into the first free storage spot, using a 10 × 11 grid size; an
            // item with no free place is not added.
            if (AppData.TryFindPlaceForNewItem(AppData.saveData.StorageItems, AppData.GetStorageTotalPage(),
                    new Vector2Int(10, 11), item,
                    out int storagePage, out Vector2Int storageGridPos))
            {
                var saveItem = new SaveItemData(storageGridPos, 0, storagePage, item);
                AppData.saveData.StorageItems.Add(saveItem);
            }
        }

        // Run data is reinitialized only after every ScenePlayerData value above has been paid
        // out.
        Singleton<PlayerManager>.Instance.InitData();
        TempBagGrid.Instance.ClearBag();
        ScenePlayerData.InitData();

        UISingleton<UIManager>.Instance.CloseAllUI();
        // Bag contents are saved before AppData.SaveData writes the save, so the refilled bag is
        // included.
        PlayerBagGrid.Instance.SaveItems();
        QuickBagGrid.Instance.SaveItems();

        AppData.saveData.curFreeRefreshShopTimes = 0;
        AppData.SaveData();
        UISingleton<UIManager>.Instance.disableKeydown = false;
        Singleton<PlayerManager>.Instance.PrepareForVillageReturn();
        AppData.LoadingScene(SceneName.VillageScene);
        Debug.Log("OnClickToVillage");
    }
}
