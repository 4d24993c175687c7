/*
 * Drives one difficulty-factor row on the level-select screen, where a stage index is stepped with
 * plus and minus buttons. InitData loads the level's stage data, restores the saved index and sums
 * the stage values up to it. PlusValue and MinusValue change the index by one, keep the sums and
 * labels in step, pass the integer delta to selectLevel, save the index and animate the slider.
 * CheckBtn then sets which buttons work and writes the summed float into the static
 * MapLevelStageConfig. If the current map level is not cleared, it zeroes everything. InitData
 * must run before the buttons are used, since they read dt.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal class UISelectLevelParams : UISingleton<UISelectLevelParams>
{
    private const string FireFlyPrefabPath = "Prefabs/UI/UI_Fire";
    [SerializeField]
    private UISelectLevel selectLevel;
    [SerializeField]
    private TextMeshProUGUI percent;
    [SerializeField]
    private TextMeshProUGUI curValue;
    [SerializeField]
    private Button minus;
    [SerializeField]
    private Button plus;
    [SerializeField]
    private Slider slider;

    [Header("Slider Animation")]
    [SerializeField]
    private float sliderAnimDuration = 0.2f;
    [SerializeField]
    private Ease sliderAnimEase = Ease.OutCubic;

    [SerializeField]
    private MapLevelFactorType type;
    [SerializeField]
    private int typeIndex;

    [SerializeField]
    private Transform target;

    /// <summary>
    /// Fly effects spawned by this row, kept so they can be destroyed when the row is disabled.
    /// </summary>
    private readonly List<UIFireFly> _activeFireFlys = new List<UIFireFly>();
    /// <summary>
    /// Number of stages for this factor. current runs from 0 to max - 1.
    /// </summary>
    private int max;
    private int percentValue;
    private int current;
    /// <summary>
    /// Sum of mutationValue for stages 0 through current. addValue holds the same kind of sum for
    /// the float value.
    /// </summary>
    private int currentValue;
    private float addValue;
    private int _lastPlayLevel;
    private MapLevelStageData dt;
    private Sequence _scaleSequence;
    private Tween _sliderTween;
    private Vector3 _originalScale;

    public int ParamSlotIndex => typeIndex;

    void Start()
    {
        _originalScale = curValue.transform.localScale;
        UIHoldRepeat.Bind(plus, PlusValue, 0.35f, 0.08f);
        UIHoldRepeat.Bind(minus, MinusValue, 0.35f, 0.08f);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void InitData(int level)
    {
        _lastPlayLevel = level;
        // Index ordering: max comes from the level's factor list at typeIndex, or is 0 when the
        // level has no factors.
        dt = DataSource.Instance.mapLevelStageDatabase.GetData(level);
        if (dt.LevelFactors == null || dt.LevelFactors.Count == 0)
        {
            max = 0;
        }
        else
        {
            max = dt.LevelFactors[typeIndex].stageValues.Count;
        }

        // Restores the saved index and clamps it to the valid range. A saved 5 with 3 stages
        // becomes 2, and anything becomes 0 when there are no stages.
        current = GetSavedValue();
        if (current >= max)
        {
            current = max > 0 ? max - 1 : 0;
        }
        if (current < 0)
        {
            current = 0;
        }

        currentValue = 0;
        addValue = 0;
        // Stage 0 is included in the sums. With mutation values [0, 2, 3] and current 2,
        // currentValue is 0 + 2 + 3 = 5.
        for (int i = 0; i <= current && i < max; i++)
        {
            currentValue += dt.LevelFactors[typeIndex].stageValues[i].mutationValue;
            addValue += dt.LevelFactors[typeIndex].stageValues[i].value;
        }

        percentValue = 0;
        if (type == MapLevelFactorType.UpgradeDeleteDisable || type == MapLevelFactorType.UpgradeRecordDisable || type == MapLevelFactorType.UpgradeResetDisable)
        {

            percent.text = current > 0 ? "最大" : "";
        }
        else if (type == MapLevelFactorType.UpgradeCount)
        {
            // UpgradeCount counts down from 3 as the index rises. Percent types show addValue as a
            // whole percent, so 0.25 becomes "25%". Other types show the index as a share of the
            // last stage, so index 1 of 3 stages gives 50%.
            percent.text = (3 - current).ToString();
        }
        else if (type == MapLevelFactorType.EnemyShield)
        {
            percent.text = "+" + addValue.ToString();
        }
        else if (type == MapLevelFactorType.PlayerHpReduce || type == MapLevelFactorType.PlayerDamageReduce ||
                 type == MapLevelFactorType.EnemyAttack || type == MapLevelFactorType.EnemyHp ||
                 type == MapLevelFactorType.ExpReduce || type == MapLevelFactorType.EnemyCount)
        {
            percent.text = (addValue * 100f).ToString("F0") + "%";
        }
        else
        {
            percent.text = max > 1 ? (current / (float)(max - 1) * 100f).ToString("F0") + "%" : "0%";
        }

        curValue.text = currentValue.ToString();
        UpdateSlider(false);
        CheckBtn();
    }

    public void PlusValue()
    {
        AudioManager.Instance.PlaySound(AudioHash.Level_Click, 1f, 1f);
        // Both sums add the values of the stage just entered, after the increment. MinusValue
        // subtracts before decrementing, so the sums always cover stages 0 through current.
        if (current < max - 1)
        {
            SpawnAndFlyToTarget(plus != null ? plus.transform : null);
            current++;
            int addVal = dt.LevelFactors[typeIndex].stageValues[current].mutationValue;
            float addF = dt.LevelFactors[typeIndex].stageValues[current].value;
            currentValue += addVal;
            addValue += addF;
            curValue.text = currentValue.ToString();

            if (type == MapLevelFactorType.UpgradeDeleteDisable || type == MapLevelFactorType.UpgradeRecordDisable || type == MapLevelFactorType.UpgradeResetDisable)
            {
                percent.text = "最大";
            }
            else if (type == MapLevelFactorType.UpgradeCount)
            {
                percent.text = (3 - current).ToString();
            }
            else if (type == MapLevelFactorType.EnemyShield)
            {
                percent.text = "+" + addValue.ToString();
            }
            else if (type == MapLevelFactorType.PlayerHpReduce || type == MapLevelFactorType.PlayerDamageReduce ||
                     type == MapLevelFactorType.EnemyAttack || type == MapLevelFactorType.EnemyHp ||
                     type == MapLevelFactorType.ExpReduce || type == MapLevelFactorType.EnemyCount)
            {
                percent.text = (addValue * 100f).ToString("F0") + "%";
            }
            else
            {
                percent.text = (current / (float)(max - 1) * 100f).ToString("F0") + "%";
            }
            PlayScaleAnimation(curValue.transform);
            selectLevel.AddBuff(addVal);
            SaveValue();
            UpdateSlider(true);

        }

        // Runs even when the index did not move, so the buttons and the static config are
        // refreshed on every click.
        CheckBtn();
        selectLevel.RefreshAllBoardBossIcons();
    }

    public void MinusValue()
    {
        AudioManager.Instance.PlaySound(AudioHash.Level_Click, 1f, 1f);
        if (current > 0)
        {
            SpawnAndFlyFromTarget(minus != null ? minus.transform : null);
            // Reads the stage being left before current drops, which mirrors PlusValue.
            int reducedVal = dt.LevelFactors[typeIndex].stageValues[current].mutationValue;
            float reducedF = dt.LevelFactors[typeIndex].stageValues[current].value;
            current--;
            currentValue -= reducedVal;
            addValue -= reducedF;
            curValue.text = currentValue.ToString();

            if (type == MapLevelFactorType.UpgradeDeleteDisable || type == MapLevelFactorType.UpgradeRecordDisable || type == MapLevelFactorType.UpgradeResetDisable)
            {

                percent.text = "";
            }
            else if (type == MapLevelFactorType.UpgradeCount)
            {
                percent.text = (3 - current).ToString();
            }
            else if (type == MapLevelFactorType.EnemyShield)
            {
                percent.text = "+" + addValue.ToString();
            }
            else if (type == MapLevelFactorType.PlayerHpReduce || type == MapLevelFactorType.PlayerDamageReduce ||
                     type == MapLevelFactorType.EnemyAttack || type == MapLevelFactorType.EnemyHp ||
                     type == MapLevelFactorType.ExpReduce || type == MapLevelFactorType.EnemyCount)
            {
                percent.text = (addValue * 100f).ToString("F0") + "%";
            }
            else
            {
                percent.text = (current / (float)(max - 1) * 100f).ToString("F0") + "%";
            }
            PlayScaleAnimation(curValue.transform);
            selectLevel.MinusBuff(reducedVal);
            SaveValue();
            UpdateSlider(true);
        }

        CheckBtn();
        selectLevel.RefreshAllBoardBossIcons();
    }

    public void PlayScaleAnimation(Transform objTransform)
    {
        // Killing the running sequence and snapping back to the original scale keeps rapid clicks
        // from compounding the growth. The five steps take 0.5 + 0.1 + 0.1 + 0.1 + 0.4 = 1.2 s on
        // unscaled time.
        if (_scaleSequence != null && _scaleSequence.IsActive())
        {
            _scaleSequence.Kill();
        }

        objTransform.localScale = _originalScale;

        _scaleSequence = DOTween.Sequence();

        _scaleSequence.Append(objTransform.DOScale(_originalScale * 1.1f, 0.5f));
        _scaleSequence.Append(objTransform.DOScale(_originalScale * 1.15f, 0.1f));
        _scaleSequence.Append(objTransform.DOScale(_originalScale * 1.05f, 0.1f));
        _scaleSequence.Append(objTransform.DOScale(_originalScale * 1.1f, 0.1f));
        _scaleSequence.Append(objTransform.DOScale(_originalScale, 0.4f));

        _scaleSequence.SetUpdate(true);
        _scaleSequence.Play();
    }



    public int GetCurrentMutationValue()
    {
        return currentValue;
    }

    public void ResetParamsToZero()
    {
        // Falls back to the current map level when InitData has not recorded one, and loads the
        // stage data if it is missing. max is not recomputed and keeps its value from the last
        // InitData.
        if (_lastPlayLevel <= 0)
        {
            _lastPlayLevel = AppData.curMapLevel;
        }

        if (dt == null)
        {
            dt = DataSource.Instance.mapLevelStageDatabase.GetData(_lastPlayLevel);
        }

        current = 0;
        currentValue = 0;
        addValue = 0;
        percentValue = 0;

        curValue.text = "0";
        if (type == MapLevelFactorType.UpgradeDeleteDisable || type == MapLevelFactorType.UpgradeRecordDisable || type == MapLevelFactorType.UpgradeResetDisable)
        {
            percent.text = "";
        }
        else if (type == MapLevelFactorType.UpgradeCount)
        {
            percent.text = "3";
        }
        else if (type == MapLevelFactorType.EnemyShield)
        {
            percent.text = "+0";
        }
        else if (type == MapLevelFactorType.PlayerHpReduce || type == MapLevelFactorType.PlayerDamageReduce ||
                 type == MapLevelFactorType.EnemyAttack || type == MapLevelFactorType.EnemyHp ||
                 type == MapLevelFactorType.ExpReduce || type == MapLevelFactorType.EnemyCount)
        {
            percent.text = "0%";
        }
        else
        {
            percent.text = "0%";
        }

        UpdateSlider(false);
        // Saves index 0 and clears this factor's entry in the static config, so the reset carries
        // into play.
        SaveValue();
        ApplyMapLevelStageConfigBuff(0f);

        if (minus != null)
        {
            minus.interactable = false;
        }

        // Plus is enabled only when there is a second stage to reach. With max 0 its state is left
        // untouched.
        if (plus != null && max > 0)
        {
            plus.interactable = max > 1;
        }
    }

    private int GetSavedValue()
    {
        // typeIndex picks which saved field holds this row's index. Slots outside 0 to 4 restore
        // 0.
        var info = AppData.GetLastPlayInfo(_lastPlayLevel);
        switch (typeIndex)
        {
            case 0:
                return info.curEnemyAttack;
            case 1:
                return info.curEnemyHp;
            case 2:
                return info.curExpReduce;
            case 3:
                return info.curDamageReduce;
            case 4:
                return info.curHpReduce;
        }
        return 0;
    }

    private void SaveValue()
    {
        // Stamps the level id, stores the index in the slot for typeIndex, and writes the info
        // back through RecordLastPlayInfo.
        var info = AppData.GetLastPlayInfo(_lastPlayLevel);
        info.curLevel = _lastPlayLevel;
        switch (typeIndex)
        {
            case 0:
                info.curEnemyAttack = current;
                break;
            case 1:
                info.curEnemyHp = current;
                break;
            case 2:
                info.curExpReduce = current;
                break;
            case 3:
                info.curDamageReduce = current;
                break;
            case 4:
                info.curHpReduce = current;
                break;
        }
        AppData.RecordLastPlayInfo(info);
    }

    public void CheckBtn()
    {
        // On an uncleared level the row shows zero, both buttons are disabled and the config is
        // zeroed. Nothing is saved, so the stored index is kept.
        if (!AppData.IsClearLevel(AppData.curMapLevel))
        {
            current = 0;
            currentValue = 0;
            addValue = 0;
            curValue.text = "+0";
            if (type == MapLevelFactorType.UpgradeDeleteDisable || type == MapLevelFactorType.UpgradeRecordDisable || type == MapLevelFactorType.UpgradeResetDisable)
            {

                percent.text = "";
            }
            else if (type == MapLevelFactorType.UpgradeCount)
            {
                percent.text = "3";
            }
            else if (type == MapLevelFactorType.EnemyShield)
            {
                percent.text = "+0";
            }
            else if (type == MapLevelFactorType.PlayerHpReduce || type == MapLevelFactorType.PlayerDamageReduce ||
                     type == MapLevelFactorType.EnemyAttack || type == MapLevelFactorType.EnemyHp ||
                     type == MapLevelFactorType.ExpReduce || type == MapLevelFactorType.EnemyCount)
            {
                percent.text = "0%";
            }
            else
            {
                percent.text = "0%";
            }
            UpdateSlider(false);

            minus.interactable = false;
            plus.interactable = false;
            ApplyMapLevelStageConfigBuff(0f);
            return;
        }
        if (current == 0)
        {
            minus.interactable = false;
        }
        else
        {
            minus.interactable = true;
        }

        if (current == max - 1)
        {
            plus.interactable = false;
        }
        else
        {
            plus.interactable = true;
        }

        // The button states above do not need stage data, but the buff sum below does, so it is
        // skipped when the factor or its stages are missing.
        if (dt.LevelFactors == null || typeIndex >= dt.LevelFactors.Count)
        {
            return;
        }

        if (dt.LevelFactors[typeIndex].stageValues.Count == 0)
        {
            return;
        }

        // Recomputes the float sum from the data rather than using addValue. Values 0, 0.1 and
        // 0.15 at current 2 give 0.25.
        float buff = 0;
        for (int i = 0; i <= current; i++)
        {
            buff += dt.LevelFactors[typeIndex].stageValues[i].value;
        }
        ApplyMapLevelStageConfigBuff(buff);
    }

    private void ApplyMapLevelStageConfigBuff(float buff)
    {
        // Each factor type writes only its own static field. The three Upgrade...Disable types
        // become true once the sum is above zero, and other types change nothing.
        if (type == MapLevelFactorType.EnemyAttack)
        {
            MapLevelStageConfig.EnemyAttackBonus = buff;
        }
        else if (type == MapLevelFactorType.EnemyHp)
        {
            MapLevelStageConfig.EnemyHpBonus = buff;
        }
        else if (type == MapLevelFactorType.EnemyShield)
        {
            MapLevelStageConfig.EnemyShieldBonus = buff;
        }
        else if (type == MapLevelFactorType.EnemyCount)
        {
            MapLevelStageConfig.EnemyCountBonus = buff;
        }
        else if (type == MapLevelFactorType.ExpReduce)
        {
            MapLevelStageConfig.ExpReduceBonus = buff;
        }
        else if (type == MapLevelFactorType.UpgradeCount)
        {
            MapLevelStageConfig.UpgradeCountBonus = buff;
        }
        else if (type == MapLevelFactorType.PlayerDamageReduce)
        {
            MapLevelStageConfig.PlayerDamageReduceBonus = buff;
        }
        else if (type == MapLevelFactorType.PlayerHpReduce)
        {
            MapLevelStageConfig.PlayerHpReduceBonus = buff;
        }
        else if (type == MapLevelFactorType.UpgradeResetDisable)
        {
            MapLevelStageConfig.UpgradeResetDisable = buff > 0f;
        }
        else if (type == MapLevelFactorType.UpgradeDeleteDisable)
        {
            MapLevelStageConfig.UpgradeDeleteDisable = buff > 0f;
        }
        else if (type == MapLevelFactorType.UpgradeRecordDisable)
        {
            MapLevelStageConfig.UpgradeRecordDisable = buff > 0f;
        }
    }

    private void UpdateSlider(bool animated)
    {
        if (slider == null)
        {
            return;
        }

        if (_sliderTween != null && _sliderTween.IsActive())
        {
            _sliderTween.Kill();
            _sliderTween = null;
        }

        // The range is 0 to max - 1, with a floor of 1 so a single stage or none still gives a
        // non-empty range. The value then sits at 0.
        slider.minValue = 0f;
        slider.maxValue = max > 1 ? max - 1 : 1;
        float targetValue = Mathf.Clamp(current, 0, max > 1 ? max - 1 : 1);

        if (!animated)
        {
            slider.value = targetValue;
            return;
        }

        // The duration is at least 0.01 s, and the earlier tween is killed above, so each click
        // retargets from the current slider position.
        float duration = Mathf.Max(0.01f, sliderAnimDuration);
        _sliderTween = slider
            .DOValue(targetValue, duration)
            .SetEase(sliderAnimEase)
            .SetUpdate(true);
    }

    /// <summary>
    /// A fly runs from the plus button to target. SpawnAndFlyFromTarget runs the opposite way,
    /// toward minus.
    /// </summary>
    private void SpawnAndFlyToTarget(Transform from)
    {
        UIFireFly newInstance = CreateFireFlyInstance();
        if (newInstance == null || from == null)
        {
            return;
        }
        newInstance.FlyToTarget(from);
    }

    private void SpawnAndFlyFromTarget(Transform to)
    {
        UIFireFly newInstance = CreateFireFlyInstance();
        if (newInstance == null || to == null)
        {
            return;
        }
        newInstance.FlyFromTarget(to);
    }

    private void OnDisable()
    {
        DestroyActiveFireFlys();
    }

    private void OnDestroy()
    {
        DestroyActiveFireFlys();
    }

    private void DestroyActiveFireFlys()
    {
        // Walks backwards so RemoveAt does not shift entries that have not been visited yet.
        // Entries already destroyed are just dropped.
        for (int i = _activeFireFlys.Count - 1; i >= 0; i--)
        {
            UIFireFly fly = _activeFireFlys[i];
            if (fly == null)
            {
                _activeFireFlys.RemoveAt(i);
                continue;
            }

            Destroy(fly.gameObject);
            _activeFireFlys.RemoveAt(i);
        }
    }

    private void RegisterActiveFireFly(UIFireFly fly)
    {
        if (fly == null)
        {
            return;
        }

        // Drops entries Unity has already destroyed before adding, so the list does not grow with
        // dead references.
        _activeFireFlys.RemoveAll(x => x == null);
        _activeFireFlys.Add(fly);
    }

    private UIFireFly CreateFireFlyInstance()
    {
        // Returns null when there is no target or the prefab is not found in Resources. Instances
        // spawn at the target's position under its parent and are set to destroy themselves when
        // their flight completes.
        if (target == null)
        {
            return null;
        }

        UIFireFly prefab = Resources.Load<UIFireFly>(FireFlyPrefabPath);
        if (prefab == null)
        {
            return null;
        }

        UIFireFly newInstance = Instantiate(prefab, target.position, Quaternion.identity, target.parent);
        newInstance.SetTarget(target);
        newInstance.SetDestroyOnComplete(true);
        RegisterActiveFireFly(newInstance);
        return newInstance;
    }
}
