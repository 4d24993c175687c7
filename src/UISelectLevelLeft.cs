/*
 * Fills the left panel of level selection for a level and a disease tier. SetModeLevel reads the
 * level's stage rewards from DataSource, taking entry 0 as the base and entry [disease] as the
 * chosen tier. It writes the base values with the tier's gains in green, toggles the up arrows and
 * tweens the progress slider. It also rebuilds one icon per special material of the tier and
 * stores the tier in the static MapLevelStageConfig.mapLevelStageReward. curDisease remembers the
 * last tier shown, so the label pulse plays only on a tier change or on init.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UISelectLevelLeft : UISingleton<UISelectLevelLeft>
{
    [SerializeField] private TextMeshProUGUI diseaseLevel;

    [SerializeField] private TextMeshProUGUI curLevel;
    [SerializeField] private TextMeshProUGUI nextLevel;
    [SerializeField] private Slider progress;
    [SerializeField] private TextMeshProUGUI attackValue;
    [SerializeField] private TextMeshProUGUI attackIntervalValue;
    [SerializeField] private TextMeshProUGUI lowMaterialValue;
    [SerializeField] private TextMeshProUGUI highMaterialValue;
    [SerializeField] private TextMeshProUGUI goldValue;
    [SerializeField] private TextMeshProUGUI propValue;
    [SerializeField] private Image attackUp;
    [SerializeField] private Image attackIntervalUp;
    [SerializeField] private Image goldUp;
    [SerializeField] private Image propUp;

    [SerializeField] private GameObject AreaSpecial;
    [SerializeField] private GameObject areaSpecialPropPrefabs;

    /// <summary>
    /// Holds one object per tier. At most one entry is active at a time, chosen by the clamped
    /// tier.
    /// </summary>
    [SerializeField] private GameObject[] diseaseLevelImages;

    /// <summary>
    /// Holds the icons spawned by the last SetModeLevel call; each call destroys them and builds
    /// new ones.
    /// </summary>
    private List<GameObject> areaSpecialPropInstances = new();

    private Vector3 _originalScale;

    /// <summary>
    /// Holds the tier shown last. It is compared with the incoming tier to decide whether to play
    /// the pulse animation.
    /// </summary>
    private int curDisease;

    // Start is called before the first frame update
    void Start()
    {
        // Shows the tier-0 image before any level has been set.
        curDisease = 0;
        _originalScale = diseaseLevel.transform.localScale;
        RefreshDiseaseLevelImage(curDisease);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void InitLevel(int level)
    {
        Singleton<DataSource>.Instance.mapLevelStageDatabase.GetData(level);
    }

    /// <summary>
    /// disease must be a valid index into StageRewards; an out-of-range value throws. percent is
    /// the slider's target value.
    /// </summary>
    public void SetModeLevel(int level, int disease, float percent, bool isInit = false)
    {
        //变化值
        MapLevelStageReward curMapLevelStage = Singleton<DataSource>.Instance.mapLevelStageDatabase.GetData(level).StageRewards[0];

        // With disease 2, the labels read "lv2" and "lv3".
        curLevel.text = "lv" + disease;
        nextLevel.text = "lv" + (disease+1);
        //left
        diseaseLevel.text = disease + "";
        // isInit forces the pulse even when the tier equals the one already shown.
        if (isInit || disease != curDisease)
        {
            PlayScaleAnimation(diseaseLevel.transform, 1.5f);
            PlayScaleAnimation(curLevel.transform, 1.15f);
            PlayScaleAnimation(nextLevel.transform, 1.15f);
        }
        curDisease = disease;
        RefreshDiseaseLevelImage(curDisease);
        // Every gain below is measured from the base entry 0 to this tier. The entry is also
        // stored in the static config field, replacing the one from the last call.
        MapLevelStageReward levelUpMapLevelStage = Singleton<DataSource>.Instance.mapLevelStageDatabase.GetData(level).StageRewards[disease];
        MapLevelStageConfig.mapLevelStageReward = levelUpMapLevelStage;
        // The up arrows change only their alpha and keep their colour. They are visible for any
        // tier above 0 and hidden at tier 0.
        if (disease > 0)
        {
            var attackUpColor = attackUp.color;
            attackUpColor.a = 1f;
            attackUp.color = attackUpColor;

            var attackIntervalUpColor = attackIntervalUp.color;
            attackIntervalUpColor.a = 1f;
            attackIntervalUp.color = attackIntervalUpColor;

            var goldUpColor = goldUp.color;
            goldUpColor.a = 1f;
            goldUp.color = goldUpColor;

            var propUpColor = propUp.color;
            propUpColor.a = 1f;
            propUp.color = propUpColor;
        }
        else
        {
            var attackUpColor = attackUp.color;
            attackUpColor.a = 0;
            attackUp.color = attackUpColor;

            var attackIntervalUpColor = attackIntervalUp.color;
            attackIntervalUpColor.a = 0;
            attackIntervalUp.color = attackIntervalUpColor;

            var goldUpColor = goldUp.color;
            goldUpColor.a = 0;
            goldUp.color = goldUpColor;

            var propUpColor = propUp.color;
            propUpColor.a = 0;
            propUp.color = propUpColor;
        }


        // Gains are absolute differences and are always written with "+". Base attack (10, 20) and
        // tier attack (14, 26) give gains of 4 and 6.
        int attackMinDiff = Mathf.Abs(levelUpMapLevelStage.SwordAttackRange.x - curMapLevelStage.SwordAttackRange.x);
        int attackMaxDiff = Mathf.Abs(levelUpMapLevelStage.SwordAttackRange.y - curMapLevelStage.SwordAttackRange.y);

        float intervalMinDiff = Mathf.Abs(levelUpMapLevelStage.SwordAttackIntervalRange.x - curMapLevelStage.SwordAttackIntervalRange.x);
        float intervalMaxDiff = Mathf.Abs(levelUpMapLevelStage.SwordAttackIntervalRange.y - curMapLevelStage.SwordAttackIntervalRange.y);

        // Drop bonuses are fractions turned into percentage points. A base of 0.10 and a tier of
        // 0.25 give a gain of 15, shown as "+15.0%".
        float coinDiff = Mathf.Abs(levelUpMapLevelStage.DropCoinBonus - curMapLevelStage.DropCoinBonus) * 100;
        float itemDiff = Mathf.Abs(levelUpMapLevelStage.DropItemBonus - curMapLevelStage.DropItemBonus) * 100;
        if (disease > 0)
        {
            // With the numbers above, this reads "10(+4) ~ 20(+6)", with each gain wrapped in
            // TextMeshPro green colour tags. Intervals use two decimals.
            attackValue.text = curMapLevelStage.SwordAttackRange.x + "(<color=#00FF00>+" + attackMinDiff + "</color>)" + " ~ " + curMapLevelStage.SwordAttackRange.y + "(<color=#00FF00>+" + attackMaxDiff + "</color>)";
            attackIntervalValue.text = curMapLevelStage.SwordAttackIntervalRange.x + "(<color=#00FF00>+" + intervalMinDiff.ToString("F2") + "</color>)" + " ~ " + curMapLevelStage.SwordAttackIntervalRange.y + "(<color=#00FF00>+" + intervalMaxDiff.ToString("F2") + "</color>)";
        }
        else
        {
            attackValue.text = curMapLevelStage.SwordAttackRange.x + " ~ " + curMapLevelStage.SwordAttackRange.y;
            attackIntervalValue.text = curMapLevelStage.SwordAttackIntervalRange.x + " ~ " + curMapLevelStage.SwordAttackIntervalRange.y;
        }
        // The material descriptions come from the chosen tier itself, not from the base.
        highMaterialValue.text = levelUpMapLevelStage.MaxDesc;
        lowMaterialValue.text = levelUpMapLevelStage.MinDesc;
        if (disease > 0)
        {
            // A base bonus of 0.10 with a tier of 0.25 reads "+10%(+15.0%)".
            goldValue.text = "+" + (curMapLevelStage.DropCoinBonus * 100) + "%(<color=#00FF00>+" + coinDiff.ToString("F1") + "%</color>)";
            propValue.text = "+" + (curMapLevelStage.DropItemBonus * 100) + "%(<color=#00FF00>+" + itemDiff.ToString("F1") + "%</color>)";
        }
        else
        {
            // At tier 0, the base and the tier are the same entry, so the plain value is shown.
            goldValue.text = "+" + (levelUpMapLevelStage.DropCoinBonus * 100) + "%";
            propValue.text = "+" + (levelUpMapLevelStage.DropItemBonus * 100) + "%";
        }

        // A zero target first kills any running tween, completing it, then snaps the slider to 0,
        // so no fill tween lands after the reset. Other values tween over 0.2 s in unscaled time.
        if (percent == 0)
        {
            progress.DOKill(true);
            progress.value = 0;
        }
        else
            progress.DOValue(percent, 0.2f).SetEase(Ease.OutQuad).SetUpdate(true);
        // Old icons are cleared before the checks below, so a missing prefab, container or id list
        // leaves the area empty.
        ClearAreaSpecialProps();

        if (areaSpecialPropPrefabs != null && AreaSpecial != null &&
            levelUpMapLevelStage.SpecialMaterialIds != null)
        {
            MaterialsDatabase materialsDatabase = Singleton<DataSource>.Instance.materialsDatabase;
            if (materialsDatabase != null)
            {
                foreach (int materialId in levelUpMapLevelStage.SpecialMaterialIds)
                {
                    // Each id is found by a linear search over all materials. Ids with no match or
                    // no icon produce nothing, and a repeated id produces a repeated icon.
                    MaterialData materialData = null;
                    foreach (var data in materialsDatabase.GetDatas())
                    {
                        if (data.Id == materialId)
                        {
                            materialData = data;
                            break;
                        }
                    }

                    if (materialData != null && materialData.Icon != null)
                    {
                        GameObject propInstance = Instantiate(areaSpecialPropPrefabs, AreaSpecial.transform);
                        propInstance.SetActive(true);

                        // 设置道具图标
                        var itemTransform = propInstance.transform.Find("Item");
                        // Prefers the Image on a child named "Item", and otherwise takes the first
                        // Image in the instance, inactive ones included. An "Item" child without
                        // an Image gets no sprite.
                        Image itemImage = itemTransform != null
                            ? itemTransform.GetComponent<Image>()
                            : propInstance.GetComponentInChildren<Image>(true);
                        if (itemImage != null)
                        {
                            itemImage.sprite = materialData.Icon;
                        }

                        areaSpecialPropInstances.Add(propInstance);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame. Entries already destroyed are skipped, and the
    /// list is emptied in every case.
    /// </summary>
    private void ClearAreaSpecialProps()
    {
        foreach (var prop in areaSpecialPropInstances)
        {
            if (prop != null)
                Destroy(prop);
        }
        areaSpecialPropInstances.Clear();
    }

    /// <summary>
    /// Pulses a transform starting from scale 1. For target 1.5 it goes to 1.5, 1.6, 1.4 and 1.5,
    /// then back to 1, over 0.55 s.
    /// </summary>
    public void PlayScaleAnimation(Transform objTransform, float targetScale)
    {
        // Killing running tweens and resetting to one first lets a new pulse start from the same
        // size when tiers change quickly.
        objTransform.DOKill();
        objTransform.localScale = Vector3.one;
        Vector3 originalScale = Vector3.one;

        Sequence sequence = DOTween.Sequence();
        sequence.Append(objTransform.DOScale(originalScale * targetScale, 0.2f)); // 放大
        sequence.Append(objTransform.DOScale(originalScale * (targetScale + 0.1f), 0.05f)); // 再放大一下
        sequence.Append(objTransform.DOScale(originalScale * (targetScale - 0.1f), 0.05f)); // 缩小一点
        sequence.Append(objTransform.DOScale(originalScale * (targetScale), 0.05f)); // 恢复正常
        sequence.Append(objTransform.DOScale(originalScale, 0.2f)); //缩小
        // When the sequence is killed, including when it ends, the scale is put back to exactly
        // one. The null check covers a transform destroyed before then.
        sequence.OnKill(() =>
        {
            if (objTransform != null)
                objTransform.localScale = Vector3.one;
        });
        // Unscaled time lets the pulse play while timeScale is 0.
        sequence.SetUpdate(true);
        sequence.Play();
    }

    /// <summary>
    /// 获取品质名称
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    string GetQualityType(QualityType type)
    {
        // Maps each of the five quality values to the Content of a prompt entry; any other value
        // returns an empty string.
        string name = "";
        switch (type)
        {
            case QualityType.White:
                name = Singleton<DataSource>.Instance.promptsDatabase.GetData("普通").Content;
                break;
            case QualityType.Green:
                name = Singleton<DataSource>.Instance.promptsDatabase.GetData("优秀").Content;
                break;
            case QualityType.Blue:
                name = Singleton<DataSource>.Instance.promptsDatabase.GetData("精良").Content;
                break;
            case QualityType.Purple:
                name = Singleton<DataSource>.Instance.promptsDatabase.GetData("史诗").Content;
                break;
            case QualityType.Orange:
                name = Singleton<DataSource>.Instance.promptsDatabase.GetData("传说").Content;
                break;
        }
        return name;
    }

    private void RefreshDiseaseLevelImage(int disease)
    {
        if (diseaseLevelImages == null || diseaseLevelImages.Length == 0)
            return;

        // With 3 images, tier 5 shows index 2 and a negative tier shows index 0. Null entries are
        // skipped.
        int imageIndex = Mathf.Clamp(disease, 0, diseaseLevelImages.Length - 1);
        for (int i = 0; i < diseaseLevelImages.Length; i++)
        {
            if (diseaseLevelImages[i] != null)
            {
                diseaseLevelImages[i].SetActive(i == imageIndex);
            }
        }
    }
}
