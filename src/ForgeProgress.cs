/*
 * Runs a click-to-hammer forging minigame on a UI panel. OnForgeClick checks that every non-prop
 * slot of the forge grid is filled, builds the weapon up front in PrepareWeapon (which sets the
 * hit count from the weapon's quality) and splits the five materials into random groups, one per
 * hit except the last. Each OnForgeHit shakes the panel, advances the sword and light visuals and
 * burns one group of materials into fire objects. The final hit starts OnForgeComplete, which
 * draws the fires into the sword base, clears the grid, puts the weapon in a bag and records
 * stats. isForgingWeapon blocks further hits and clicks from the final hit until one second after
 * completion, and while it or the hammer cursor is active, LateUpdate consumes the four
 * face-button presses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class ForgeProgress : MonoBehaviour
{
    /// <summary>
    /// Indexed by material quality minus one, so a quality-1 material uses element 0.
    /// </summary>
    public List<GameObject> itemFirePrefabs = new List<GameObject>();
    /// <summary>
    /// Indexed by the level from DoSwordAniamtion; only levels 1 to 5 are shown, since level 0
    /// hides the image.
    /// </summary>
    [SerializeField] public List<Sprite> swordSprites = new List<Sprite>();
    /// <summary>
    /// Indexed by the same level, 0 to 5, for all seven light images.
    /// </summary>
    [SerializeField] private List<Sprite> swordLightSprites = new List<Sprite>();
    /// <summary>
    /// Scales of Light0 to Light6 captured once in Start; DoSwordAniamtion resets each light to its
    /// entry before enlarging it.
    /// </summary>
    private List<Vector2> lightOriginalScale = new List<Vector2>();

    public GameObject clickEffect;
    public Image flashImage;
    public Material fireMaterail;
    [SerializeField] private Transform swordEffect;
    [SerializeField] private Transform swordQuality;
    [SerializeField] private Transform btnForge;
    [SerializeField] private TMPro.TextMeshProUGUI btnForgeText;

    /// <summary>
    /// Hits since the last InitData; completion starts when it reaches needClickTimes.
    /// </summary>
    public int clickTimes;
    /// <summary>
    /// Quality plus one, set by PrepareWeapon; zero until a forge starts.
    /// </summary>
    private int needClickTimes;
    private GameObject lastEffect;
    /// <summary>
    /// Entry k lists indices into the material list built in OnForgeHit that burn on hit k + 1.
    /// </summary>
    private List<List<int>> consumeCounts = new List<List<int>>();
    /// <summary>
    /// Fire objects made while burning materials; OnForgeComplete animates and destroys them.
    /// </summary>
    private List<GameObject> fireItems = new List<GameObject>();
    /// <summary>
    /// Which bag received the last forged weapon, passed to MessageManager.
    /// </summary>
    public BagGridType itemPlacePos;

    /// <summary>
    /// 锤子锻造光标存续期间：锻造流程进行中为 true；普通 UI 擦拭锤已关闭后仅短时间内仍视为 true。
    /// </summary>
    public bool IsHammerForgingActive =>
        (UIHammerCursor.Instance != null && UIHammerCursor.Instance.isActive) || isForgingWeapon;

    /// <summary>
    /// 检查非道具格子（前5个格子）是否都已填入物品
    /// </summary>
    private bool HasRequiredMaterials()
    {
        // Only non-Prop slots are required, so the blueprint slot may stay empty; an empty slot
        // dictionary counts as ready.
        foreach (var kvp in ForgeBagGrid.Instance.slots[0])
        {
            var slot = kvp.Value;
            if (slot.allowedItemType != BagItemType.Prop && slot.item == null)
            {
                return false;
            }
        }
        return true;
    }

    public void OnPlaceItemChange()
    {
        if (HasRequiredMaterials())
        {
            // White tint and bright text mark the forge button as ready; the grey branch marks it
            // as not ready.
            btnForge.GetComponent<Image>().color = new Color(1, 1, 1);
            btnForgeText.color = ColorHelp.HexToColor("ff4000");
        }
        else
        {
            btnForge.GetComponent<Image>().color = new Color(180f / 255f, 180f / 255f, 180f / 255f);
            btnForgeText.color = ColorHelp.HexToColor("340a0a");
        }
    }

    private void PlayHitSound(int clickTimes)
    {
        AudioManager.Instance.PlaySound(AudioHash.Forge_Hit, 1f, 1f);
    }

    /// <summary>
    /// Handles one hammer hit: every hit but the last burns a group of materials, and the last
    /// starts completion.
    /// </summary>
    public void OnForgeHit()
    {
        // Ignored from the final hit until DelaySetTag clears the flag.
        if (isForgingWeapon) return;
        // SetUpdate(true) runs the tween on unscaled time, so it plays even when timeScale is 0;
        // the other tweens here do the same.
        transform.GetComponent<RectTransform>().DOShakeAnchorPos(0.2f, new Vector2(Random.Range(5, 8), Random.Range(5, 8)), 15, 90)
            .SetUpdate(true);
        // Runs before the increment, so the first hit animates with clickTimes 0.
        DoSwordAniamtion();
        ++clickTimes;
        PlayHitSound(clickTimes);
        // Example: quality 3 gives needClickTimes 4, so hits 1 to 3 burn groups 0 to 2 and hit 4
        // completes.
        if (clickTimes >= needClickTimes)
        {
            isForgingWeapon = true;
            StartCoroutine(OnForgeComplete());
        }
        else
        {
            // clickTimes - 1 runs from 0 to needClickTimes - 2, matching the needClickTimes - 1
            // groups from SplitMaterials.
            var counts = consumeCounts[clickTimes - 1];

            // Rebuilt on every hit from itemDatas[0] in its order, skipping the sword base and the
            // blueprint; the indices in counts point into this list.
            List<BagItem> mats = new List<BagItem>();
            foreach (var item in ForgeBagGrid.Instance.itemDatas[0])
            {
                if (item.BagItemBase.ItemType != BagItemType.SwordBase &&
                    item.BagItemBase.ItemType != BagItemType.Prop)
                {
                    mats.Add(item);
                }
            }

            foreach (var bagMatIdx in counts)
            {
                var mat = mats[bagMatIdx];
                // Quality enum minus one picks the prefab, so quality 1 maps to
                // itemFirePrefabs[0].
                int matIndex = (int)mat.BagItemBase.GetQualityType() - 1;
                GameObject prefab = itemFirePrefabs[matIndex];
                GameObject tempObj = Instantiate(prefab, transform);
                fireItems.Add(tempObj);

                // The fire sits slightly below the material in world units and starts at zero
                // scale, so it stays invisible until the sequence grows it.
                Vector3 offset = new Vector3(0, 0.1f, 0);
                tempObj.transform.position = mat.transform.position - offset;
                tempObj.transform.localScale = Vector3.zero;
                tempObj.SetActive(true);

                mat.GetComponent<Image>().material = fireMaterail;
                mat.GetComponent<Image>().material.SetFloat("_RedIntensity", 0);

                // Ramps the shader's _RedIntensity from 0 to 2 over 0.7 seconds.
                DOTween.To(() => mat.GetComponent<Image>().material.GetFloat("_RedIntensity"),
                        x => mat.GetComponent<Image>().material.SetFloat("_RedIntensity", x), 2f, 0.7f)
                    .SetEase(Ease.Linear)
                    .SetUpdate(true);


                // Timeline: scale to 1.6 over 0–0.2 s; the shake joins the 0.2 s interval and runs
                // 0.2–0.5 s; shrink 0.5–0.7 s, then hide; the fire grows to 400 over 0.7–0.9 s and
                // settles to 200 by 1.1 s.
                Sequence seq = DOTween.Sequence();
                seq.SetUpdate(true);
                var rect = mat.GetComponent<RectTransform>();
                seq.Append(rect.DOScale(Vector3.one * 1.6f, 0.2f)
                    .SetEase(Ease.OutQuad));
                seq.AppendInterval(0.2f);
                seq.Join(rect.DOShakeAnchorPos(0.3f, new Vector2(10, 10), 30, 90, true));
                seq.Append(rect.DOScale(Vector3.zero, 0.2f)
                    .SetEase(Ease.InQuad));
                seq.AppendCallback(() => mat.gameObject.SetActive(false));

                seq.Append(tempObj.transform.DOScale(Vector3.one * 400, 0.2f)
                    .SetEase(Ease.OutQuad));
                seq.Append(tempObj.transform.DOScale(Vector3.one * 200, 0.2f)
                    .SetEase(Ease.InQuad));
                // The long shake is made inside a callback, so it is not part of seq;
                // OnForgeComplete stops it with DOTween.Kill on the fire's transform.
                seq.AppendCallback(() => tempObj.transform.DOShakePosition(120f, new Vector3(3, 3), 40, 30f, true)
                    .SetUpdate(true));
            }
        }
    }

        /// <summary>
        /// Shuffles 0..total-1 (Fisher–Yates), then cuts the result into n consecutive groups of at
        /// least one index each. Example, total 5 and n 3: the first size is 1 to 3, say 2; the
        /// second may be 1 or 2 with 3 left; the last takes the rest. Quality 0 gives n = 0 and an
        /// empty list, and the single hit then completes at once.
        /// </summary>
        List<List<int>> SplitMaterials(int total, int n)
        {
            // 1. 生成乱序数组
            List<int> arr = new List<int>();
            for (int i = 0; i < total; i++)
                arr.Add(i);

            for (int i = 0; i < arr.Count; i++)
            {
                // The integer Random.Range excludes its upper bound, so rand falls in [i, Count -
                // 1].
                int rand = UnityEngine.Random.Range(i, arr.Count);
            
                (arr[i], arr[rand]) = (arr[rand], arr[i]);
            }

            // 2. 拆成 n 份
            List<List<int>> parts = new List<List<int>>();

            int remain = total;
            int remainGroups = n;
            int start = 0;

            for (int i = 0; i < n; i++)
            {
                int min = 1;
                // Leaves at least one index for each group still to come.
                int max = remain - (remainGroups - 1);

                // The last group takes the remainder, so every index is used exactly once.
                int size = (i == n - 1) ? remain : Random.Range(min, max + 1);
                var part = arr.GetRange(start, size);

                parts.Add(part);

                start += size;
                remain -= size;
                remainGroups--;
            }

            return parts;
        }

    public void OnForgeClick()
    {
        if (!HasRequiredMaterials())
        {
            // The prompt text comes from the prompts database by key.
            InfoPromptManager.Instance.Show(Singleton<DataSource>.Instance.promptsDatabase.GetData("请放置剑胚并集齐 5 种锻造素材").Content, 2f);
            return;
        }

        if (isForgingWeapon) return;

        UISingleton<UIForge>.Instance.btnQuastion.SetActive(false);
        UISingleton<UIForge>.Instance.OnStartForge();
        ForgeBagGrid.Instance.HideAttrRange();
        // Must run before SplitMaterials, because it sets needClickTimes.
        PrepareWeapon();

        ForgeBagGrid.Instance.isDragDisabled = true;
        //生成动画
        var consumeTotalCount = 5;
        // Assumes the list rebuilt in OnForgeHit holds at least five materials.
        consumeCounts = SplitMaterials(consumeTotalCount, needClickTimes - 1);
        fireItems.Clear();
        ForgeBagGrid.Instance.rateRoot.SetActive(false);
        // Only the first Prop slot is handled: it is hidden even when empty, and a blueprint in it
        // moves to the blueprint box and is drawn on top.
        foreach (var kvp in ForgeBagGrid.Instance.slots[0])
        {
            var slot = kvp.Value;
            //有且仅能有一个道具，进行选择并执行表现逻辑
            if (slot.allowedItemType == BagItemType.Prop)
            {
                slot.gameObject.SetActive(false);
                if (slot.item == null) break;
                ForgeBagGrid.Instance.bluePrintBox.SetActive(true);
                slot.item.transform.GetComponent<RectTransform>().DOAnchorPos(
                    ForgeBagGrid.Instance.bluePrintBox.GetComponent<RectTransform>().anchoredPosition, 0.3f
                ).SetUpdate(true);
                slot.item.transform.SetAsLastSibling();
                break;
            }
        }
    }


    /// <summary>
    /// Resets the counters and visuals each time the panel is shown.
    /// </summary>
    private void OnEnable()
    {
        InitData();
        isForgingWeapon = false;
    }

    private void OnDisable()
    {
        if (lastEffect) Destroy(lastEffect);
        // Cancels pending effect deletions and DelaySetTag, so the flag is cleared here directly.
        StopAllCoroutines();
        isForgingWeapon = false;
        UIHammerCursor.Instance.DisableHammerCursor();
        
        if (ForgeBagGrid.Instance != null)
        {
            ForgeBagGrid.Instance.isDragDisabled = false;
        }
    }

    /// <summary>
    /// Clears counters and drag lock, hides the quality image and makes all seven lights
    /// transparent.
    /// </summary>
    private void InitData()
    {
        ForgeBagGrid.Instance.isDragDisabled = false;
        clickTimes = 0;
        needClickTimes = 0;
        lastEffect = null;
        swordQuality.gameObject.SetActive(false);
        OnPlaceItemChange();

        // Requires children named Light0 to Light6.
        for (int i = 0; i < 7; i++)
        {
            transform.Find("Light" + i).gameObject.GetComponent<Image>().gameObject.GetComponent<Image>().color =
                new Color(1, 1, 1, 0);
        }
    }

    /// <summary>
    /// Relies on HasRequiredMaterials: the sword-base slot supplies the hilt data and each other
    /// non-Prop slot supplies a material id.
    /// </summary>
    private void PrepareWeapon()
    {
        var mats = new List<int>();
        SwordHiltData swordBase = null;
        PropData propData;
        foreach (var kvp in ForgeBagGrid.Instance.slots[0])
        {
            var slot = kvp.Value;
            if (slot.allowedItemType != BagItemType.Prop)
            {
                if (slot.allowedItemType == BagItemType.SwordBase)
                    swordBase = slot.item.BagItemBase as SwordHiltData;
                else
                    mats.Add((slot.item.BagItemBase as MaterialData).Id);
            }
        }

        propData = ForgeBagGrid.Instance.GetCurBlueprint();
        // -1 when no blueprint is present; otherwise the first StarEffectBonus, truncated to int.
        int rateBonus = -1;
        if (propData != null)
            rateBonus = (int)propData.StarEffectBonus[0];

        // Captured before the weapon is created so that completion knows whether to consume the
        // pity.
        forgeUsedForcedOverlimit = AppData.IsOverlimitForgeReady();
        tempWeaponData = WeaponFactory.CreateWeapon(swordBase, mats, rateBonus);
        // Example: Quality 2 gives three hits.
        needClickTimes = ((int)tempWeaponData.Quality) + 1;
    }
    private bool forgeUsedForcedOverlimit;

    private void DoForgeAnimation()
    {
        if (lastEffect) Destroy(lastEffect);
        var effect = Instantiate(clickEffect, transform);
        effect.transform.localPosition = new Vector2(0, -70f);
        StartCoroutine(DeleteEffect(effect, 0.25f));
        lastEffect = effect;

        // Stops earlier button tweens so rapid presses do not stack.
        btnForge.DOKill();

        Vector3 originScale = btnForge.localScale;
        Vector3 targetScale = originScale * 1.10f;
        float[] angleSeq = { 6f, 0f, -6f };
        // The tilt cycles through 6, 0 and -6 degrees as clickTimes rises.
        float angle = angleSeq[clickTimes % 3];

        Sequence seq = DOTween.Sequence();
        seq.SetUpdate(true);

        seq.Append(btnForge.DOScale(targetScale, 0.1f).SetEase(Ease.OutBack));
        seq.Join(btnForge.DORotate(new Vector3(0, 0, angle), 0.1f, RotateMode.Fast));
        seq.Append(btnForge.DOScale(originScale, 0.07f).SetEase(Ease.OutElastic));
        seq.Join(btnForge.DORotate(Vector3.zero, 0.07f, RotateMode.Fast));
    }

    private void DoSwordAniamtion()
    {
        // Maps clickTimes % 7 to a level: 0 and 1 give 0, hiding the quality image, and 2 to 6
        // give 1 to 5. Example: clickTimes 3 gives level 2.
        int[] swordState = new int[] { 0, 0, 1, 2, 3, 4, 5 };
        int QualityLevel = swordState[clickTimes % 7];

        if (QualityLevel >= 1)
        {
            swordQuality.gameObject.SetActive(true);
            swordQuality.gameObject.GetComponent<Image>().sprite = swordSprites[QualityLevel];
        }
        else
        {
            swordQuality.gameObject.SetActive(false);
        }

        for (int i = 0; i < 7; i++)
        {
            var img = transform.Find("Light" + i).gameObject.GetComponent<Image>();
            img.sprite = swordLightSprites[QualityLevel];
            img.transform.localScale = lightOriginalScale[i];
            img.gameObject.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            // Lights up to index clickTimes % 7 fade in at a random 1 to 1.3 times their original
            // scale; the rest stay transparent.
            if (i <= clickTimes % 7)
            {
                float time = Random.Range(1f, 1.3f);
                img.transform.localScale = lightOriginalScale[i] * time;
                img.gameObject.GetComponent<Image>().DOFade(1, 0.25f).SetUpdate(true);
            }
        }

        // Flash: fades in while scaling to 1.1 over about 0.2 seconds, then fades out over 0.1.
        swordEffect.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        var sc = new Vector2(1f, 1f) * 1.1f;
        Sequence seq = DOTween.Sequence();
        seq.SetUpdate(true);
        seq.Append(swordEffect.DOScale(sc, 0.2f).SetEase(Ease.OutBack));
        seq.Join(swordEffect.gameObject.GetComponent<Image>().DOFade(1, 0.25f));
        seq.Append(swordEffect.DOScale(sc, 0.1f).SetEase(Ease.OutBack));
        seq.Join(swordEffect.gameObject.GetComponent<Image>().DOFade(0, 0.1f));
        seq.AppendCallback(() => { });
    }

    private IEnumerator DeleteEffect(GameObject obj, float time)
    {
        // Real time, so the effect is removed even when timeScale is 0.
        yield return new WaitForSecondsRealtime(time);
        Destroy(obj);
    }

    /// <summary>
    /// Set on the final hit; cleared by DelaySetTag one second after completion, or on enable and
    /// disable.
    /// </summary>
    private bool isForgingWeapon = false; // 防止重复触发锻造
    private WeaponData tempWeaponData;
    /// <summary>
    /// Scales are read after OnEnable's InitData, which only changes colors, so the saved scales
    /// are the prefab values.
    /// </summary>
    private void Start()
    {
        InitData();
        for (int i = 0; i < 7; i++)
        {
            lightOriginalScale.Add(transform.Find("Light" + i).localScale);
        }
    }

    /// <summary>
    /// Each frame while forging, marks any face button pressed this frame as consumed in
    /// UINavInputGuard, unless it already is.
    /// </summary>
    void LateUpdate()
    {
        if (!IsHammerForgingActive) return;
        BlockConflictingForgeInputs();
    }

    static void BlockConflictingForgeInputs()
    {
        if (GameInput.ButtonSouthPressedThisFrame()
            && !UINavInputGuard.IsSouthConsumed)
        {
            UINavInputGuard.TryConsumeSouth();
        }

        if (GameInput.ButtonEastPressedThisFrame()
            && !UINavInputGuard.IsEastConsumed)
        {
            UINavInputGuard.TryConsumeEast();
        }

        if (GameInput.ButtonWestPressedThisFrame()
            && !UINavInputGuard.IsWestConsumed)
        {
            UINavInputGuard.TryConsumeWest();
        }

        if (GameInput.ButtonNorthPressedThisFrame()
            && !UINavInputGuard.IsNorthConsumed)
        {
            UINavInputGuard.TryConsumeNorth();
        }
    }

    /// <summary>
    /// Returns the first sword-base item in the forge grid, or null.
    /// </summary>
    BagItem GetSwordItem()
    {
        foreach (var item in ForgeBagGrid.Instance.itemDatas[0])
        {
            if (item.BagItemBase.ItemType == BagItemType.SwordBase)
            {
                return item;
            }
        }
        return null;
    }

    private IEnumerator OnForgeComplete()
    {
        var swordBase = GetSwordItem();
        Vector3 focusPos = swordBase.transform.position;

        float animTime = 0.8f;

        for (int i = 0; i < fireItems.Count; i++)
        {
            GameObject fireObj = fireItems[i];
            // Spreads the targets around the sword: three fires get offsets -0.25, 0 and 0.25.
            float offsetY = (i - (fireItems.Count - 1) / 2f) * 0.25f;
            Vector3 targetPos = focusPos + new Vector3(0, offsetY, 0);
            Vector3 dir = (targetPos - fireObj.transform.position).normalized;
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + 90f;
            // Kills the 120-second shake and any leftover tweens on this transform before the
            // flight.
            DOTween.Kill(fireObj.transform);
            Sequence seq = DOTween.Sequence();
            seq.SetUpdate(true);
            seq.Join(fireObj.transform
                .DORotate(new Vector3(0, 0, angle), animTime * 0.3f, RotateMode.Fast)
                .SetEase(Ease.OutQuad));
            seq.Join(fireObj.transform
                .DOMove(targetPos, animTime)
                .SetEase(Ease.OutQuad));
            seq.Join(fireObj.transform
                .DOScale(Vector3.one * 0f, animTime)
                .SetEase(Ease.InQuad));
            seq.Join(fireObj.GetComponent<SpriteRenderer>()
                .DOFade(0, animTime).SetEase(Ease.Linear));

            // Timed to match the tween length, so each fire is removed as it vanishes.
            Destroy(fireObj, animTime);
            seq.Play();
        }

        yield return new WaitForSecondsRealtime(animTime);
        // Picks a random placed material for the possible refund; stays -1 if there is none.
        int matId = -1;
        var matDic = ForgeBagGrid.Instance.slots[0].Values.Where(kvp => kvp.item && kvp.item.BagItemBase.ItemType == BagItemType.Materail)
            .ToList();
        if (matDic.Count > 0)
        {
            var randomKvp = matDic[UnityEngine.Random.Range(0, matDic.Count)];
            matId = (randomKvp.item.BagItemBase as MaterialData).Id;
        }

        // Removes and destroys every item in the grid, including the sword base and the blueprint.
        foreach (var kvp in ForgeBagGrid.Instance.slots[0])
        {
            var slot = kvp.Value;
            if (slot.item)
            {
                var tempItem = slot.item.gameObject;
                ForgeBagGrid.Instance.RemoveItem(slot.item);
                Destroy(tempItem);
            }
        }

        ForgeBagGrid.Instance.bluePrintBox.SetActive(false);
        InitData();
        // InitData cleared the drag lock, so it is set again to keep the grid locked.
        ForgeBagGrid.Instance.isDragDisabled = true;

        // Fallback order: with storage shown, storage and then temp storage; otherwise player bag,
        // then storage (switching the view to it), then temp storage.
        BagItem result = null;
        if (UISingleton<UIForge>.Instance.isShowStorage)
        {
            result = StorageBagGrid.Instance.AddItem(tempWeaponData);
            if (result)
            {
                itemPlacePos = BagGridType.StorageBag;
                StorageBagGrid.Instance.GoToPage(result.pageInBag);
            }
            else
            {
                result = TempStorageBagGrid.Instance.AddItem(tempWeaponData);
                itemPlacePos = BagGridType.TempStorageBag;
            }
        }
        else
        {
            result = PlayerBagGrid.Instance.AddItem(tempWeaponData);
            itemPlacePos = BagGridType.PlayerBag;
            if (result == null)
            {
                result = StorageBagGrid.Instance.AddItem(tempWeaponData);
                if (result)
                {
                    itemPlacePos = BagGridType.StorageBag;
                    UISingleton<UIForge>.Instance.OnClickStorage();
                    StorageBagGrid.Instance.GoToPage(result.pageInBag);
                }
                else
                {
                    result = TempStorageBagGrid.Instance.AddItem(tempWeaponData);
                    itemPlacePos = BagGridType.TempStorageBag;
                }
            }
        }

        MessageManager.Instance.ShowMessage(tempWeaponData, itemPlacePos);
        UISingleton<UIForge>.Instance.OnEndForge();
        WeaponForgeStats.Instance.Show(result);
        ForgeBagGrid.Instance.btnQuestion?.SetActive(false);
        ForgeBagGrid.Instance.btnForge?.SetActive(false);
        StartCoroutine(DelaySetTag());

        foreach (var kvp in ForgeBagGrid.Instance.slots[0])
        {
            var slot = kvp.Value;
            if (slot.allowedItemType == BagItemType.Prop)
            {
                slot.gameObject.SetActive(true);
                break;
            }
        }

        GuideTaskManager.UpdateProgress(GuideTaskType.Forge, 0, 1);
        AppData.RecordForgeTimes(1);
        if (forgeUsedForcedOverlimit)
        {
            AppData.ConsumeOverlimitForgePity();
            forgeUsedForcedOverlimit = false;
        }
        AchieveManager.OnWeaponForged(tempWeaponData.Quality);
        //材料返还
        if (Random.Range(0f, 1f) < TalentManager.talentBonus.materialReturnProb)
        {
            AppData.AddItemByOrder(Singleton<DataSource>.Instance.materialsDatabase.GetData(matId));
        }

        // Records the weapon as obtained only when its shape maps to a positive item id.
        int shapeId = (result.BagItemBase as WeaponData).ShapeId;
        if (AppData.GetItemIdByWeaponId(shapeId) > 0)
            AppData.RecordWeaponObtained(shapeId);
    }

    /// <summary>
    /// Keeps isForgingWeapon set for one real-time second after completion, so a hit or click right
    /// away is still ignored.
    /// </summary>
    private IEnumerator DelaySetTag()
    {
        yield return new WaitForSecondsRealtime(1f);
        isForgingWeapon = false;
    }
}
