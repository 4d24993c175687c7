/*
 * Currency pickup: while enabled it is listed in totalCoinsAndExps. When absorbed it plays a sound
 * and pools itself. It then adds dropGold to the matching ScenePlayerData currency and raises that
 * currency's change event. Only Gold gets the bonus multiplier.
 */
using UnityEngine;

public class GoldDrop : BaseDrop
{
    public long dropGold;
    [Header("货币种类")]
    public CurrencyType currencyType;
    private void Start()
    {
    }
    public override void OnEnable()
    {
        base.OnEnable();
        ScenePlayerData.totalCoinsAndExps.Add(this.gameObject);
    }

    public override void OnAbsorbed()
    {
        AudioManager.Instance.PlaySound(AudioHash.Exp_Pick);

        OnRecycle();
        //局内点数获取增益
        float goldBonus = 1;
        // Each item with id 54 multiplies the bonus by its first star bonus. Each upgrade choice
        // with id 12 then adds its ExtraValue1 to it.
        AppData.EachItemById(54, item =>
              {
                  goldBonus *= (item.BagItemBase as PropData).StarEffectBonus[0];
              });

        foreach (var upgradeChoiceDataInfo in ScenePlayerData.upgradeChoiceDatas)
        {
            if (upgradeChoiceDataInfo.upgradeChoiceData.Id == 12)
            {
                goldBonus += upgradeChoiceDataInfo.ExtraValue1;
            }
        }
        // The cast truncates. For example, one item at 1.2 plus an upgrade of 0.1 gives 1.3, so 10
        // gold gives 13. With a bonus of 1.25, 10 gold gives 12.5, which truncates to 12.
        long goldValue = (long)(dropGold * goldBonus);
        if (currencyType == CurrencyType.Gold)
        {
            ScenePlayerData.goinNum += goldValue;
            EventBus.GoldChanged();
        }
        else if (currencyType == CurrencyType.SoulIngot)
        {
            // The other currencies add the raw dropGold without the bonus.
            ScenePlayerData.SoulIngot += dropGold;
            EventBus.SoulIngotChanged();
        }
        else if (currencyType == CurrencyType.SoulDust)
        {
            ScenePlayerData.SoulDust += dropGold;
            EventBus.SoulDustChanged();
        }
        else if (currencyType == CurrencyType.SoulThread)
        {
            ScenePlayerData.SoulThread += dropGold;
            EventBus.SoulThreadChanged();
        }
        else if (currencyType == CurrencyType.Crystal)
        {
            ScenePlayerData.Crystal += dropGold;
            EventBus.CrystalChanged();
        }
    }

    protected override void OnRecycle()
    {
        ScenePlayerData.totalCoinsAndExps.Remove(this.gameObject);
        // The pool key must match the currency, so each currency goes back to its own drop pool.
        if (currencyType == CurrencyType.Gold)
        {
            UISingleton<EffectPool>.Instance.ReturnToPool(this.gameObject, EffectType.Gold_Drop);
        }
        else if (currencyType == CurrencyType.SoulIngot)
        {
            UISingleton<EffectPool>.Instance.ReturnToPool(this.gameObject, EffectType.SoulIngot_Drop);
        }
        else if (currencyType == CurrencyType.SoulDust)
        {
            UISingleton<EffectPool>.Instance.ReturnToPool(this.gameObject, EffectType.SoulDust_Drop);
        }
        else if (currencyType == CurrencyType.SoulThread)
        {
            UISingleton<EffectPool>.Instance.ReturnToPool(this.gameObject, EffectType.SoulThread_Drop);
        }
        else if (currencyType == CurrencyType.Crystal)
        {
            UISingleton<EffectPool>.Instance.ReturnToPool(this.gameObject, EffectType.Crystal_Drop);
        }
    }
}
