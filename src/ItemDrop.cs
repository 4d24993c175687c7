/*
 * Bag-item pickup. SetItemData picks the pool effect and registers the drop in dropItems.
 * OnAbsorbed tries bags in a fixed order. On success it records books, pools the drop and shows a
 * message naming the bag it went to. If every bag is full, it delays the next absorb and nudges
 * the drop aside.
 */
using DG.Tweening;
using UnityEngine;


public class ItemDrop : BaseDrop
{
    private BagItemBase dropItemBase;
    private EffectType curEffectType;

    public BagItemBase GetDropItemData()
    {
        return dropItemBase;
    }
    public void SetItemData(BagItemBase itemBase, EffectType effectType = EffectType.None)
    {
        if (effectType == EffectType.None)
        {
            QualityType qualityType = itemBase.GetQualityType();
            // With no explicit effect, the pooled visual follows the item's quality.
            curEffectType = AppData.GetDropEffectType(qualityType);
        }
        else
        {
            curEffectType = effectType;
        }
        dropItemBase = itemBase;
        // Registering here lets MagnetDrop pull this item.
        ScenePlayerData.dropItems.Add(this);
        AudioManager.Instance.PlaySound(AudioHash.Item_Drop);
    }



    public override void OnAbsorbed()
    {
        // The sound plays even when no bag has room.
        AudioManager.Instance.PlaySound(AudioHash.Exp_Pick);
        bool canAdd = true;

        //特殊道具类型处理
        bool success = false;
        BagGridType gridType = BagGridType.TempStorageBag;
        // Quick-use props try the quick bag first. Every other item, and any quick-use prop the
        // quick bag rejects, goes through the fallback chain below.
        if (dropItemBase.ItemType == BagItemType.Prop)
        {
            if ((dropItemBase as PropData).IsQuickUse)
            {
                success = QuickBagGrid.Instance.AddItem(dropItemBase);
                if (success)
                {
                    gridType = BagGridType.QuickBag;
                }
            }
        }

        if (!success)
        {
            bool addSuccess = PlayerBagGrid.Instance.AddItem(dropItemBase);
            if (!addSuccess)
            {
                // The player bag is tried next. If it is full, items go to the temp bag during
                // battle. Outside battle they go to storage, then temp storage.
                if (AppData.isInBattle)
                {
                    bool success2 = TempBagGrid.Instance.AddItem(dropItemBase);
                    if (!success2)
                    {
                        canAdd = false;
                    }
                    else
                    {
                        gridType = BagGridType.TempBag;
                    }
                }
                else
                {
                    bool success2 = StorageBagGrid.Instance.AddItem(dropItemBase);
                    if (!success2)
                    {

                        bool success3 = TempStorageBagGrid.Instance.AddItem(dropItemBase);
                        if (!success3)
                        {
                            canAdd = false;
                        }
                        else
                        {
                            gridType = BagGridType.TempStorageBag;
                        }
                    }
                    else
                    {
                        gridType = BagGridType.StorageBag;
                    }
                }

            }
            else
            {
                gridType = BagGridType.PlayerBag;
            }
        }

        if (canAdd)
        {
            if (dropItemBase.ItemType == BagItemType.Prop)
            {
                PropData prop = dropItemBase as PropData;
                // PropType is a flag set, so any prop carrying the books flag is recorded.
                if ((prop.PropType & PropType.books) != 0)
                {
                    AppData.RecordNoteObtained(prop.Id);
                }
            }

            OnRecycle();
            if (UISingleton<VillageManager>.Instance)
            {
                // Outside the village there is no VillageManager, so nothing is removed.
                UISingleton<VillageManager>.Instance.unPickItems.Remove(this.gameObject);
            }

            MessageManager.Instance.ShowMessage(dropItemBase, gridType);
        }
        else
        {
            SetDealyAbsorb();
            // 生成随机方向和距离并进行转换
            Vector2 insideUnitCircle = Random.insideUnitCircle.normalized * 0.1f;
            Vector3 random3dDirection = transform.position + new Vector3(insideUnitCircle.x, insideUnitCircle.y, 0f);
            transform.DOMove(random3dDirection, 0.3f).SetEase(Ease.InQuad);
        }
    }
    protected override void OnRecycle()
    {
        // Unregistering before pooling keeps magnets from pulling this drop again.
        ScenePlayerData.dropItems.Remove(this);
        UISingleton<EffectPool>.Instance.ReturnToPool(this.gameObject, curEffectType);
    }

}
