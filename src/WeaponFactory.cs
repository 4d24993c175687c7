/*
 * Creates and modifies weapon and sword hilt items from static data tables and random rolls.
 * CreateWeapon turns a list of material ids into a weapon: an optional recipe shape, per-material
 * absorption rates, a quality from CaclWeaponQuality, random affixes sized and scaled by that
 * quality, a skill and shape taken from a material picked by weight, and a price. CreateSwordHilt
 * rolls a base hilt, SmeltWeapon rerolls a hilt's stats in place, ReforgeWeapon rerolls unlocked
 * affixes, and the clone methods copy items under fresh ids. LastForgeUsedForcedOverlimit is
 * static state written during each quality calculation, readable after CreateWeapon returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class WeaponFactory
{
    /// <summary>
    /// 最近一次锻造是否通过强制突破触发了 +1 品质。
    /// </summary>
    public static bool LastForgeUsedForcedOverlimit { get; private set; }

    /// <summary>
    /// 构造武器（武器模拟器、大炉等调用的入口）。
    ///  - 大炉（specified=-1）：命中特殊配方且已获得对应图纸时，按配方概率直接指定武器外形
    ///  - 武器模拟器（specified≥0）：直接使用指定外形
    /// </summary>
    public static WeaponData CreateWeapon(SwordHiltData swordHiltData, List<int> materialIds, int specifiedShapId = -1)
    {
        // An empty list returns null before any random roll, so LastForgeUsedForcedOverlimit keeps
        // the value from the previous forge.
        if (materialIds.Count == 0)
        {
            return null;
        }

        // recipeShapeId stays -1 unless a matched recipe passes the shape and blueprint checks
        // below; a value in 12 to 18 later switches the skill to a random pick from the whole
        // skill database, but only when specifiedShapId was also set.
        int recipeShapeId = -1;
        float recipeChance = 1f;
        // The && short-circuits, so with a specified shape no recipe lookup happens and both
        // recipe values keep their initial -1 and 1.
        if (specifiedShapId == -1 && AppData.TryMatchWeaponRecipe(materialIds, out recipeShapeId, out recipeChance))
        {
            // Only shape ids 12 to 18 count as recipe shapes; any other match is discarded by
            // resetting recipeShapeId.
            if (recipeShapeId >= 12 && recipeShapeId <= 18)
            {
                int noteItemId = AppData.GetItemIdByWeaponId(recipeShapeId);
                // The blueprint item must exist (id 0 or more) and be obtained, or the recipe is
                // dropped. With the blueprint but a failed chance roll, recipeShapeId keeps its
                // value while specifiedShapId stays -1, so the forge falls back to a
                // material-based shape and skill.
                if (noteItemId >= 0 && AppData.IsNoteObtained(noteItemId))
                {
                    // Random.value lies in [0, 1], so a recipeChance of 0.3 forces the recipe
                    // shape about 30% of the time.
                    if (Random.value < recipeChance)
                    {
                        specifiedShapId = recipeShapeId;
                    }
                }
                else
                {
                    recipeShapeId = -1;
                }
            }
            else
            {
                recipeShapeId = -1;
            }
        }

        var weapon = new WeaponData
        {
            ItemType = BagItemType.Weapon,
            SwordHilt = swordHiltData,
        };

        List<WeaponMaterialId> weaponMaterialIds = new List<WeaponMaterialId>();
        // Every entry, duplicates included, gets its own WeaponMaterialId with an absorption rate
        // rolled independently between AppData.materialAbsRate x and y.
        for (int i = 0; i < materialIds.Count; i++)
        {
            var weaponMaterialId = new WeaponMaterialId { IsObtained = true, Id = materialIds[i] };
            float absRate = Random.Range(AppData.materialAbsRate.x, AppData.materialAbsRate.y);
            weaponMaterialId.AbsRate = absRate;
            weaponMaterialIds.Add(weaponMaterialId);
        }

        weapon.MaterialIds = weaponMaterialIds;
        // Quality must be set before the affix count and the bonus ranges, which both depend on
        // it.
        weapon.Quality = CaclWeaponQuality(materialIds);
        var attackCount = CaclWeaponAffixesCount(weapon.Quality);

        //词缀属性
        List<AffixesData> affixesDatabases = Singleton<DataSource>.Instance.weaponAffixesDatabase.Datas.Take(25)
            .Where(m => (int)m.MinQuality <= (int)weapon.Quality).ToList();
        // The pool is the first 25 affix records whose MinQuality does not exceed the weapon
        // quality; RandomPickAffixes draws with replacement, so one affix type can be rolled more
        // than once.
        affixesDatabases = RandomPickAffixes(affixesDatabases, attackCount);
        // Affix types in this list roll whole-number bonuses; every other non-special type rolls a
        // two-decimal float.
        List<WeaponAffixesType> intList = new List<WeaponAffixesType>
        {
            WeaponAffixesType.Penetration,
            WeaponAffixesType.BlacksmithFavor,
            WeaponAffixesType.Luck,
            WeaponAffixesType.AttackCount,
            WeaponAffixesType.ReviveCount
        };
        for (int i = 0; i < affixesDatabases.Count; i++)
        {
            var affixes = affixesDatabases[i];
            var affixesOne = new WeaponAffixes();
            affixesOne.Type = affixes.Type;
            // Special affixes skip the roll and keep the Bonus and Quality that a new
            // WeaponAffixes starts with.
            if (affixes.BonusType != AffixesBonusType.special)
            {
                // BonusRanges is indexed by quality value minus one, so a quality whose enum value
                // is 3 reads BonusRanges[2]; Red takes one index lower still.
                int qualityIndex = (int)weapon.Quality - 1;
                if (weapon.Quality == QualityType.Red)
                {
                    qualityIndex -= 1;
                }
                var range = affixes.BonusRanges[qualityIndex];
                if (intList.Contains(affixesOne.Type))
                {
                    // Random.Range on ints excludes the upper bound, hence the +1: a 1 to 3 range
                    // yields 1, 2 or 3, and the rounding leaves these whole numbers unchanged.
                    affixesOne.Bonus = Mathf.Round(Random.Range((int)range.minValue, (int)range.maxValue + 1) * 100) / 100.0f;
                }
                else
                {
                    // The float overload includes both bounds; multiplying by 100, rounding and
                    // dividing keeps two decimals, so 0.127 becomes 0.13.
                    affixesOne.Bonus = Mathf.Round((Random.Range(range.minValue, range.maxValue) * 100)) / 100.0f;
                }
                // Hitting the range maximum exactly marks the affix Orange, any lower roll Blue;
                // for float types a roll such as 4.996 on a maximum of 5 rounds to 5 and counts.
                if (affixesOne.Bonus == range.maxValue)
                {
                    affixesOne.Quality = QualityType.Orange;
                }
                else
                {
                    affixesOne.Quality = QualityType.Blue;
                }
            }
            // Every picked affix is added, special ones included, so Affixes ends with
            // CaclWeaponAffixesCount entries whenever the filtered pool is non-empty.
            weapon.Affixes.Add(affixesOne);
        }

        //根据权重找到裸武器id
        int staticWeaponId = GetRandomIdByWeight(materialIds);
        //武器技能
        List<int> skillIds = Singleton<DataSource>.Instance.materialsDatabase.GetData(staticWeaponId).SkillIds;
        // That material's SkillIds must not be empty, since the random index 0 would otherwise
        // fail on the list.
        int skillId = skillIds[Random.Range(0, skillIds.Count)];
        if (specifiedShapId != -1)
        {
            // A forced recipe shape ignores the material's skills and picks from the whole skill
            // database via GetData with a random number from 0 to Count-1; a simulator shape takes
            // the first skill of the material that owns that shape.
            if (recipeShapeId >= 12 && recipeShapeId <= 18)
            {
                // 配方外形直接从技能池随机挑一个技能
                var skillsDatabase = Singleton<DataSource>.Instance.skillsDatabase;
                int count = Random.Range(0, skillsDatabase.Count);
                skillId = skillsDatabase.GetData(count).Id;
            }
            else
            {
                skillId = Singleton<DataSource>.Instance.materialsDatabase.GetDataByShapId(specifiedShapId).SkillIds[0];
            }
        }
        var skillData = Singleton<DataSource>.Instance.skillsDatabase.GetData(skillId);
        //武器技能的品质加成
        var skill = new WeaponSkill { SkillId = skillId };
        // QualityBonus holds one value per quality, optionally followed by a second block; with a
        // maximum quality of 6 and quality index 2, QualityBonus is read at 2 and QualityBonusEx
        // at 8 when the list has more than 6 entries.
        int maxQuality = (int)AppData.GetMaxQuality();
        int qualityIndex2 = (int)weapon.Quality - 1;
        skill.QualityBonus = skillData.QualityBonus[qualityIndex2];
        if (skillData.QualityBonus.Count > maxQuality)
        {
            skill.QualityBonusEx = skillData.QualityBonus[maxQuality + qualityIndex2];
        }
        weapon.Skills.Add(skill);

        //裸武器外形
        var shapeIds = Singleton<DataSource>.Instance.materialsDatabase.GetData(staticWeaponId).WeaponShapeIds;
        var shapeId1 = shapeIds[Random.Range(0, shapeIds.Count - 1)];
        // A specified shape, whether from the simulator or a passed recipe roll, replaces the
        // material-derived shape.
        if (specifiedShapId != -1)
        {
            shapeId1 = specifiedShapId;
        }
        // Slots, name and shape id all come from the final shape record, so they match the shape
        // actually used.
        var weaponShapeData = Singleton<DataSource>.Instance.weaponShapesDatabase.GetData(shapeId1);
        weapon.OccupiedSlots = weaponShapeData.OccupiedSlots;
        weapon.Name = weaponShapeData.Name;
        weapon.ShapeId = weaponShapeData.Id;
        //截取对应数量的词缀添加到新武器
        int price = 0;
        List<int> pickUpIndex = new List<int>();
        for (int i = 0; i < 5; i++)
        {
            pickUpIndex.Add(0);
        }
        // affixAdd turns affix qualities into a price multiplier; the rolls above set only Blue
        // (0.2) and Orange (0.5), so two Blue and one Orange give 0.9 and a price factor of 1.9.
        float affixAdd = 0;
        foreach (var item in weapon.Affixes)
        {
            if (item.Quality == QualityType.White)
            {
                affixAdd += 0.1f;
            }
            else if (item.Quality == QualityType.Green)
            {
                affixAdd += 0.15f;
            }
            else if (item.Quality == QualityType.Blue)
            {
                affixAdd += 0.2f;
            }
            else if (item.Quality == QualityType.Purple)
            {
                affixAdd += 0.3f;
            }
            else if (item.Quality == QualityType.Orange)
            {
                affixAdd += 0.5f;
            }
            else if (item.Quality == QualityType.Red)
            {
                affixAdd += 0.8f;
            }

        }
        // Only attack interval above 1 and attack above 10 add to the price; values below those
        // bases are clamped to 0 rather than lowering it.
        int baseAttackInterval = 1;
        int baseAttack = 10;
        float weaponInterval = weapon.AttackInterval - baseAttackInterval;
        if (weaponInterval < 0) weaponInterval = 0;
        float weaponAttack = weapon.Attack - baseAttack;
        if (weaponAttack < 0) weaponAttack = 0;
        // With interval 1.5, attack 14, the other stats at 0 and affixAdd 0.5: (0.5*1500 + 4*20) *
        // 1.5 = 1245; the int cast truncates any fraction.
        price = (int)((weaponInterval * 100 * 15 + weapon.CritChance * 100 * 50 + weapon.CritDamage * 100 * 10 + weapon.Defense * 30 + weapon.MultiAttack * 200 + weaponAttack * 20) * (1 + affixAdd));
        weapon.Price = price;

        if (weapon.IsFull())
        {
            weapon.ItemLayer = ItemLayer.Top;
        }
        else
        {
            weapon.ItemLayer = ItemLayer.Middle;
        }
        return weapon;
    }

    /// <summary>
    /// 创建临时武器数据，用于武器图鉴展示
    /// 与CreateWeapon的区别：不消耗材料，不进行随机词条生成
    /// </summary>
    /// <param name="swordHiltData">剑柄数据，需要提前创建（如通过CreateSwordHilt）</param>
    /// <returns>临时武器数据，包含基础信息但不包含随机词条</returns>
    public static WeaponData CreateTempWeapon(SwordHiltData swordHiltData)
    {
        var weapon = new WeaponData
        {
            ItemType = BagItemType.Weapon,
            SwordHilt = swordHiltData,
        };
        weapon.Quality = weapon.SwordHilt.Quality;

        // The shape comes from the hilt's ShapeId, not from materials, so the hilt passed in must
        // already carry the shape to display.
        var shapeId = swordHiltData.ShapeId;

        var weaponShapeData = Singleton<DataSource>.Instance.weaponShapesDatabase.GetData(shapeId);
        weapon.OccupiedSlots = weaponShapeData.OccupiedSlots;
        weapon.Name = weaponShapeData.Name;
        weapon.ShapeId = weaponShapeData.Id;
        // The quality taken from the hilt above is replaced here, so every temporary weapon shows
        // as Purple.
        weapon.Quality = QualityType.Purple;
        // The skill list gets a single entry with SkillId 0 and no quality bonus values set.
        var skill = new WeaponSkill { SkillId = 0 };
        weapon.Skills.Add(skill);

        return weapon;
    }

    /// <summary>  
    /// 从源列表中随机抽取一定数量的元素  
    /// </summary>  
    /// <param name="source">源列表</param>  
    /// <param name="affixesCount">需要抽取的数量</param>  
    /// <returns>随机抽取的元素列表</returns>  
    private static List<AffixesData> RandomPickAffixes(List<AffixesData> source, int affixesCount)
    {
        List<AffixesData> result = new List<AffixesData>();
        // A null or empty source, or a count of zero or less, returns an empty list rather than
        // throwing.
        if (source == null || source.Count == 0 || affixesCount <= 0)
        {
            return result;
        }

        // Each draw is independent and with replacement, so the result has exactly affixesCount
        // entries and may repeat one AffixesData.
        for (int i = 0; i < affixesCount; i++)
        {
            int index = Random.Range(0, source.Count);
            result.Add(source[index]);
        }

        return result;
    }

    /// <summary>
    /// 根据权重随机生成材质id
    /// </summary>
    private static int GetRandomIdByWeight(List<int> materialIds)
    {
        // CreateWeapon returns before reaching this with an empty list, so -1 is not produced on
        // that path.
        if (materialIds == null || materialIds.Count == 0)
            return -1; // 没有材料 则返回 -1
        // 统计每个材料的出现次数（即权重）
        Dictionary<int, int> weightMap = new Dictionary<int, int>(); // key: 材料id, value: 权重
        // A material's weight is how many times its id appears; [3, 3, 7] gives {3: 2, 7: 1} and a
        // total of 3.
        foreach (var materialId in materialIds)
        {
            if (weightMap.ContainsKey(materialId))
                weightMap[materialId]++;
            else
                weightMap[materialId] = 1;
        }
        // 计算总权重
        int totalWeight = weightMap.Values.Sum();
        // 随机取一个位置
        int randomPick = Random.Range(0, totalWeight);
        // The int Range yields 0 to totalWeight-1; walking the running sum for [3, 3, 7], pick 0
        // or 1 stops at id 3 (sum 2) and pick 2 at id 7 (sum 3).
        int cumulativeWeight = 0;
        // 按权重顺序遍历，找到随机到的材料
        foreach (var kvp in weightMap)
        {
            cumulativeWeight += kvp.Value;
            if (randomPick < cumulativeWeight)
                return kvp.Key; // 返回这个材料的id
        }
        // 理论上不会执行到这里，保险返回首个材料
        return weightMap.Keys.First();
    }

    /// <summary>
    /// 生成剑柄
    /// </summary>
    public static SwordHiltData CreateSwordHilt(int attack = -1, float attackInterval = -1)
    {
        var newSwordHilt = new SwordHiltData();
        var mapLevelStageReward = MapLevelStageConfig.mapLevelStageReward;
        // -1 means roll the attack: int Range(10, 15) gives 10 to 14 when no stage reward config
        // is loaded, otherwise the stage's SwordAttackRange is used.
        if (attack == -1)
        {
            if (mapLevelStageReward == null)
            {
                newSwordHilt.Attack = Random.Range(10, 15);
            }
            else
            {
                newSwordHilt.Attack = Random.Range(mapLevelStageReward.SwordAttackRange.x, mapLevelStageReward.SwordAttackRange.y);
            }
        }
        else
        {
            newSwordHilt.Attack = attack;
        }
        // -1 likewise means roll the interval, from 1 to 1.2 or the stage's range, rounded to two
        // decimals as in the affix rolls.
        if (attackInterval == -1)
        {
            if (mapLevelStageReward == null)
            {
                newSwordHilt.AttackInterval = Mathf.Round(Random.Range(1f, 1.2f) * 100) / 100.0f;
            }
            else
            {
                newSwordHilt.AttackInterval = Mathf.Round(Random.Range(mapLevelStageReward.SwordAttackIntervalRange.x, mapLevelStageReward.SwordAttackIntervalRange.y) * 100) / 100.0f;
            }
        }
        else
        {
            newSwordHilt.AttackInterval = attackInterval;
        }
        newSwordHilt.ItemType = BagItemType.SwordBase;
        // Every hilt uses shape record 1000 for its slots, name and shape id, and starts at White
        // quality.
        var weaponShapeData = Singleton<DataSource>.Instance.weaponShapesDatabase.GetData(1000);
        newSwordHilt.OccupiedSlots = weaponShapeData.OccupiedSlots;
        newSwordHilt.Name = weaponShapeData.Name;
        newSwordHilt.ShapeId = weaponShapeData.Id;
        newSwordHilt.Quality = QualityType.White;

        int baseAttackInterval = 1;
        int baseAttack = 10;
        float weaponInterval = newSwordHilt.AttackInterval - baseAttackInterval;
        if (weaponInterval < 0) weaponInterval = 0;
        float weaponAttack = newSwordHilt.Attack - baseAttack;
        if (weaponAttack < 0) weaponAttack = 0;
        int price = 0;
        // Same price formula as CreateWeapon without the affix multiplier; CreateSwordHilt(12,
        // 1.5f) with the other stats at 0 prices at 0.5*1500 + 2*20 = 790.
        price = (int)(weaponInterval * 100 * 15 + newSwordHilt.CritChance * 100 * 50 + newSwordHilt.CritDamage * 100 * 10 + newSwordHilt.Defense * 30 + newSwordHilt.MultiAttack * 200 + weaponAttack * 20);
        newSwordHilt.Price = price;
        newSwordHilt.ItemLayer = ItemLayer.Top;

        return newSwordHilt;
    }

    /// <summary>
    /// 计算属性条数
    /// </summary>
    private static int CaclWeaponAffixesCount(QualityType type)
    {
        // White through Red map to 1, 2, 3, 4, 6 and 7 affixes; any other quality value gets none.
        if (type == QualityType.White)
        {
            return 1;
        }
        if (type == QualityType.Green)
        {
            return 2;
        }
        if (type == QualityType.Blue)
        {
            return 3;
        }
        if (type == QualityType.Purple)
        {
            return 4;
        }
        if (type == QualityType.Orange)
        {
            return 6;
        }
        if (type == QualityType.Red)
        {
            return 7;
        }
        return 0;
    }

    /// <summary>
    /// 计算武器品质
    /// </summary>
    private static QualityType CaclWeaponQuality(List<int> materialIds)
    {
        // The initial 1 is kept only if no branch below assigns quality.
        int quality = 1;
        CalcQualityData(materialIds, out int minQuality, out int maxQuality, out int minQualityNum, out int maxQualityNum);
        CalcMedianValue(materialIds, out int medianValue);
        int maxNum = maxQualityNum;
        int diff = maxQuality - minQuality;

        // Equal lowest and highest quality means all materials share one quality, which becomes
        // the result unchanged.
        if (diff == 0)
        {
            quality = minQuality;
        }
        else
        {
            int quality5Num = GetMaterialQualityNum(materialIds, QualityType.Orange);
            int quality4Num = GetMaterialQualityNum(materialIds, QualityType.Purple);
            Debug.Log($"n:{diff} quality4Num:{quality4Num} quality5Num:{quality5Num} medianValue:{medianValue}");

            // With any Orange or Purple material, an Orange roll is tried first with odds by
            // Orange count, then a Purple roll; if both fail, the median is used 85% of the time
            // and median+1, capped at 5, otherwise.
            if (quality5Num > 0 || quality4Num > 0)
            {
                bool matched = false;
                if (quality5Num > 0 && TryGenerateRareMaterial5(quality5Num))
                {
                    quality = 5;
                    matched = true;
                }
                if (!matched && quality4Num > 0 && TryGenerateRareMaterial4(quality4Num))
                {
                    quality = 4;
                    matched = true;
                }
                if (!matched)
                {
                    float rand = Random.value;
                    if (rand < 0.85f)
                        quality = medianValue;
                    else if (rand < 1.0f)
                    {
                        quality = medianValue + 1;
                        if (quality == 6) quality--;
                    }
                }
            }
            else
            {
                // 最高品阶材料恰好 2 个时，品质 +1
                if (maxNum == 2)
                {
                    // Qualities [1, 2, 3, 3]: median (2+3)/2 = 2, two materials at the top quality
                    // 3, so the result is 3.
                    medianValue += 1;
                }
                quality = medianValue;
            }
        }

        // 突破：强制突破就绪时直接 +1，否则按 1% + 天赋加成的概率 +1
        LastForgeUsedForcedOverlimit = false;
        // The overlimit bonus needs the talent unlocked; the forced path also needs
        // ForgeBagGrid.Instance present and AppData reporting readiness, and only that path sets
        // LastForgeUsedForcedOverlimit.
        if (TalentManager.talentBonus.isOverlimitUnlocked)
        {
            bool forceThis = AppData.IsOverlimitForgeReady();
            // 只有大炉场景中 ForgeBagGrid.Instance 存在时才走强制突破
            if (ForgeBagGrid.Instance != null && forceThis)
            {
                quality++;
                LastForgeUsedForcedOverlimit = true;
            }
            else
            {
                // Otherwise the chance is 1% plus the talent's overlimitProbAdd, so an add of 0.04
                // gives a 5% chance of +1.
                float finalMinOverlimitRate = 0.01f + TalentManager.talentBonus.overlimitProbAdd;
                if (Random.value < finalMinOverlimitRate)
                {
                    quality++;
                }
            }
        }

        // The highest QualityType value is the upper bound; clamping runs after every bonus, so a
        // +1 on a quality already at the maximum is discarded.
        int maxQualityValue = Enum.GetValues(typeof(QualityType)).Cast<int>().Max();
        Debug.Log($"maxValue:{maxQualityValue}");

        if (quality < 1)
            quality = 1;
        else if (quality > maxQualityValue)
            quality = maxQualityValue;

        return (QualityType)quality;
    }

    #region  CalcQualityData
    //计算最低、最高品质阶段和个数
    private static void CalcQualityData(List<int> materialIds, out int minQuality, out int maxQuality, out int minQualityNum, out int maxQualityNum)
    {
        // Sentinels -1 and 999 are replaced by the first material; an empty list leaves them and
        // both counts at 0.
        maxQuality = -1;
        minQuality = 999;
        minQualityNum = 0;
        maxQualityNum = 0;

        for (int i = 0; i < materialIds.Count; i++)
        {
            MaterialData materialData = Singleton<DataSource>.Instance.materialsDatabase.GetData(materialIds[i]);
            if ((int)materialData.Quality > maxQuality)
            {
                maxQuality = (int)materialData.Quality;
            }
            if ((int)materialData.Quality < minQuality)
            {
                minQuality = (int)materialData.Quality;
            }
        }

        // The second pass counts ties at the extremes, which needs the final minimum and maximum
        // from the first pass; [2, 4, 4] gives minimum 2 once and maximum 4 twice.
        for (int i = 0; i < materialIds.Count; i++)
        {
            MaterialData materialData = Singleton<DataSource>.Instance.materialsDatabase.GetData(materialIds[i]);
            if ((int)(materialData.Quality) == maxQuality)
            {
                maxQualityNum++;
            }
            if ((int)(materialData.Quality) == minQuality)
            {
                minQualityNum++;
            }
        }
    }

    //计算材质品阶列表中位数
    private static void CalcMedianValue(List<int> materialIds, out int medianValue)
    {
        List<int> qualityValues = new List<int>();
        for (int i = 0; i < materialIds.Count; i++)
        {
            MaterialData materialData = Singleton<DataSource>.Instance.materialsDatabase.GetData(materialIds[i]);
            qualityValues.Add((int)materialData.Quality);
        }
        qualityValues.Sort();

        if (qualityValues.Count == 0)
        {
            medianValue = 0;
        }
        else if (qualityValues.Count % 2 == 1)
        {
            // Odd counts take the middle element after sorting, so [1, 4, 2] gives 2.
            medianValue = qualityValues[qualityValues.Count / 2];
        }
        else
        {
            // Even counts average the two middle values with integer division, rounding down: [2,
            // 3] gives 2, [2, 4] gives 3.
            medianValue = (qualityValues[qualityValues.Count / 2 - 1] + qualityValues[qualityValues.Count / 2]) / 2;
        }
    }

    //获取对应品阶个数
    private static int GetMaterialQualityNum(List<int> materialIds, QualityType type)
    {
        // Counts entries, duplicates included, whose material has exactly the given quality.
        int num = 0;
        for (int i = 0; i < materialIds.Count; i++)
        {
            MaterialData materialData = Singleton<DataSource>.Instance.materialsDatabase.GetData(materialIds[i]);
            if (materialData.Quality == type)
            {
                num++;
            }
        }
        return num;
    }

    //5品材料替换3品时的概率计算
    private static bool TryGenerateRareMaterial5(int baseAmount)
    {
        int n = baseAmount;
        float probability = 0;
        // Odds rise with the number of Orange materials, from 8% for one to 100% for five; any
        // other count leaves probability 0, so the roll fails.
        switch (n)
        {
            case 1:
                probability = 0.08f;
                break;
            case 2:
                probability = 0.2f;
                break;
            case 3:
                probability = 0.4f;
                break;
            case 4:
                probability = 0.7f;
                break;
            case 5:
                probability = 1.0f;
                break;
        }

        if (UnityEngine.Random.value < probability)
        {
            return true;
        }
        return false;
    }

    //4品材料替换3品时的概率计算
    private static bool TryGenerateRareMaterial4(int baseAmount)
    {
        int n = baseAmount;
        float probability = 0;
        // Purple odds run 5%, 15%, 30%, 50% and 100% for one to five materials; other counts give
        // 0 and the roll fails.
        switch (n)
        {
            case 1:
                probability = 0.05f;
                break;
            case 2:
                probability = 0.15f;
                break;
            case 3:
                probability = 0.3f;
                break;
            case 4:
                probability = 0.5f;
                break;
            case 5:
                probability = 1.0f;
                break;
        }

        if (UnityEngine.Random.value < probability)
        {
            return true;
        }
        return false;
    }
    #endregion

    /// <summary>
    /// 熔炼武器
    /// </summary>
    public static SwordHiltData SmeltWeapon(WeaponData weaponData, Vector2 attack, Vector2 attackSpeed, Vector2 critChance, Vector2 critDamage, Vector2 defense, Vector2 multiAttack)
    {
        // The weapon's own hilt object is modified in place and returned, so the caller's
        // WeaponData sees the new stats too.
        var newSwordHilt = weaponData.SwordHilt;
        // Float ranges cast to int truncate, so attack (10, 15) yields 10 to 14 unless the roll
        // lands exactly on 15; the interval is not rounded here, unlike CreateSwordHilt.
        newSwordHilt.Attack = (int)Random.Range(attack.x, attack.y);
        newSwordHilt.AttackInterval = Random.Range(attackSpeed.x, attackSpeed.y);
        newSwordHilt.CritChance = Random.Range(critChance.x, critChance.y);
        newSwordHilt.CritDamage = Random.Range(critDamage.x, critDamage.y);
        newSwordHilt.Defense = (int)Random.Range(defense.x, defense.y);
        newSwordHilt.MultiAttack = Random.Range(multiAttack.x, multiAttack.y);

        return newSwordHilt;
    }

    /// <summary>
    /// 重铸武器
    /// </summary>
    public static WeaponData ReforgeWeapon(WeaponData weaponData, List<int> lockIndex, List<int> lockSwordIndex)
    {
        List<WeaponAffixes> affixes = weaponData.Affixes;
        List<WeaponAffixes> swordHiltAffixes = weaponData.SwordHilt.Affixes;
        List<WeaponAffixes> recordAffixes = new List<WeaponAffixes>();

        //词缀属性
        int attackCount = affixes.Count + swordHiltAffixes.Count - lockIndex.Count - lockSwordIndex.Count;
        // One new affix is rolled per unlocked slot across hilt and weapon; lock lists must hold
        // distinct, in-range indices for that count to match the slots filled below.
        List<AffixesData> affixesDatabases = Singleton<DataSource>.Instance.weaponAffixesDatabase.Datas.Take(25)
            .Where(m => (int)m.MinQuality <= (int)weaponData.Quality).ToList();
        affixesDatabases = RandomPickAffixes(affixesDatabases, attackCount);
        List<WeaponAffixesType> intList = new List<WeaponAffixesType>
        {
            WeaponAffixesType.Penetration,
            WeaponAffixesType.BlacksmithFavor,
            WeaponAffixesType.Luck,
            WeaponAffixesType.AttackCount,
            WeaponAffixesType.ReviveCount
        };
        // Rolling mirrors CreateWeapon, using the weapon's current quality for the pool and bonus
        // ranges.
        for (int i = 0; i < affixesDatabases.Count; i++)
        {
            var affixesData = affixesDatabases[i];
            var affixesOne = new WeaponAffixes();
            affixesOne.Type = affixesData.Type;
            if (affixesData.BonusType != AffixesBonusType.special)
            {
                int qualityIndex = (int)weaponData.Quality - 1;
                if (weaponData.Quality == QualityType.Red)
                {
                    qualityIndex -= 1;
                }
                var range = affixesData.BonusRanges[qualityIndex];
                if (intList.Contains(affixesOne.Type))
                {
                    affixesOne.Bonus = Mathf.Round(Random.Range((int)range.minValue, (int)range.maxValue + 1) * 100) / 100.0f;
                }
                else
                {
                    affixesOne.Bonus = Mathf.Round((Random.Range(range.minValue, range.maxValue) * 100)) / 100.0f;
                }
                if (affixesOne.Bonus == range.maxValue)
                {
                    affixesOne.Quality = QualityType.Orange;
                }
                else
                {
                    affixesOne.Quality = QualityType.Blue;
                }
            }
            recordAffixes.Add(affixesOne);
        }

        // New affixes are consumed in order: unlocked hilt slots first, then unlocked weapon
        // slots.
        int affixesHasAdd = 0;
        for (int i = 0; i < swordHiltAffixes.Count; i++)
        {
            if (!lockSwordIndex.Contains(i))
            {
                swordHiltAffixes[i] = recordAffixes[affixesHasAdd];
                affixesHasAdd++;
            }
        }
        // Weapon affixes use combined indices offset by the hilt count; with 2 hilt and 3 weapon
        // affixes, lockSwordIndex [1] and lockIndex [3] roll 3 affixes, filling hilt slot 0 and
        // weapon slots 0 and 2.
        for (int i = swordHiltAffixes.Count; i < affixes.Count + swordHiltAffixes.Count; i++)
        {
            if (!lockIndex.Contains(i))
            {
                affixes[i - swordHiltAffixes.Count] = recordAffixes[affixesHasAdd];
                affixesHasAdd++;
            }
        }

        // Both lists were edited in place, so these assignments store the same list objects back.
        weaponData.Affixes = affixes;
        weaponData.SwordHilt.Affixes = swordHiltAffixes;


        return weaponData;
    }

    #region Clone methods for remote decomposition
    /// <summary>
    /// Clone SwordHiltData for temporary display (does not affect the original)
    /// </summary>
    public static SwordHiltData CloneSwordHilt(SwordHiltData source)
    {
        if (source == null)
            return null;

        var newSwordHilt = new SwordHiltData();

        // Copy ItemBase fields
        CopyBagItemBaseFields(source, newSwordHilt);
        // The clone gets a new GUID-based id in the 32-digit "N" format, distinct from the
        // source's id.
        newSwordHilt.Id = "SwordHilt_" + System.Guid.NewGuid().ToString("N");
        newSwordHilt.Name = source.Name;

        // Copy SwordHiltData specific fields
        newSwordHilt.Quality = source.Quality;
        newSwordHilt.SmeltTimes = source.SmeltTimes;
        newSwordHilt.Attack = source.Attack;
        newSwordHilt.Defense = source.Defense;
        newSwordHilt.CritChance = source.CritChance;
        newSwordHilt.CritDamage = source.CritDamage;
        newSwordHilt.MultiAttack = source.MultiAttack;
        newSwordHilt.AttackInterval = source.AttackInterval;
        newSwordHilt.ShapeId = source.ShapeId;

        // Deep copy Affixes list
        newSwordHilt.Affixes = CloneAffixes(source.Affixes);

        return newSwordHilt;
    }

    /// <summary>
    /// Clone WeaponData for temporary display (does not affect the original)
    /// </summary>
    public static WeaponData CloneWeapon(WeaponData source)
    {
        if (source == null)
            return null;

        var newWeapon = new WeaponData();

        // Copy ItemBase fields
        CopyBagItemBaseFields(source, newWeapon);
        // The weapon and its cloned hilt each get their own new id.
        newWeapon.Id = "Weapon_" + System.Guid.NewGuid().ToString("N");
        newWeapon.Name = source.Name;

        // Clone SwordHilt
        newWeapon.SwordHilt = CloneSwordHilt(source.SwordHilt);

        // Copy WeaponData specific fields
        newWeapon.Quality = source.Quality;
        newWeapon.ShapeId = source.ShapeId;
        newWeapon.SmeltTimes = source.SmeltTimes;

        // Deep copy lists
        newWeapon.MaterialIds = CloneMaterialIds(source.MaterialIds);
        newWeapon.Skills = CloneSkills(source.Skills);
        newWeapon.Affixes = CloneAffixes(source.Affixes);

        return newWeapon;
    }

    /// <summary>
    /// Copy base fields from BagItemBase
    /// </summary>
    private static void CopyBagItemBaseFields(BagItemBase source, BagItemBase target)
    {
        target.Title = source.Title;
        target.ItemType = source.ItemType;
        target.ItemLayer = source.ItemLayer;
        target.Price = source.Price;
        if (source.OccupiedSlots != null)
        {
            // Slots are rebuilt as new ItemSlotInfo objects from pos and type; a null source list
            // leaves the target's list as constructed.
            target.OccupiedSlots = source.OccupiedSlots.Select(s => new ItemSlotInfo(s.pos, s.type)).ToList();
        }

        // Copy private fields via reflection
        var sourceTypeField = typeof(BagItemBase).GetField("sourceType", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // Private sourceType and isUnOccupySlot are copied by reflection; if a field is not found,
        // the null-conditional skips the copy without error.
        sourceTypeField?.SetValue(target, sourceTypeField.GetValue(source));

        var isUnOccupySlotField = typeof(BagItemBase).GetField("isUnOccupySlot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        isUnOccupySlotField?.SetValue(target, isUnOccupySlotField.GetValue(source));
    }

    /// <summary>
    /// Deep clone affixes list
    /// </summary>
    private static List<WeaponAffixes> CloneAffixes(List<WeaponAffixes> affixes)
    {
        // A null list clones to an empty list, so the clone's affix list is never null.
        if (affixes == null)
            return new List<WeaponAffixes>();

        return affixes.Select(a => new WeaponAffixes
        {
            Type = a.Type,
            Bonus = a.Bonus,
            Quality = a.Quality
        }).ToList();
    }

    /// <summary>
    /// Deep clone material ids list
    /// </summary>
    private static List<WeaponMaterialId> CloneMaterialIds(List<WeaponMaterialId> materialIds)
    {
        if (materialIds == null)
            return new List<WeaponMaterialId>();

        // Absorption rates are copied, not re-rolled, so the clone keeps the source's material
        // values.
        return materialIds.Select(m => new WeaponMaterialId
        {
            Id = m.Id,
            IsObtained = m.IsObtained,
            AbsRate = m.AbsRate
        }).ToList();
    }

    /// <summary>
    /// Deep clone skills list
    /// </summary>
    private static List<WeaponSkill> CloneSkills(List<WeaponSkill> skills)
    {
        if (skills == null)
            return new List<WeaponSkill>();

        // Each skill is rebuilt as a new WeaponSkill with the same id and bonus values.
        return skills.Select(s => new WeaponSkill
        {
            SkillId = s.SkillId,
            QualityBonus = s.QualityBonus,
            QualityBonusEx = s.QualityBonusEx
        }).ToList();
    }
    #endregion
}
