/*
 * Turns a drop source into spawned pickup objects and scatters them with jump tweens.
 * GetAllDropItems first rolls which drop types and counts come out, then spawns pooled effect
 * objects for them under the game manager's effect layer. Enemy sources use a drop group matched
 * on their boss, elite, tank or normal sub type, and other sources use a group looked up by source
 * type. Each group resolves either as one weighted pick or as an independent chance roll per item.
 * Chest-like sources may add one bonus weapon, guarded by
 * ScenePlayerData.specialSuperWeaponDropped. Normal-monster rare drops go through DropTracker's
 * cooldown and pity counters, and DoDrop animates a list of spawned objects outward from a target.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Every member is static, so no instance of this MonoBehaviour holds state for the drop logic.
/// </summary>
public class DropGroupManager : MonoBehaviour
{
    /// <summary>
    /// Moves every object in dropObjs onto target at uniform scale dropScale, then starts one
    /// DOTween jump per object. A lone object hops in place, and several objects land on a ring
    /// around the target. An empty list does nothing.
    /// </summary>
    public static void DoDrop(Transform target, List<GameObject> dropObjs, float dropScale = 1f)
    {
        for (int i = 0; i < dropObjs.Count; i++)
        {
            GameObject dropObj = dropObjs[i];
            dropObj.transform.position = target.position;
            dropObj.transform.localScale = Vector3.one * dropScale;
            // Float Random.Range includes both ends, so the ring radius is 0.3 to 0.6 and the jump
            // lasts 0.3 to 0.5 seconds; jumpDis is only used when there are several objects.
            float jumpDis = Random.Range(.3f, .6f);
            float jumpTime = Random.Range(.3f, .5f);
            // With exactly one object, the jump ends on the target's own position with a 0.4 arc
            // height, so the object bounces in place rather than scattering.
            if (dropObjs.Count == 1)
            {
                Vector3 tPos = target.transform.position;
                Sequence seq = DOTween.Sequence();
                // This sequence has no SetUpdate(true), so it does not get the unscaled-time
                // update the multi-drop branch sets.
                seq.Append(dropObj.transform.DOJump(tPos, 0.4f, 1, jumpTime).SetEase(Ease.OutQuad));
            }
            else
            {
                // Vector3.zero means no landing spot found yet; up to 20 random directions are
                // tried before giving up.
                Vector3 tPos = Vector3.zero;
                for (int n = 0; n < 20; n++)
                {
                    // A normalized insideUnitCircle is a unit 2D direction, so the candidate sits
                    // exactly jumpDis from the target on the XY plane and keeps the target's z.
                    // For example, radius 0.4 gives a point 0.4 units away.
                    var jtPos = target.position + (Vector3)(Random.insideUnitCircle.normalized * jumpDis);
                    if (!AppData.IsPositionBlocked(jtPos))
                    {
                        // A candidate must pass AppData.IsPositionBlocked. Outside battle it is
                        // also rejected when it overlaps a collider on the Building layer; in
                        // battle only the block check applies.
                        if (AppData.isInBattle || (!AppData.isInBattle && !Physics2D.OverlapPoint(jtPos, LayerMask.GetMask("Building"))))
                        {
                            tPos = jtPos;
                            break;
                        }
                    }
                }

                // If all 20 tries fail, the object lands on the target itself. A found spot lying
                // exactly at the world origin is handled the same way.
                if (tPos == Vector3.zero)
                {
                    tPos = target.position;
                }

                Sequence seq = DOTween.Sequence();
                // SetUpdate(true) makes the tween run on unscaled time, so scattered drops keep
                // moving while Time.timeScale is 0.
                seq.SetUpdate(true);
                seq.Append(dropObj.transform.DOJump(tPos, 1.2f, 1, jumpTime).SetEase(Ease.OutQuad));
            }
        }
    }

    /// <summary>
    /// Rolls drop results for target and sourceType and spawns the matching pickup objects,
    /// parented under effectLayer but not positioned; DoDrop places them. dropModifiers are matched
    /// per drop type and scale chance and count. For Enemy sources, target must carry an
    /// EnemyManager.
    /// </summary>
    public static List<GameObject> GetAllDropItems(Transform target, DropSourceType sourceType, List<DropModifier> dropModifiers = null)
    {
        List<DropResult> dropables;
        // For non-enemy sources subType stays Default; below, it is read only when weighting
        // materials for enemies.
        DropSourceSubType subType = DropSourceSubType.Default;
        if(sourceType == DropSourceType.Enemy)
        {
            var enemyManager = target.GetComponent<EnemyManager>();
            // The flags are tested in priority order (IsBoss, then IsElte, then IsTank), so an
            // enemy flagged both boss and elite counts as Boss.
            if (enemyManager.EnemyStats.enemyData.IsBoss)
            {
                subType = DropSourceSubType.Boss;
            }else if (enemyManager.EnemyStats.enemyData.IsElte)
            {
                subType = DropSourceSubType.EliteMonster;
            }else if (enemyManager.EnemyStats.enemyData.IsTank)
            {
                subType = DropSourceSubType.TankMonster;
            }
            else
            {
                subType = DropSourceSubType.NormalMonster;
            }

            dropables = CalculateEnemyDrops(Singleton<DataSource>.Instance.dropGroupDatabase, subType, dropModifiers);
        }
        else
        {
            dropables = CalculateDrops(Singleton<DataSource>.Instance.dropGroupDatabase, sourceType, dropModifiers);
        }
        List<GameObject> dropObjs = new List<GameObject>();
        // Read once; its IsGiftLevel flag filters which result types get spawned in the loop
        // below.
        var mapLevelData = AppData.GetCurLevelData();
        // 宝箱掉落一把武器
        if (sourceType == DropSourceType.Chest || sourceType == DropSourceType.SuperChest || sourceType == DropSourceType.Grave)
        {
            // This block and the next are exclusive by level. On map index 0, level 1 with
            // difficulty below 2, the bonus weapon is always attempted; anywhere else it needs a
            // 50% roll. Once specialSuperWeaponDropped is set, both blocks are skipped.
            if (!ScenePlayerData.specialSuperWeaponDropped)
            {
                if (AppData.curMapIndex == 0 && AppData.curMapLevel == 1 && AppData.curMapLevelDifficulty < 2)
                {
                    List<int> magicSuperWeaponList = new List<int>();
                    // Collects the distinct super weapon ids mapped from the player's magic
                    // upgrade choices through AppData.MagicToSuperWeapon; choices without a
                    // mapping add nothing.
                    foreach (var upgradeChoiceData in ScenePlayerData.upgradeChoiceDatas)
                    {
                        if (upgradeChoiceData.upgradeChoiceData.IsMagic)
                        {
                            int magicWeaponId = upgradeChoiceData.Id;
                            if (AppData.MagicToSuperWeapon.TryGetValue(magicWeaponId, out int superWeaponId))
                            {
                                if (!magicSuperWeaponList.Contains(superWeaponId))
                                {
                                    magicSuperWeaponList.Add(superWeaponId);
                                }
                            }
                        }
                    }

                    // With no mapped id, nothing spawns and the flag stays unset, so a later
                    // chest, super chest or grave can try again.
                    if (magicSuperWeaponList.Count > 0)
                    {
                        // Integer Random.Range excludes its upper bound, so the index always falls
                        // in 0 to Count − 1.
                        int selfWeaponId = magicSuperWeaponList[Random.Range(0, magicSuperWeaponList.Count)];
                        PropData weaponData = Singleton<DataSource>.Instance.propsDatabase.GetData(selfWeaponId);
                        if (weaponData != null)
                        {
                            // ItemType is written onto the PropData returned by the database
                            // before ItemDrop receives it.
                            weaponData.ItemType = BagItemType.Prop;
                            GameObject dropObj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Item_Drop_Prop);
                            dropObj.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
                            dropObj.GetComponent<ItemDrop>().SetItemData(weaponData, EffectType.Item_Drop_Prop);
                            dropObjs.Add(dropObj);
                            // The flag is set only after a weapon has actually spawned, so a
                            // missing PropData leaves it open.
                            ScenePlayerData.specialSuperWeaponDropped = true;
                        }
                    }
                }
            }
        }

        if (sourceType == DropSourceType.Chest || sourceType == DropSourceType.SuperChest || sourceType == DropSourceType.Grave)
        {
            if (!ScenePlayerData.specialSuperWeaponDropped)
            {
                if (!(AppData.curMapIndex == 0 && AppData.curMapLevel == 1 && AppData.curMapLevelDifficulty < 2))
                {
                    // Outside the opening level the bonus weapon drops only when a roll in 0 to 1
                    // is below 0.5; the candidate list is then built the same way as above.
                    if (Random.Range(0f, 1f) < 0.5f)
                    {
                        List<int> magicSuperWeaponList = new List<int>();
                        foreach (var upgradeChoiceData in ScenePlayerData.upgradeChoiceDatas)
                        {
                            if (upgradeChoiceData.upgradeChoiceData.IsMagic)
                            {
                                int magicWeaponId = upgradeChoiceData.Id;
                                if (AppData.MagicToSuperWeapon.TryGetValue(magicWeaponId, out int superWeaponId))
                                {
                                    if (!magicSuperWeaponList.Contains(superWeaponId))
                                    {
                                        magicSuperWeaponList.Add(superWeaponId);
                                    }
                                }
                            }
                        }

                        if (magicSuperWeaponList.Count > 0)
                        {
                            int selfWeaponId = magicSuperWeaponList[Random.Range(0, magicSuperWeaponList.Count)];
                            PropData weaponData = Singleton<DataSource>.Instance.propsDatabase.GetData(selfWeaponId);
                            if (weaponData != null)
                            {
                                weaponData.ItemType = BagItemType.Prop;
                                GameObject dropObj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Item_Drop_Prop);
                                dropObj.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
                                dropObj.GetComponent<ItemDrop>().SetItemData(weaponData, EffectType.Item_Drop_Prop);
                                dropObjs.Add(dropObj);
                                ScenePlayerData.specialSuperWeaponDropped = true;
                            }
                        }
                    }
                }
            }
        }
        // Each DropResult is turned into objects by its type; types not handled below spawn
        // nothing.
        foreach (var dop in dropables)
        {
            DropType dropType = dop.dropType;
            // On gift levels only Prop, Exp, Coin and Magnet results spawn, and all other types
            // are skipped.
            if (mapLevelData.IsGiftLevel && dropType != DropType.Prop && dropType != DropType.Exp && dropType != DropType.Coin &&
                dropType != DropType.Magnet)
            {
                continue;
            }
            
            if (dropType == DropType.Exp)
            {
                // One gem object is spawned per unit of count.
                for (int i = 0; i < dop.count; i++)
                {
                    GameObject dropObj;
                    // For elite enemies a GetDropGem result of 2 gives Exp2, and any other value
                    // gives Exp1, so elites never spawn Exp0 gems. Other sources map 2 to Exp2, 1
                    // to Exp1 and anything else to Exp0.
                    if (sourceType == DropSourceType.Enemy && target.GetComponent<EnemyManager>().EnemyStats.enemyData.IsElte)
                    {
                        if (UISingleton<GameManager>.Instance.mapLevelManager.GetDropGem() == 2)
                        {
                            dropObj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Exp2_Drop);
                            dropObj.GetComponent<ExpDrop>().effectType = EffectType.Exp2_Drop;
                        }
                        else
                        {
                            dropObj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Exp1_Drop);
                            dropObj.GetComponent<ExpDrop>().effectType = EffectType.Exp1_Drop;
                            
                        }
                    }
                    else
                    {
                        var dropInt = UISingleton<GameManager>.Instance.mapLevelManager.GetDropGem();
                        if (dropInt == 2)
                        {
                            dropObj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Exp2_Drop);
                            dropObj.GetComponent<ExpDrop>().effectType = EffectType.Exp2_Drop;
                        }else if (dropInt == 1)
                        {
                            dropObj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Exp1_Drop);
                            dropObj.GetComponent<ExpDrop>().effectType = EffectType.Exp1_Drop;
                        }
                        else
                        {
                            dropObj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Exp0_Drop);
                            dropObj.GetComponent<ExpDrop>().effectType = EffectType.Exp0_Drop;
                        }  
                    }
                    dropObj.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
                    dropObjs.Add(dropObj);
                }
            } else if (dropType == DropType.Coin)
            {
                // Coins are created as a batch by AppData.GetDropGoins from the count and the
                // target position.
                dropObjs.AddRange(AppData.GetDropGoins(dop.count, target.position));
            }else if(dropType == DropType.Prop)
            {
                // The database returns the random props for count, and each one gets its own
                // pooled object.
                var propDatas = Singleton<DataSource>.Instance.propsDatabase.GetrPropsRandomN(dop.count);
                foreach (var pd in propDatas)
                {
                       
                    GameObject dropObj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Item_Drop_Prop);
                    dropObj.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
                    dropObj.GetComponent<ItemDrop>().SetItemData(pd, EffectType.Item_Drop_Prop);
                    dropObjs.Add(dropObj);
                }
            }else if(dropType == DropType.Book)
            {
                // Books follow the same pattern as props but come from GetrPropsBookN.
                var propDatas = Singleton<DataSource>.Instance.propsDatabase.GetrPropsBookN(dop.count);
                foreach (var pd in propDatas)
                {
                    GameObject dropObj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Item_Drop_Prop);
                    dropObj.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
                    dropObj.GetComponent<ItemDrop>().SetItemData(pd, EffectType.Item_Drop_Prop);
                    dropObjs.Add(dropObj);
                }
            }
            else if (dropType == DropType.Materail)
            { 
                // 根据难度和该玩法的关卡获取对应的再模仿
                var mapLevelStageReward = Singleton<DataSource>.Instance.mapLevelStageDatabase.GetData(AppData.curMapLevel).StageRewards[AppData.curMapLevelDifficulty];
                // First pass finds the highest quality and the highest grade among the stage's
                // material ids. The two are tracked separately, so no single material needs to
                // hold both.
                QualityType maxPossibleQuality = QualityType.White;
                int maxGrade = 0;
                foreach (var item in mapLevelStageReward.DropMaterialIds)
                {
                    if(Singleton<DataSource>.Instance.materialsDatabase.GetData(item.id).Quality > maxPossibleQuality)
                    {
                        maxPossibleQuality = Singleton<DataSource>.Instance.materialsDatabase.GetData(item.id).Quality;
                    }
                    if(Singleton<DataSource>.Instance.materialsDatabase.GetData(item.id).Grade > maxGrade)
                    {
                        maxGrade = Singleton<DataSource>.Instance.materialsDatabase.GetData(item.id).Grade;
                    }
                }

                // Second pass builds one WeightData per listed material, starting from its
                // configured rate and adjusting it by source.
                var materialDropList = new List<WeightData>();

                foreach (var materialDrop in mapLevelStageReward.DropMaterialIds)
                {
                    WeightData newWeightData = new WeightData();
                    newWeightData.id = materialDrop.id;
                    newWeightData.weight = materialDrop.rate;
                    MaterialType type = GetMaterialTypeById(materialDrop.id);
                    // For chests, a top-grade material has its weight replaced by 1 +
                    // building7MaterialBonus, and a top-quality material is then multiplied by
                    // that factor. With a bonus of 0.5, a material that is both gets 1.5 × 1.5 =
                    // 2.25. A top-quality material of lower grade gets rate × 1.5.
                    if (sourceType == DropSourceType.Chest)
                    {
                        if (Singleton<DataSource>.Instance.materialsDatabase.GetData(materialDrop.id).Grade == maxGrade)
                        {
                            newWeightData.weight = 1f + TalentManager.talentBonus.building7MaterialBonus;
                        }
                        if (Singleton<DataSource>.Instance.materialsDatabase.GetData(materialDrop.id).Quality == maxPossibleQuality)
                        {
                            newWeightData.weight *= 1f + TalentManager.talentBonus.building7MaterialBonus;
                        }
                    }
                    else if (sourceType == DropSourceType.Enemy)
                    {
                        // For bosses, a material that is both top grade and top quality gets
                        // weight 9 × (listed count − 1), and every other material keeps its rate.
                        // For example, 5 listed materials give 9 × 4 = 36.
                        if(subType == DropSourceSubType.Boss)
                        {
                            if (Singleton<DataSource>.Instance.materialsDatabase.GetData(materialDrop.id).Grade == maxGrade && Singleton<DataSource>.Instance.materialsDatabase.GetData(materialDrop.id).Quality == maxPossibleQuality)
                            {
                                newWeightData.weight = 9 * (mapLevelStageReward.DropMaterialIds.Count - 1);
                            }
                        }
                        else
                        {
                            var enemyManager = target.GetComponent<EnemyManager>();
                            // For other enemies, materials of the skill's DropMaterailType are
                            // multiplied by 1 + DropRateIncrease when the enemy is marked by skill
                            // 3 or curSkill tests true.
                            if (enemyManager.MarkedBySkill3 != null || Singleton<SkillManager>.Instance.curSkill)
                            {
                                if (type == Singleton<SkillManager>.Instance.skillData.DropMaterailType)
                                {
                                    newWeightData.weight *=
                                        1f + Singleton<SkillManager>.Instance.skillData.DropRateIncrease;
                                }
                            }
                        }
                        
                    }

                    // Stage special types get a further × (1 + SpecialMaterialRate), applied after
                    // any source bonus and for every source type.
                    if (mapLevelStageReward.SpecialMaterialTypes.Contains(type))
                    {
                        newWeightData.weight *= 1f + mapLevelStageReward.SpecialMaterialRate;
                    }
                    materialDropList.Add(newWeightData);
                }
                // Each unit of count draws independently from the same weighted list, so the same
                // material can come out more than once.
                for (int i = 0; i < dop.count; i++)
                {
                    int materailId = WeightRandomHelp.GetRandomWeight(materialDropList).id;
                    // Super chests discard the weighted pick and choose uniformly from
                    // AppData.GetMaxTierDroppedItem for the current level and difficulty.
                    if (sourceType == DropSourceType.SuperChest)
                    {
                        var maxTierMinions = AppData.GetMaxTierDroppedItem(AppData.curMapLevel, AppData.curMapLevelDifficulty);
                        materailId = maxTierMinions[Random.Range(0, maxTierMinions.Count)];
                    }
                    MaterialData materailData = Singleton<DataSource>.Instance.materialsDatabase.GetData(materailId);
                    // The drop effect is chosen from the material's quality through
                    // AppData.GetDropEffectType, so different qualities come from different pool
                    // effects.
                    materailData.ItemType = BagItemType.Materail;
                    EffectType qualityType = AppData.GetDropEffectType(materailData.GetQualityType());
                    GameObject dropObj = UISingleton<EffectPool>.Instance.SpawnEffect(qualityType);
                    dropObj.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
                    dropObj.GetComponent<ItemDrop>().SetItemData(materailData);
                    dropObjs.Add(dropObj);
                }
            }else if(dropType == DropType.SowrdHit)
            {
                // A sword hilt ignores count: each result spawns exactly one hilt built by
                // WeaponFactory.
                SwordHiltData data = WeaponFactory.CreateSwordHilt();
                GameObject dropObj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Item_Drop_Prop);
                dropObj.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
                dropObj.GetComponent<ItemDrop>().SetItemData(data, EffectType.Item_Drop_Prop);
                dropObjs.Add(dropObj);
            }else if(dropType == DropType.Magnet)
            {
                // A magnet also ignores count. It gets a 1-second delay through SetDelayTime and
                // registers a magnet indicator on the spawned transform.
                GameObject dropObj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magnet_Drop);
                dropObj.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
                dropObj.GetComponent<MagnetDrop>().SetDelayTime(1f);
                UISingleton<GameManager>.Instance.targetIndicatorManager.AddIndicatorMagnet(dropObj.transform);
                dropObjs.Add(dropObj);
            }
            else if (dropType == DropType.Herb)
            {
                for (int i = 0; i < dop.count; i++)
                {
                    // Herb results spawn count objects, all carrying the same fixed prop id.
                    var propData = Singleton<DataSource>.Instance.propsDatabase.GetData(29);

                    GameObject dropObj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Item_Drop_Prop);
                    dropObj.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
                    dropObj.GetComponent<ItemDrop>().SetItemData(propData, EffectType.Item_Drop_Prop);
                    dropObjs.Add(dropObj);
                }
            }
            else if (dropType == DropType.FourLeafClover)
            {
                for (int i = 0; i < dop.count; i++)
                {
                    // Clover results spawn count objects of one fixed prop id, in the same way as
                    // herbs.
                    var propData = Singleton<DataSource>.Instance.propsDatabase.GetData(12);

                    GameObject dropObj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Item_Drop_Prop);
                    dropObj.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
                    dropObj.GetComponent<ItemDrop>().SetItemData(propData, EffectType.Item_Drop_Prop);
                    dropObjs.Add(dropObj);
                }
            }else if(dropType == DropType.Blueprint)
            {
                // Candidates come from GetrBlueprintRandomN(1000). A candidate is kept when its
                // first StarEffectBonus value, cast to int, appears in the WeaponShapeIds of any
                // stage material. Each kept candidate has weight 10, and stage special prop ids
                // get × (1 + SpecialPropRate).
                var blurprintDataList = Singleton<DataSource>.Instance.propsDatabase.GetrBlueprintRandomN(1000);
                var mapLevelStageReward = Singleton<DataSource>.Instance.mapLevelStageDatabase.GetData(AppData.curMapLevel).StageRewards[AppData.curMapLevelDifficulty];
                List<WeightData> weightDatas = new List<WeightData>();
                foreach (var blueprintData in blurprintDataList)
                {
                    bool findShape = false;
                    foreach (var materialShape in mapLevelStageReward.DropMaterialIds)
                    {
                        if (Singleton<DataSource>.Instance.materialsDatabase.GetData(materialShape.id).WeaponShapeIds.Contains((int)blueprintData.StarEffectBonus[0]))
                        {
                            findShape = true;
                            break;
                        }
                    }

                    if (findShape)
                    {
                        WeightData newWeightData = new WeightData();
                        newWeightData.id = blueprintData.Id;
                        newWeightData.weight = 10;
                        if (mapLevelStageReward.SpecialPropIds.Contains(blueprintData.Id))
                        {
                            newWeightData.weight *= 1 + mapLevelStageReward.SpecialPropRate;
                        }
                        weightDatas.Add(newWeightData);
                    }
                    
                }

                // Only one blueprint is picked per result, whatever dop.count is.
                int paId = WeightRandomHelp.GetRandomWeight(weightDatas).id;
                PropData pData = Singleton<DataSource>.Instance.propsDatabase.GetData(paId);
                GameObject dropObj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Item_Drop_Prop);
                dropObj.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
                dropObj.GetComponent<ItemDrop>().SetItemData(pData, EffectType.Item_Drop_Prop);
                dropObjs.Add(dropObj);
            }else if(dropType == DropType.BagFragment)
            {
                for (int i = 0; i < dop.count; i++)
                {
                    // Bag fragments spawn count objects of one fixed prop id.
                    var propData = Singleton<DataSource>.Instance.propsDatabase.GetData(27);

                    GameObject dropObj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Item_Drop_Prop);
                    dropObj.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
                    dropObj.GetComponent<ItemDrop>().SetItemData(propData, EffectType.Item_Drop_Prop);
                    dropObjs.Add(dropObj);
                }
            }
        }

        // The list holds any bonus weapon first, then objects in the order of the rolled results.
        return dropObjs;
    }

    /// <summary>
    /// Looks up the material's Type in materialsDatabase, for use in the skill and special-type
    /// weighting.
    /// </summary>
    private static MaterialType GetMaterialTypeById(int id)
    {
        return Singleton<DataSource>.Instance.materialsDatabase.GetData(id).Type;
    }
    
    // 核心掉落计算函数
    private static List<DropResult> CalculateDrops(DropGroupDatabase database, DropSourceType sourceType, List<DropModifier> dropModifiers)
    {
        // Handles non-enemy sources, using the group fetched by sourceType. A Single group yields
        // at most one result, and a Multiple group rolls each item with the Default sub type. Any
        // other chance type leaves the list empty.
        var results = new List<DropResult>();
        
        // 1. 获取对应掉落组
        DropGroupData groupData = database.GetData(sourceType);
        List<DropGroupItem> items = groupData.DropGroupItems;
        DropChanceType chanceType = groupData.DropChanceType;

        // 2. 根据掉落类型处理不想干事件
        switch (chanceType)
        {
            case DropChanceType.Single:
                HandleWeighted(items, results, dropModifiers);
                break;
            case DropChanceType.Multiple:
                HandleIndependent(items, results, dropModifiers, sourceType, DropSourceSubType.Default);
                break;
        }

        return results;
    }
    /// <summary>
    /// The first group in database order with Enemy source and the given sub type wins. If no group
    /// matches, an empty list comes back and the enemy drops nothing from its group.
    /// </summary>
    private static List<DropResult> CalculateEnemyDrops(DropGroupDatabase database, DropSourceSubType sourceSubType, List<DropModifier> dropModifiers)
    {
        var results = new List<DropResult>();
        
        // 1. 获取对应掉落组
        DropGroupData groupData = null;
        foreach (var dropGroupData in database.datas)
        {
            if (dropGroupData.SourceType == DropSourceType.Enemy && dropGroupData.SourceSubType == sourceSubType)
            {
                groupData = dropGroupData;
                break;
            }
        }
        
        if (groupData == null)
        {
            return results;
        }
        List<DropGroupItem> items = groupData.DropGroupItems;
        DropChanceType chanceType = groupData.DropChanceType;

        // 2. 根据掉落类型处理不想干事件
        switch (chanceType)
        {
            case DropChanceType.Single:
                HandleWeighted(items, results, dropModifiers);
                break;
            case DropChanceType.Multiple:
                HandleIndependent(items, results, dropModifiers, DropSourceType.Enemy, sourceSubType);
                break;
        }

        return results;
    }

    // 公式2：最终概率计算（考虑修改器）
    private static float GetFinalChance(DropGroupItem item, DropModifier modifier)
    {
        // dropChance is a percentage. For example, 20 with a chanceMultiplier of 1.5 gives 30, and
        // results above 100 are capped at 100.
        return Mathf.Clamp(item.dropChance * modifier.chanceMultiplier, 0f, 100f);
    }
    
    // 公式3：最终数量计算（修正版）
    private static int GetFinalCount(DropGroupItem item, DropModifier modifier)
    {
        // Integer Random.Range excludes its max, so the +1 makes dropMaxNum reachable. For
        // example, min 2 and max 4 roll 3; × 1.2 gives 3.6, which rounds to 4, and a flat bonus of
        // 1 makes 5. The result is never below 1.
        int baseCount = Random.Range(item.dropMinNum, item.dropMaxNum + 1);
        baseCount = Mathf.RoundToInt(baseCount * modifier.countMultiplier);
        baseCount += modifier.flatCountBonus;
        return Mathf.Max(1, baseCount);
    }
    #region Helper Methods

    // 辅助方法：获取指定道具的修改器（默认无效）
    private static DropModifier GetModifier(List<DropModifier> modifiers, DropGroupItem item)
    {
        // A null list, or a list with no entry for the item's type, yields a fresh DropModifier;
        // otherwise the first entry with a matching dropType wins.
        if (modifiers == null) return new DropModifier();
        
        foreach (var mod in modifiers)
        {
            if (mod.dropType == item.dropType)
                return mod;
        }
        return new DropModifier();
    }
    private static bool IsRareItem(DropType type) 
    {
        // These types get DropTracker cooldown and pity handling when rolled for normal monsters.
        return type == DropType.SowrdHit ||
               type == DropType.Prop ||
               type == DropType.Materail||
               type == DropType.BagFragment;
    }
    #endregion

    // 独立概率计算（类型2/3）
    private static void HandleIndependent(List<DropGroupItem> items, List<DropResult> results, List<DropModifier> modifiers, DropSourceType sourceType, 
        DropSourceSubType sourceSubType)
    {
        // Each item is rolled on its own, so one call can add any number of results, including
        // none.
        foreach (var item in items)
        {
            // 魔法球单独处理
            if (item.dropType == DropType.Magnet && sourceType != DropSourceType.Enemy)
            {
                if (ScenePlayerData.IsGetMagnet())
                {
                    results.Add(new DropResult(item.dropType, 1));
                }
                continue;
            }

            if (sourceType == DropSourceType.Enemy)
            {
                bool shouldDrop = false;
                bool isRareItem = IsRareItem(item.dropType);
                // Elites, bosses and tanks only roll chance and ignore cooldown and pity. A rare
                // drop they win still resets the tracker below.
                if(sourceSubType == DropSourceSubType.EliteMonster || sourceSubType == DropSourceSubType.Boss || sourceSubType == DropSourceSubType.TankMonster)
                {
                    var modifier = GetModifier(modifiers, item);
                    float effectiveChance = GetFinalChance(item, modifier);
                    if (Random.Range(0f, 100f) <= effectiveChance)
                    {
                        shouldDrop = true;
                    }
                }else if (sourceSubType == DropSourceSubType.NormalMonster)
                {
                    // 冷却检查：普通怪 + 稀有物品处于冷却 → 不掉落
                    if (isRareItem && DropTracker.IsInCooldown(item.dropType))
                    {
                        continue; // 不掉落，不占名额（无结果）
                    }

                    // 强制掉落（达到击杀阈值）
                    if (isRareItem && DropTracker.ShouldForceDrop(item.dropType))
                    {
                        // Once the kill counter reaches its threshold, the drop happens with no
                        // chance roll.
                        shouldDrop = true;
                    }
                    else
                    {
                        // 正常概率掉落
                        var modifier = GetModifier(modifiers, item);
                        float effectiveChance = GetFinalChance(item, modifier);
                        if (Random.Range(0f, 100f) <= effectiveChance)
                        {
                            shouldDrop = true;
                        }
                    }
                }

                if (shouldDrop)
                {
                    // 重置计数器（仅当物品是稀有物品时）
                    if (isRareItem)
                    {
                        // Zeroes the type's kill counter and stamps its last drop time, which
                        // starts the 30-second cooldown for normal monsters.
                        DropTracker.ResetCounter(item.dropType);
                    }

                    // 数量计算
                    int count = GetFinalCount(item, GetModifier(modifiers, item));
                    results.Add(new DropResult(item.dropType, count));
                }
                
            }

            else
            {
                // Non-enemy sources roll plain chance with no pity or cooldown.
                var modifier = GetModifier(modifiers, item);
                float effectiveChance = GetFinalChance(item, modifier);
                if (item.dropType == DropType.BagFragment)
                {
                    // The talent bonus is added after clamping, so the chance can pass 100. For
                    // example, 95 + 0.1 × 100 = 105 always drops.
                    effectiveChance += TalentManager.talentBonus.bagShardDropRateBonus * 100;
                }

                // 概率判定
                if (Random.Range(0f, 100f) <= effectiveChance)
                {
                    int count = GetFinalCount(item, modifier);
                    results.Add(new DropResult(item.dropType, count));
                }

            }
            
        }
    }
    
    // 单次权重计算（类型1）
    private static void HandleWeighted(List<DropGroupItem> items, List<DropResult> results, List<DropModifier> modifiers)
    {
        // Adds at most one result. totalWeight is the sum of every item's clamped chance, used as
        // weights.
        float totalWeight = 0f;
        Dictionary<DropGroupItem, float> currentChanceDic = new Dictionary<DropGroupItem, float>();
        
        // 计算当前所有道具权重
        foreach (var item in items)
        {
            var modifier = GetModifier(modifiers, item);
            float currentChance = GetFinalChance(item, modifier);
            currentChanceDic[item] = currentChance;
            totalWeight += currentChance;
        }

        // If every weight is zero, nothing drops.
        if (totalWeight <= 0f) return;

        // 权重随机选择
        float randomValue = Random.Range(0f, totalWeight);
        float accumulated = 0f;

        foreach (var item in items)
        {
            // Walks the cumulative weights. With weights 20, 30 and 50 (total 100), a roll of 35
            // passes 20, then stops at 50 on the second item.
            accumulated += currentChanceDic[item];
            
            if (randomValue <= accumulated)
            {
                // The modifier is looked up again here to compute the chosen item's count.
                var modifier = GetModifier(modifiers, item);
                int count = GetFinalCount(item, modifier);
                results.Add(new DropResult(item.dropType, count));    
                return;
            }
        }
    }
    
    // 假定总数 n 个，保底掉落即在每轮掉落中新增概率为 x，通过修改权重的方法实现这种逻辑
    // x 为每个物品的掉率，n 为总物品数，base_weight 为其他物品的基础权重（建议设为1）
// 计算目标物品的权重（确保每个物品独立掉落概率增加 x）
    public static float GetTargetWeightByAddition(int totalCount, float addedProbability, float baseWeight = 1f)
    {
        // Step 1: 计算目标概率 p
        float p = (1f / totalCount) + addedProbability;
        
        // Step 2: 处理极端情况
        if (p >= 0.999f) return baseWeight * 1000f; // 接近必得
        // A p of zero or below gives weight 0. Otherwise k = p(n − 1)/(1 − p) solves k/(k + n − 1)
        // = p against n − 1 items of baseWeight. For example, n = 5 and an added 0.05 give p =
        // 0.25 and k = 1.333, and 1.333/5.333 = 0.25.
        if (p <= 0f) return 0f;                     // 永不掉落

        // Step 3: 解方程得到比例 k
        float k = p * (totalCount - 1) / (1f - p);

        // Step 4: 相对于 base_weight 的实际权重
        return baseWeight * k;
    }
}
