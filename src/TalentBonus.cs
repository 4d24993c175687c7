using System.Collections.Generic;
using UnityEngine;

public class TalentBonus : MonoBehaviour
{
    // 运行时追踪数据（防止数值叠加）
    public int building3Num; public float building3Bonus; public int building3TempAttr; //能量
    public int building4Num;//磁力屋
    public int initMagnetNum;
    public float building2Bonus; //弹簧屋
    public int building7CoinNum; public float building7MaterialBonus; //财富（铜）
    public int building0Num; //体力屋
    public int building1Num; //法术屋
    public float buildingRanggeBonus; //角度屋
    public float building5QualityBonus; //淬炼
    public float building8RecoverHp; //生命（金）


    //战士
    public float multiDebuffDmgBoost; //减益伤害增幅
    public float rangeBonus; //攻击半径

    //法师
    public float multiAttackBonus; //攻击覆盖角度
    public float castSpeedBonus; //抽取施法间隔
    public float bleedOnPhysicalDmg; //物理攻击出血几率
    public float bleedEffectBonus; //出血效果加成
    public float bleedDurationBonus; //出血持续时间加成
    public float attackInterval; //攻击间隔
    public float buffDurationBonus; //Buff持续时间
    public float fireDebuffDmgBonus; //火系伤害
    public float freezeDebuffControl; //冰系控制时间
    public float lightningDebuffDmgAmp;
    public float poisonDebuffDmgAmp;
    public float physicalSpellChance; //物理几率
    public float  fireSpellChance; //火焰几率
    public float iceSpellChance; //冰霜几率
    public float lightningSpellChance; //雷暴几率
    public float poisonSpellChance; //毒素几率

    //铁匠
    public float physicalDamageBonus; //物理伤害加成
    public float damageBonus; //增加伤害
    public float statslDamageBonus; //状态伤害

    /// <summary>
    /// 大神器解锁判定 由升级32级暗兵器解锁
    /// </summary>
    public bool isOverlimitUnlocked;
    /// <summary>
    /// 超限判定加成 砺财塔
    /// </summary>
    public int overlimitForgeThreshold;
    /// <summary>
    /// 铁匠超限等级提升概率
    /// </summary>
    public float overlimitProbAdd;
    /// <summary>
    /// 铁匠锻造词条属性最低达到阈值
    /// </summary>
    public float forgeAttributeMinThreshold;
    /// <summary>
    /// 重铸不扣词条概率
    /// </summary>
    public float materialReturnProb;

    /// <summary>
    /// 强化次数增加
    /// </summary>
    public int maxSmeltCount;

    /// <summary>
    /// 锻造初始属性可无限强化 突破上限
    /// </summary>
    public float smeltAttributeMaxLimit;

    /// <summary>
    /// 魂锭消耗减少
    /// </summary>
    public float soulIngotCostReduction;

    /// <summary>
    /// 范围提升下限无消耗
    /// </summary>
    public float minRangeUpgradeCostReduction;

    /// <summary>
    /// 保留词条概率
    /// </summary>
    public float keepEntryOnSmeltProb;

    /// <summary>
    /// 免费锁词条数量
    /// </summary>
    public int freeLockEntryCount;

    /// <summary>
    /// 词条后期数值上升重铸价格不变
    /// </summary>
    public float fixedEntryRecastCostReduction;

    /// <summary>
    /// 大神器背包增加
    /// </summary>
    public int storageExpansion2;

    /// <summary>
    /// 裁缝固定免费刷新次数
    /// </summary>
    public int freeRefreshCount;

    /// <summary>
    /// 裁缝符文额外槽位数量
    /// </summary>
    public int extraShopSlotCount;

    /// <summary>
    /// 锻炉卷轴商店价格成本减少
    /// </summary>
    public float shopPriceReduction;

    /// <summary>
    /// 卖卷轴价格倍换魂丝
    /// </summary>
    public float itemSellPriceRate;

    /// <summary>
    /// 裁缝神器售出魂丝倍数增益
    /// </summary>
    public bool canSellSuperWeapon;

    /// <summary>
    /// 商品打折概率
    /// </summary>
    public float discountItemProb;

    /// <summary>
    /// 稀有材料售出概率增益
    /// </summary>
    public float rareMaterialSellProb;

    /// <summary>
    /// 商品打折品数量
    /// </summary>
    public int discountItemCount;

    /// <summary>
    /// 商品打折率
    /// </summary>
    public float discountItemRate;

    /// <summary>
    /// 购买材料买一送一概率
    /// </summary>
    public float materialBuyOneGetOneProb;

    /// <summary>
    /// 锻炉固定免费刷新次数
    /// </summary>
    public int canLockShopItem;

    /// <summary>
    /// 免费神器一次概率
    /// </summary>
    public float freeItemProb;

    /// <summary>
    /// 卷轴飞入报补银
    /// </summary>
    public float tailorReturnShardChance;

    /// <summary>
    /// 卷轴掉落碎银几率
    /// </summary>
    public float bagShardDropRateBonus;

    /// <summary>
    /// 矿车扩容1
    /// </summary>
    public int mineCartExpansion1;

    /// <summary>
    /// 矿车扩容2
    /// </summary>
    public int mineCartExpansion2;

    /// <summary>
    /// 铁匠额外加工位解锁
    /// </summary>
    public int takeMoreItemWithDead;

    /// <summary>
    /// 储存区扩容1
    /// </summary>
    public int storageExpansion1;

    /// <summary>
    /// 准备区扩容
    /// </summary>
    public int preparationAreaExpansion;

    /// <summary>
    /// 铸造者法术屋上限
    /// </summary>
    public int memoryNum;

    /// <summary>
    /// 删除法术付费
    /// </summary>
    public int deleteSpellNum;

    /// <summary>
    /// 重铸法术付费
    /// </summary>
    public int resetSpellNum;

    /// <summary>
    /// 轮盘额外一个法术
    /// </summary>
    public bool startWithExtraSpell;
    /// <summary>
    /// 属性法术封印数量
    /// </summary>
    public int unlockSpellBanSlot;
    /// <summary>
    /// 法术数量上限增加
    /// </summary>
    public int maxSpellCountBonus;
    /// <summary>
    /// 法术转轮完全重复
    /// </summary>
    public float spellDoubleChance;
    /// <summary>
    /// 其他系法术几率
    /// </summary>
    public float otherSubclassChanceBonus;
    /// <summary>
    /// 附术额外一槽
    /// </summary>
    public int unlockSpellBanSlot2;
    /// <summary>
    /// 屏蔽火系
    /// </summary>
    public bool excludeFireSpells;
    /// <summary>
    /// 屏蔽冰系
    /// </summary>
    public bool excludeIceSpells;
    /// <summary>
    /// 屏蔽电系
    /// </summary>
    public bool excludeLightningSpells;
    /// <summary>
    /// 屏蔽毒系
    /// </summary>
    public bool excludePoisonSpells;
    /// <summary>
    /// 屏蔽物理系
    /// </summary>
    public bool excludePhysicalSpells;
    /// <summary>
    /// 具体附加法术ID
    /// </summary>
    public List<int> excludeSpellIds = new List<int>();

    /// <summary>
    /// 初始化数据
    /// </summary>
    public void InitData()
    {
        // 建筑数据重置
        building3Num = 0;
        building3Bonus = 0f;
        building3TempAttr = 0;
        building4Num = 0;
        initMagnetNum = 0;
        building2Bonus = 0f;
        building7CoinNum = 0;
        building7MaterialBonus = 0f;
        building0Num = 0;
        building1Num = 0;
        buildingRanggeBonus = 0f;
        building5QualityBonus = 0f;
        building8RecoverHp = 0f;

        // 战士相关
        multiDebuffDmgBoost = 0f;
        rangeBonus = 0f;

        // 法师相关
        multiAttackBonus = 0f;
        castSpeedBonus = 0f;
        bleedOnPhysicalDmg = 0f;
        bleedEffectBonus = 0f;
        bleedDurationBonus = 0f;
        attackInterval = 0f;
        buffDurationBonus = 0f;
        fireDebuffDmgBonus = 0f;
        freezeDebuffControl = 0f;
        lightningDebuffDmgAmp = 0f;
        poisonDebuffDmgAmp = 0f;
        physicalSpellChance = 0f;
        fireSpellChance = 0f;
        iceSpellChance = 0f;
        lightningSpellChance = 0f;
        poisonSpellChance = 0f;

        // 铁匠相关
        physicalDamageBonus = 0f;
        damageBonus = 0f;
        statslDamageBonus = 0f;
        isOverlimitUnlocked = false;
        overlimitForgeThreshold = 0;
        overlimitProbAdd = 0f;
        forgeAttributeMinThreshold = 0f;
        materialReturnProb = 0f;
        maxSmeltCount = 0;
        smeltAttributeMaxLimit = 0f;
        soulIngotCostReduction = 0f;
        minRangeUpgradeCostReduction = 0f;
        keepEntryOnSmeltProb = 0f;
        freeLockEntryCount = 0;
        fixedEntryRecastCostReduction = 0f;

        // 商人相关
        freeRefreshCount = 0;
        extraShopSlotCount = 0;
        shopPriceReduction = 0f;
        itemSellPriceRate = 0f;
        canSellSuperWeapon = false;
        discountItemProb = 0f;
        rareMaterialSellProb = 0f;
        discountItemCount = 0;
        discountItemRate = 0f;
        materialBuyOneGetOneProb = 0f;
        canLockShopItem = 0;
        freeItemProb = 0f;

        // 裁缝相关
        tailorReturnShardChance = 0f;

        // 工程师相关
        mineCartExpansion1 = 0;
        mineCartExpansion2 = 0;
        bagShardDropRateBonus = 0f;

        // 背包相关
        storageExpansion1 = 0;
        storageExpansion2 = 0;
        preparationAreaExpansion = 0;
        takeMoreItemWithDead = 0;

        memoryNum = 0;
        deleteSpellNum = 0;
        resetSpellNum = 0;

        // 法术系统
        startWithExtraSpell = false;
        unlockSpellBanSlot = 0;
        maxSpellCountBonus = 0;
        spellDoubleChance = 0f;
        otherSubclassChanceBonus = 0f;
        unlockSpellBanSlot2 = 0;
        excludeFireSpells = false;
        excludeIceSpells = false;
        excludeLightningSpells = false;
        excludePoisonSpells = false;
        excludePhysicalSpells = false;
        excludeSpellIds.Clear();
    }

    public void PrintAllBonusInfo()
    {
#if UNITY_EDITOR
        // 工程师建筑提升
        LogIfNotZero("building3Num", building3Num);
        LogIfNotZero("building3Bonus", building3Bonus);
        LogIfNotZero("building3TempAttr", building3TempAttr);
        LogIfNotZero("building4Num", building4Num);
        LogIfNotZero("initMagnetNum", initMagnetNum);
        LogIfNotZero("building2Bonus", building2Bonus);
        LogIfNotZero("building7CoinNum", building7CoinNum);
        LogIfNotZero("building7MaterialBonus", building7MaterialBonus);
        LogIfNotZero("building0Num", building0Num);
        LogIfNotZero("building1Num", building1Num);
        LogIfNotZero("buildingRanggeBonus", buildingRanggeBonus);
        LogIfNotZero("building5QualityBonus", building5QualityBonus);
        LogIfNotZero("building8RecoverHp", building8RecoverHp);
        // 战士加成
        LogIfNotZero("multiDebuffDmgBoost", multiDebuffDmgBoost);
        LogIfNotZero("rangeBonus", rangeBonus);
        // 法师加成
        LogIfNotZero("multiAttackBonus", multiAttackBonus);
        LogIfNotZero("castSpeedBonus", castSpeedBonus);
        LogIfNotZero("bleedOnPhysicalDmg", bleedOnPhysicalDmg);
        LogIfNotZero("bleedEffectBonus", bleedEffectBonus);
        LogIfNotZero("bleedDurationBonus", bleedDurationBonus);
        LogIfNotZero("attackInterval", attackInterval);
        LogIfNotZero("physicalSpellChance", physicalSpellChance);
        LogIfNotZero("fireSpellChance", fireSpellChance);
        LogIfNotZero("iceSpellChance", iceSpellChance);
        LogIfNotZero("lightningSpellChance", lightningSpellChance);
        LogIfNotZero("poisonSpellChance", poisonSpellChance);
        // 铁匠加成
        LogIfNotZero("physicalDamageBonus", physicalDamageBonus);
        LogIfNotZero("damageBonus", damageBonus);
        LogIfNotZero("statslDamageBonus", statslDamageBonus);
        LogIfTrue("isOverlimitUnlocked", isOverlimitUnlocked);
        LogIfNotZero("overlimitForgeThreshold", overlimitForgeThreshold);
        LogIfNotZero("overlimitProbAdd", overlimitProbAdd);
        LogIfNotZero("forgeAttributeMinThreshold", forgeAttributeMinThreshold);
        LogIfNotZero("materialReturnProb", materialReturnProb);
        LogIfNotZero("maxSmeltCount", maxSmeltCount);
        LogIfNotZero("smeltAttributeMaxLimit", smeltAttributeMaxLimit);
        LogIfNotZero("soulIngotCostReduction", soulIngotCostReduction);
        LogIfNotZero("minRangeUpgradeCostReduction", minRangeUpgradeCostReduction);
        LogIfNotZero("keepEntryOnSmeltProb", keepEntryOnSmeltProb);
        LogIfNotZero("freeLockEntryCount", freeLockEntryCount);
        LogIfNotZero("fixedEntryRecastCostReduction", fixedEntryRecastCostReduction);
        // 商人加成
        LogIfNotZero("freeRefreshCount", freeRefreshCount);
        LogIfNotZero("extraShopSlotCount", extraShopSlotCount);
        LogIfNotZero("shopPriceReduction", shopPriceReduction);
        LogIfNotZero("itemSellPriceRate", itemSellPriceRate);
        LogIfTrue("canSellSuperWeapon", canSellSuperWeapon);
        LogIfNotZero("discountItemProb", discountItemProb);
        LogIfNotZero("rareMaterialSellProb", rareMaterialSellProb);
        LogIfNotZero("discountItemCount", discountItemCount);
        LogIfNotZero("discountItemRate", discountItemRate);
        LogIfNotZero("materialBuyOneGetOneProb", materialBuyOneGetOneProb);
        LogIfNotZero("canLockShopItem", canLockShopItem);
        LogIfNotZero("freeItemProb", freeItemProb);
        // 裁缝加成
        LogIfNotZero("tailorReturnShardChance", tailorReturnShardChance);
        // 工程师加成
        LogIfNotZero("mineCartExpansion1", mineCartExpansion1);
        LogIfNotZero("mineCartExpansion2", mineCartExpansion2);
        LogIfNotZero("bagShardDropRateBonus", bagShardDropRateBonus);
        // 铁匠加成
        LogIfNotZero("takeMoreItemWithDead", takeMoreItemWithDead);
        // 背包加成
        LogIfNotZero("storageExpansion1", storageExpansion1);
        LogIfNotZero("storageExpansion2", storageExpansion2);
        LogIfNotZero("preparationAreaExpansion", preparationAreaExpansion);
        LogIfNotZero("memoryNum", memoryNum);
        LogIfNotZero("deleteSpellNum", deleteSpellNum);
        LogIfNotZero("resetSpellNum", resetSpellNum);
        // 法术系统
        LogIfTrue("startWithExtraSpell", startWithExtraSpell);
        LogIfNotZero("unlockSpellBanSlot", unlockSpellBanSlot);
        LogIfNotZero("maxSpellCountBonus", maxSpellCountBonus);
        LogIfNotZero("spellDoubleChance", spellDoubleChance);
        LogIfNotZero("otherSubclassChanceBonus", otherSubclassChanceBonus);
        LogIfNotZero("unlockSpellBanSlot2", unlockSpellBanSlot2);
        LogIfTrue("excludeFireSpells", excludeFireSpells);
        LogIfTrue("excludeIceSpells", excludeIceSpells);
        LogIfTrue("excludeLightningSpells", excludeLightningSpells);
        LogIfTrue("excludePoisonSpells", excludePoisonSpells);
        LogIfTrue("excludePhysicalSpells", excludePhysicalSpells);
#endif
    }

    private void LogIfNotZero(string label, int value)
    {
        if (value != 0) Debug.Log($"{label}: {value}");
    }

    private void LogIfNotZero(string label, float value)
    {
        if (Mathf.Abs(value) > 0.0001f) Debug.Log($"{label}: {value}");
    }

    private void LogIfTrue(string label, bool value)
    {
        if (value) Debug.Log($"{label}: {value}");
    }
}
