/*
 * Static publish-subscribe hub: each event is private and is reached only through an Add method, a
 * Remove method for most events, and a method that raises it. Every Add first removes the same
 * handler, so subscribing twice still gives one call per raise, and re-adding moves the handler to
 * the end of the call order. Raising with no subscribers does nothing because of the
 * null-conditional invoke. Because the events are static, a subscriber stays referenced until it
 * is removed.
 */
using System;
using UnityEngine;

public static class EventBus
{
    #region 数据变化
    /// <summary>
    /// The only event that carries data: subscribers receive the BagItem passed to
    /// PrimaryWeaponChanged.
    /// </summary>
    static event Action<BagItem> OnPrimaryWeaponChanged;
    static event Action OnMaxHpChanged;
    static event Action OnStatsChanged;

    #endregion


    static event Action OnFontChanged;
    static event Action OnLanugeChanged;
    static event Action OnGuideTaskChanged;
    static event Action OnGoldChange;
    static event Action OnSoulDustChange;
    static event Action OnSoulThreadChange;
    static event Action OnSoulIngotChange;
    static event Action OnCrystalChange;
    static event Action OnBuildingUseChange;




    #region 金币
    public static void AddGoldChangeEvent(Action handler)
    {
        // Removal matches by delegate equality, so Remove works only when given the same method
        // and target that were added, not a new lambda with the same body.
        OnGoldChange -= handler;
        OnGoldChange += handler;
    }

    public static void RemoveGoldChangeEvent(Action handler)
    {
        OnGoldChange -= handler;
    }
    public static void GoldChanged()
    {
        // Handlers run synchronously in subscription order; if one throws, the rest are skipped
        // and the exception reaches the caller of the raise method.
        OnGoldChange?.Invoke();
    }

    #endregion

    #region 搜魂之尘

    /// <summary>
    /// The same add, remove and raise trio as gold, repeated for each of the three soul currencies.
    /// </summary>
    public static void AddSoulDustChangeEvent(Action handler)
    {
        OnSoulDustChange -= handler;
        OnSoulDustChange += handler;
    }

    public static void RemoveSoulDustChangeEvent(Action handler)
    {
        OnSoulDustChange -= handler;
    }
    public static void SoulDustChanged()
    {
        OnSoulDustChange?.Invoke();
    }
    #endregion

    #region 搜魂之线

    public static void AddSoulThreadChangeEvent(Action handler)
    {
        OnSoulThreadChange -= handler;
        OnSoulThreadChange += handler;
    }

    public static void RemoveSoulThreadChangeEvent(Action handler)
    {
        OnSoulThreadChange -= handler;
    }
    public static void SoulThreadChanged()
    {
        OnSoulThreadChange?.Invoke();
    }
    #endregion

    #region 搜魂之锭

    public static void AddSoulIngotChangeEvent(Action handler)
    {
        OnSoulIngotChange -= handler;
        OnSoulIngotChange += handler;
    }

    public static void RemoveSoulIngotChangeEvent(Action handler)
    {
        OnSoulIngotChange -= handler;
    }
    public static void SoulIngotChanged()
    {
        OnSoulIngotChange?.Invoke();
    }
    #endregion 


    #region 晶体事件
    public static void AddCrystalChangeEvent(Action handler)
    {
        OnCrystalChange -= handler;
        OnCrystalChange += handler;
    }

    public static void RemoveCrystalChangeEvent(Action handler)
    {
        OnCrystalChange -= handler;
    }
    public static void CrystalChanged()
    {
        OnCrystalChange?.Invoke();
    }
    #endregion

    /// <summary>
    /// Stats and MaxHp have no Remove method, so their subscribers stay registered for the lifetime
    /// of the program.
    /// </summary>
    public static void AddStatsEvent(Action handler)
    {
        // Remove-then-add still matters here: a component that subscribes every time it is enabled
        // adds no extra copies.
        OnStatsChanged -= handler;
        OnStatsChanged += handler;
    }
    public static void StatsChanged()
    {
        OnStatsChanged?.Invoke();
    }

    public static void AddMaxHpEvent(Action handler)
    {
        OnMaxHpChanged -= handler;
        OnMaxHpChanged += handler;
    }
    public static void MaxHpChanged()
    {
        OnMaxHpChanged?.Invoke();
    }

    public static void AddPrimaryWeaponEvent(Action<BagItem> handler)
    {
        OnPrimaryWeaponChanged -= handler;
        OnPrimaryWeaponChanged += handler;
    }

    public static void RemovePrimaryWeaponEvent(Action<BagItem> handler)
    {
        OnPrimaryWeaponChanged -= handler;
    }

    public static void PrimaryWeaponChanged(BagItem data)
    {
        // Passes the given item on unchanged, including null.
        OnPrimaryWeaponChanged?.Invoke(data);
    }



    public static void AddFontChangeEvent(Action handler)
    {
        OnFontChanged -= handler;
        OnFontChanged += handler;
    }

    public static void RemoveFontChangeEvent(Action handler)
    {
        OnFontChanged -= handler;
    }
    public static void FontChanged()
    {
        OnFontChanged?.Invoke();
    }

    /// <summary>
    /// Language subscribers, such as the localized text component, re-read their text when this is
    /// raised.
    /// </summary>
    public static void AddLanugeChangeEvent(Action handler)
    {
        OnLanugeChanged -= handler;
        OnLanugeChanged += handler;
    }

    public static void RemoveLanugeChangeEvent(Action handler)
    {
        OnLanugeChanged -= handler;
    }
    public static void LanugeChanged()
    {
        OnLanugeChanged?.Invoke();
    }


    public static void AddGuideTaskChangeEvent(Action handler)
    {
        OnGuideTaskChanged -= handler;
        OnGuideTaskChanged += handler;
    }

    public static void RemoveGuideTaskChangeEvent(Action handler)
    {
        OnGuideTaskChanged -= handler;
    }
    public static void GuideTaskChange()
    {
        OnGuideTaskChanged?.Invoke();
    }

    #region 建筑
    public static void AddBuildingUseChangeEvent(Action handler)
    {
        OnBuildingUseChange -= handler;
        OnBuildingUseChange += handler;
    }

    public static void RemoveBuildingUseChangeEvent(Action handler)
    {
        OnBuildingUseChange -= handler;
    }
    /// <summary>
    /// No arguments are passed, so handlers must read the current building state themselves.
    /// </summary>
    public static void BuildingUseChanged()
    {
        OnBuildingUseChange?.Invoke();
    }
    #endregion

}
