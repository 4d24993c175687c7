/*
 * Runs the battle scene. Awake loads the language table and shows either the gift-level progress
 * bar or the normal one. Start records the level, starts the music and readies the player's
 * weapon, then applies opening effects from talents, the first guide and the primary weapon's
 * shape. Update removes or relocates non-boss enemies that stay far from the player. ShowDamage
 * spawns pooled damage numbers whose colour, offset and size come from the hit. Other objects
 * reach the shared scene references, such as the effect, damage and enemy layers, through the
 * singleton instance.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : UISingleton<GameManager>
{
    /// <summary>
    /// 所有地图
    /// </summary>
    [Header("所有地图")]
    public List<GameObject> gameMaps = new List<GameObject>();
    /// <summary>
    /// 普通敌人消失材质
    /// </summary>
    public Material matEnemyDead;
    /// <summary>
    /// 普通敌人材质
    /// </summary>
    public Material matEnemy;
    /// <summary>
    /// 精英怪敌人材质
    /// </summary>
    public Material matEnemyElite;
    /// <summary>
    /// 主界面
    /// </summary>
    public Transform mainCanvas;
    /// <summary>
    /// 新手指引界面
    /// </summary>
    public GameObject GuidePrompt;
    /// <summary>
    /// 建筑提示
    /// </summary>
    public BuildingChat buildingChat;
    /// <summary>
    /// 小地图相机
    /// </summary>
    [Header("小地图相机")]
    public Camera miniMapCamera;
    /// <summary>
    /// 关卡出兵管理
    /// </summary>
    [Header("关卡出兵管理")]
    public MapLevelManager mapLevelManager;
    /// <summary>
    /// 地图管理
    /// </summary>
    [Header("地图管理")]
    public MapManager mapManager;
    /// <summary>
    /// Boss血条
    /// </summary>
    [Header("Boss血条")]
    public UIBossHud uIBossHud;
    /// <summary>
    /// 敌人层
    /// </summary>
    [Header("敌人层")]
    public Transform enemyLayer;
    /// <summary>
    /// 伤害数字层
    /// </summary>
    [Header("伤害数字层")]
    public Transform damageLayer;
    /// <summary>
    /// 特效层
    /// </summary>
    [Header("特效层")]
    public Transform effectLayer;
    /// <summary>
    /// 按键提示界面
    /// </summary>
    [Header("按键提示界面")]
    public UIKeyPrompt uiKeyPrompt;
    /// <summary>
    /// 指引箭头管理
    /// </summary>
    [Header("指引箭头管理")]
    public TargetIndicatorManager targetIndicatorManager;
    /// <summary>
    /// 道具计时管理
    /// </summary>
    [Header("道具计时管理")]
    public UIItemTimerManager uIItemTimerManager;
    /// <summary>
    /// 计时进度管理
    /// </summary>
    [Header("计时进度管理")]
    public UIBattleProgress uIBattleProgress;
    /// <summary>
    /// 奖励关卡计时进度管理
    /// </summary>
    [Header("奖励关卡计时进度管理")]
    public UIGiftProgress uiGiftProgress;
    /// <summary>
    /// Message button, hidden in Start while the first guide has not been finished.
    /// </summary>
    [SerializeField]
    private GameObject btnMessage;

    public GameObject curMapGrid;

    /// <summary>
    /// 引导遮罩
    /// </summary>
    public Image GuideMask;

    protected override void Awake()
    {
        // The base Awake runs before the language table and level data are read.
        base.Awake();
        //加载语言表
        LanguageManager.InitData();
       InitLevelData();

        // Looks up the level by the current level and difficulty. A gift level shows the gift
        // progress bar and hides the battle bar, and any other level does the opposite, so exactly
        // one of the two ends up active.
        MapLevelData mapLevelDataList = Singleton<DataSource>.Instance.mapLevelDatabase.GetData(AppData.curMapLevel, AppData.curMapLevelDifficulty);
        if (mapLevelDataList.IsGiftLevel)
        {
            uiGiftProgress.gameObject.SetActive(true);
            uIBattleProgress.gameObject.SetActive(false);
        }
        else
        {
            uiGiftProgress.gameObject.SetActive(false);
            uIBattleProgress.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// 初始化等级配置
    /// </summary>
    private void InitLevelData()
    {
    }

    // Start is called before the first frame update
    void Start()
    {
        // Records the level as played and clears its new-level mark before the music starts and
        // the in-battle flag is raised.
        AppData.RecordCurPlayLevel(AppData.curMapLevel);

        AppData.RemoveNewlevelOpen(AppData.curMapLevel);

        AudioManager.Instance.PlayMusic(AudioHash.BGM_Battle, 3F, true);
        AppData.isInBattle = true;
        //武器可使用
        Singleton<PlayerManager>.Instance.Character.MountWeapon();
        // While the first guide is unfinished, the message button is hidden and key input is
        // disabled. The guide itself starts only when the UIFirstSwitch screen calls back.
        // Otherwise only the key prompt is shown.
        if (!AppData.saveData.isGuideFinish1)
        {
            btnMessage.SetActive(false);
            UISingleton<UIManager>.Instance.disableKeydown = true;
            UISingleton<UIFirstSwitch>.Instance.Show(() =>
            {
                StartCoroutine(DelayToGuide());
            });
        }
        else
        {
            uiKeyPrompt.Show();
        }

        // Spawns one magnet effect per talent point under the effect layer, each exactly 8 units
        // from the player in a random direction and each with its own pointer indicator. A count
        // of zero spawns nothing.
        if (TalentManager.talentBonus.initMagnetNum > 0)
        {
            for (int i = 0; i < TalentManager.talentBonus.initMagnetNum; i++)
            {
                GameObject _effectGo =
                    UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magnet_Drop, 0);
                _effectGo.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
                Vector2 _dir = UnityEngine.Random.insideUnitCircle.normalized * 8f;
                _effectGo.transform.position = Singleton<PlayerManager>.Instance.transform.position + new Vector3(_dir.x, _dir.y, 0);
                UISingleton<GameManager>.Instance.targetIndicatorManager.AddIndicatorMagnet(_effectGo.transform);
            }
        }

        Debug.Log($"当前关卡：{AppData.curMapLevel} 当前难度：{AppData.curMapLevelDifficulty}");
        // Map index 0 uses a closer minimap view (orthographic size 5) than any other map (10),
        // tweened over 0.2 seconds.
        if (AppData.curMapIndex == 0)
        {
            miniMapCamera.DOOrthoSize(5,0.2f);
        }
        else
        {
            miniMapCamera.DOOrthoSize(10, 0.2f);
        }

        // 如果天赋含有以下词条：开局额外获得1次强化机会
        if (TalentManager.talentBonus.startWithExtraSpell)
        {
            UISingleton<UIManager>.Instance.OpenUI(UISingleton<UIUpgradeChoices>.Instance.gameObject);
        }


        // Gives the primary weapon's shape its starting status buff. The shape id comes from
        // either a sword base or a weapon item and stays -1 for any other item type, which skips
        // the shape lookup.
        BagItem weaponBagItem = AppData.GetPrimaryWeaponItem();
        if (weaponBagItem) 
        {
            int shapeId = -1; 

            if (weaponBagItem.BagItemBase.ItemType == BagItemType.SwordBase)
            {
                shapeId = (weaponBagItem.BagItemBase as SwordHiltData).ShapeId;
            }
            else if (weaponBagItem.BagItemBase.ItemType == BagItemType.Weapon)
            {
                shapeId = (weaponBagItem.BagItemBase as WeaponData).ShapeId;
            }

            if (shapeId >= 0) 
            {
              
                var weaponShapeData = Singleton<DataSource>.Instance.weaponShapesDatabase.GetData(shapeId);

                var buffType = weaponShapeData.InitBuff;

                // 检查是否有需要附加的状态效果
                if (buffType != BuffType.None)
                {
                    // Only the four listed buffs map to an upgrade choice. The result is then
                    // passed to the upgrade handler at green quality.
                    UpgradeChoiceData upgradeChoiceData = null;
                    // 根据状态类型确定强化选择ID
                    if (buffType == BuffType.Poison)
                    {
                        // 毒素状态强化ID = 25
                        upgradeChoiceData = Singleton<DataSource>.Instance.upgradeChoicesDatabase.GetData(25);
                    }
                    else if (buffType == BuffType.Fire)
                    {
                        // 火焰状态强化ID = 23
                        upgradeChoiceData = Singleton<DataSource>.Instance.upgradeChoicesDatabase.GetData(23);
                    }
                    else if (buffType == BuffType.Electric)
                    {
                        // 雷电状态强化ID = 24
                        upgradeChoiceData = Singleton<DataSource>.Instance.upgradeChoicesDatabase.GetData(24);
                    }
                    else if (buffType == BuffType.Ice)
                    {
                        // 冰冻状态强化ID = 26
                        upgradeChoiceData = Singleton<DataSource>.Instance.upgradeChoicesDatabase.GetData(26);
                    }

                    // 应用强化效果
                    UpgradeChoicesManager.OnChoiceUpgrade(new UpgradeChoiceDataInfo
                    {
                        upgradeChoiceData = upgradeChoiceData,
                        finalQuality = QualityType.Green
                    });
                }
            }
        }
    }
    /// <summary>
    /// Shows the guide mask, then waits 0.6 seconds of real time before running guide block 1.
    /// WaitForSecondsRealtime counts that time even while Time.timeScale is zero.
    /// </summary>
    private IEnumerator DelayToGuide()
    {
        GuideMask.gameObject.SetActive(true);
        yield return new WaitForSecondsRealtime(.6f);
        UISingleton<GuideManager>.Instance.ExecuteBlock(1);
    }
    /// <summary>
    /// Seconds since the last enemy range check.
    /// </summary>
    private float recycleTimer = 0f;
    private void Update()
    {
        // Range checks run once per second rather than every frame. The timer is reset to zero
        // rather than reduced by one, so time past the mark is dropped.
        recycleTimer += Time.deltaTime;
        if (recycleTimer >= 1f)
        {
            recycleTimer = 0f;
            // The limit is 1.2 times half the screen width, compared as squared distances to avoid
            // a square root. For example, a width of 20 gives 12, so the limit is 144.
            float screenWidth = AppData.GetScreenWidth() / 2f * 1.2f;
            float maxDistSqr = screenWidth * screenWidth;
            // Walks the list from the end, so no entry is skipped if returning an enemy to the
            // pool removes it from the list.
            for (int i = ScenePlayerData.enemies.Count - 1; i >= 0; i--)
            {
                EnemyManager _enemyManager = ScenePlayerData.enemies[i];
                // Null entries and bosses are never moved or pooled, and only x and y count toward
                // the distance.
                if (_enemyManager && _enemyManager.EnemyStats.enemyData.IsBoss == false)
                {
                    var distSqr =
                        ((Vector2)Singleton<PlayerManager>.Instance.transform.position -
                        (Vector2)_enemyManager.transform.position).sqrMagnitude;
                    // outTime counts consecutive one-second checks spent out of range and resets
                    // as soon as the enemy is back in range. On the fifth such check, elite, tank
                    // and ranged enemies are moved back to a spawn point with the counter cleared,
                    // while all others go back to the enemy pool.
                    if (distSqr >= maxDistSqr)
                    {
                        _enemyManager.outTime++;
                        if (_enemyManager.outTime >= 5)
                        {
                            if (_enemyManager.EnemyStats.enemyData.IsElte
                                || _enemyManager.EnemyStats.enemyData.IsTank
                                || _enemyManager.EnemyStats.enemyData.IsRanged)
                            {
                                _enemyManager.outTime = 0;

                                _enemyManager.transform.position = this.mapLevelManager.GetCurSpawnEnemyPos(this.mapLevelManager.spawnRadius);
                               
                            }
                            else
                            {
                                UISingleton<EnemyPool>.Instance.ReturnToPool(_enemyManager.gameObject, _enemyManager.Id);
                            }
                        }
                    }
                    else
                    {
                        _enemyManager.outTime = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when damage numbers are turned off in the saved settings. Enemy numbers take
    /// their colour from the player's DamageFloatType flag: -1 gives green and 1 gives red, and
    /// either value is then overwritten with the Enemy type's value. Any other value gives
    /// off-white. Player numbers are orange-red, and a critical hit turns either kind gold.
    /// </summary>
    public void ShowDamage(Vector3 pos, DamageResult damage, DamageNumberType type, float scale = 1f)
    {
        if (AudioSave.Data.isShowDamage == false)
            return;

        Color _showColor = Color.white;
        if (type == DamageNumberType.Enemy)
        {
            //敌人受击-让伤害数字与主角这一击的增伤/减伤状态（道具45）同步，展示复合
            if (Singleton<PlayerManager>.Instance.DamageFloatType == -1)
            {
                _showColor = Color.green;
                Singleton<PlayerManager>.Instance.DamageFloatType = (int)DamageNumberType.Enemy;
            }
            else if (Singleton<PlayerManager>.Instance.DamageFloatType == 1)
            {
                _showColor = Color.red;
                Singleton<PlayerManager>.Instance.DamageFloatType = (int)DamageNumberType.Enemy;
            }
            else
            {
                _showColor = new Color(1f, 0.96f, 0.9f);
            }
        }
        else if (type == DamageNumberType.Player)
        {
            _showColor = new Color(0.96f, 0.28f, 0.12f);
        }

        if (damage.IsCritical)
        {
            _showColor = new Color(1f, 0.86f, 0.25f);
        }

        //受到伤害的 文字位置偏移
        Vector3 _showPos = pos;

        // Scaled-up numbers sit on a ring 0.4 to 0.8 units from the hit at a random angle, and
        // others land within 0.2 units of it.
        if (scale > 1f)
        {
            float _ringRadius = Random.Range(0.4f, 0.8f);
            float _angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
            _showPos.x += Mathf.Cos(_angle) * _ringRadius;
            _showPos.y += Mathf.Sin(_angle) * _ringRadius;
        }
        else
        {
            _showPos += (Vector3)Random.insideUnitCircle * 0.2f;
        }

        GameObject _effectGo =
            UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Damage_Number, 0);
        _effectGo.transform.position = _showPos;
        _effectGo.transform.parent = damageLayer;
        var _damageController = _effectGo.GetComponent<DamageNumber>();

        // The shown value rounds halves away from zero, so 12.5 shows as 13. The absolute damage
        // is raised to at least 1 so that its base-10 log, which widens the number by digit count,
        // never goes negative.
        int _displayDamage = (int)System.Math.Round(damage.Damage, System.MidpointRounding.AwayFromZero);
        float _absDamage = Mathf.Max(1f, Mathf.Abs(damage.Damage));
        float _widthByDamage = 1f;
        // Example: 1000 Enemy damage gives 0.98 + 3 * 0.11 = 1.31.
        if (type == DamageNumberType.Enemy)
        {
            // 5位伤害(约110000级) 接近最大宽度，3位伤害(约100级) 保持紧凑
            _widthByDamage = Mathf.Clamp(0.98f + Mathf.Log10(_absDamage) * 0.11f, 0.98f, 1.42f);
        }
        else if (type == DamageNumberType.Player)
        {
            // 回复飘字按位数自适应宽度
            _widthByDamage = Mathf.Clamp(1.05f + Mathf.Log10(_absDamage) * 0.14f, 1.05f, 1.6f);
        }

        // A critical hit widens by 18%. For example, a Player-type value of 100 gives 1.05 + 2 *
        // 0.14 = 1.33, which becomes 1.57 when critical.
        if (damage.IsCritical)
        {
            _widthByDamage *= 1.18f;
        }

        // Multiplies by the caller's scale and clamps to 0.9–2.5. At scale 2 the 1.57 above
        // becomes 3.14 and is cut to 2.5.
        float _finalScale = Mathf.Clamp(scale * _widthByDamage, 0.9f, 2.5f);
        _damageController.Initialize(_displayDamage, _showColor, type, damage.IsCritical, _finalScale);

    }

}
