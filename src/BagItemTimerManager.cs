/*
 * Runs the timed bag props during battle. After each bag change, OnItemChange checks every prop in
 * layer 0 of the player bag for its activation rule, which is based on neighbouring star items.
 * Each active prop gets a BagItemEffect entry in itemTimers keyed by the prop, plus a UI timer
 * label. Update advances each entry, draws its progress mask and calls Apply when the duration is
 * reached. Apply then runs the prop's effect by id. Some effects remove the prop and its entry
 * from inside that loop.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
/// <summary>
/// One running timer that links the prop that owns it (sourceItem) to the item it acts on
/// (targetItem); durationTimer counts up towards duration.
/// </summary>
public class BagItemEffect
{
    public float duration;

    public float durationTimer;

    public BagItem targetItem;

    public BagItem sourceItem;
    private void Start() { }
    /// <summary>
    /// Dispatches on the source prop's id; ids 14 and 16 use up the source item and drop its timer
    /// and label, while ids 47 and 60 keep it running.
    /// </summary>
    public void Apply()
    {
        var propData = sourceItem.BagItemBase as PropData;
        if (propData.Id == 14)
        {
            BagItemBase allocateAbleItem = null;
            if (targetItem.BagItemBase.ItemType == BagItemType.SwordBase)
            {
                // Sword bases and weapons are cloned through the factory; any other item type is
                // re-added as the same BagItemBase object.
                allocateAbleItem = WeaponFactory.CloneSwordHilt(targetItem.BagItemBase as SwordHiltData);
            }
            else if (targetItem.BagItemBase.ItemType == BagItemType.Weapon)
            {
                allocateAbleItem = WeaponFactory.CloneWeapon(targetItem.BagItemBase as WeaponData);
            }
            else
            {
                allocateAbleItem = targetItem.BagItemBase;
            }
            if (allocateAbleItem != null)
            {
                // Falls back to the temporary bag when the player bag cannot take the copy.
                if (!PlayerBagGrid.Instance.AddItem(allocateAbleItem))
                {
                    TempBagGrid.Instance.AddItem(allocateAbleItem);
                }
            }
            PlayerBagGrid.Instance.RemoveItem(sourceItem);
            Object.Destroy(sourceItem.gameObject);
            // Removing from itemTimers here is allowed because Update loops over a ToList copy,
            // not the live dictionary.
            Singleton<PlayerManager>.Instance.ItemTimerManager.itemTimers.Remove(sourceItem);
            Singleton<PlayerManager>.Instance.ItemTimerManager.RemoveItemTimer(targetItem, sourceItem);
            return;
        }
        else if (propData.Id == 15)
        {
        }
        else if (propData.Id == 16)
        {
            // Queues the target's data in teleportItems and then removes and destroys both the
            // target and the source prop.
            ScenePlayerData.teleportItems.Add(targetItem.BagItemBase);
            PlayerBagGrid.Instance.RemoveItem(sourceItem);
            PlayerBagGrid.Instance.RemoveItem(targetItem);
            Object.Destroy(targetItem.gameObject);
            Object.Destroy(sourceItem.gameObject);
            Singleton<PlayerManager>.Instance.ItemTimerManager.itemTimers.Remove(sourceItem);
            Singleton<PlayerManager>.Instance.ItemTimerManager.RemoveItemTimer(targetItem, sourceItem);
            return;
        }
        else if (propData.Id == 47)
        {
            // The search radius is 80 percent of half the screen height, taken from the player's
            // position, and it only hits colliders on the EnemyHurt layer.
            var screenHeight = AppData.GetScreenHeight() / 2f * 0.8f;
            float damageValue = 10000;
            Collider2D[] results = Physics2D.OverlapCircleAll(Singleton<PlayerManager>.Instance.transform.position, screenHeight, LayerMask.GetMask(new string[] { LayerTag.EnemyHurt.ToString() }));
            // StarEffectBonus[0] caps the number of enemies hit; elite and boss enemies are
            // skipped and do not count toward the cap.
            int maxCount = (int)propData.StarEffectBonus[0];
            int affectedCount = 0;

            foreach (var collider in results)
            {
                var hurtCollision = collider.gameObject.GetComponent<EnemyHurtCollision>();
                if (hurtCollision)
                {
                    EnemyManager manager = hurtCollision.enemyManager;
                    if (manager.EnemyStats.enemyData.IsElte || manager.EnemyStats.enemyData.IsBoss)
                    {
                        continue;
                    }
                    // Each effect starts 1.5 units above the enemy and tweens to its origin over
                    // 0.3 s, matching the lifetime passed to SpawnEffect.
                    var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Item47_Effect, 0.3f);
                    effect.transform.parent = manager.transform;
                    effect.transform.localPosition = new Vector3(0, 1.5f, 0);
                    effect.transform.DOLocalMove(Vector3.zero, 0.3f);

                    manager.TakeDamage(new DamageResult(damageValue, false), null, true, 0.12f);

                    affectedCount++;
                    if (affectedCount >= maxCount)
                        break;
                }
            }
            // Update has already reset durationTimer to 0, so this only restarts the label, using
            // the upgrade-adjusted duration.
            float value = Singleton<PlayerManager>.Instance.ItemTimerManager.GetTimerItemDuration(propData.EffectDuration);
            sourceItem.itemTimerLabel.ResetDuration(value);
            return;
        }
        else if (propData.Id == 60)//神谕
        {
            Singleton<PlayerManager>.Instance.DodgeCountEx += 1;
            // Setting the trigger stops Update from advancing this timer while the trigger stays
            // set, because for id 60 the target is the prop itself.
            sourceItem.itemTimerLabel.SetTrigger(true);
        }
    }
}
public class BagItemTimerManager : MonoBehaviour
{
    public Dictionary<BagItem,BagItemEffect> itemTimers = new Dictionary<BagItem, BagItemEffect>();

    public void InitData()
    {
        itemTimers.Clear();
        if (UISingleton<GameManager>.Instance) 
        {
            UISingleton<GameManager>.Instance.uIItemTimerManager?.InitData();
        }
    }
    private void Start() { }

    private void Update()
    {
        // Timers are frozen outside battle, and durationTimer keeps its value until battle
        // resumes.
        if (!AppData.isInBattle) return;
        foreach (var kvp in itemTimers.ToList())
        {
            var sourceItem = kvp.Key;
            var effect = kvp.Value;

            var targetPropData = effect.targetItem.BagItemBase as PropData;
            // Reads the target's label; for id 60 the target is the source prop itself, because
            // CheckType2Active returns curItem.
            if (targetPropData != null && targetPropData.Id == 60 && effect.targetItem.itemTimerLabel.isTrigger) continue;

            effect.durationTimer += Time.deltaTime;
            // Passes progress as a fraction; it reaches 1 on the frame the effect fires.
            sourceItem.UpdateTimerMask(effect.durationTimer / effect.duration);

            if (effect.durationTimer >= effect.duration)
            {
                effect.durationTimer = 0f;
                effect.Apply();
            }
        }
    }
    public void AddItemTimer(BagItem targetBagItem, BagItem sourceBagItem)
    {
        if (!UISingleton<GameManager>.Instance) return;
        // This path only creates a UI label and adds no itemTimers entry. Each upgrade with id 505
        // lengthens the label's duration, so 10 s with ExtraValue1 0.2 becomes 12 s.
        float duration = (sourceBagItem.BagItemBase as PropData).EffectDuration;
        foreach (var info in ScenePlayerData.upgradeChoiceDatas)
        {
            if (info.Id == 505)
            {
                duration *= (1 + info.ExtraValue1);
            }
        }
        sourceBagItem.itemTimerLabel = UISingleton<GameManager>.Instance.uIItemTimerManager.AddItem((sourceBagItem.BagItemBase as PropData).TimerIcon, duration);
    }

    public void RemoveItemTimer(BagItem targetBagItem, BagItem sourceBagItem)
    {
        if (!UISingleton<GameManager>.Instance) return;
        // Clears the mask on the target item, while the label removed belongs to the source item.
        targetBagItem.UpdateTimerMask(0);
        UISingleton<GameManager>.Instance.uIItemTimerManager.RemoveItem(sourceBagItem.itemTimerLabel);
        sourceBagItem.itemTimerLabel = null;
    }

    public void OnItemChange(BagItem curItem, bool isAdd)
    {
        List<int> itemType1 = new List<int>() { 16 }; // 道具需周边星空生效
        List<int> itemType2 = new List<int>() { 47, 60 }; // 需被周边星空激活
        List<int> itemType3 = new List<int>() { 14 }; // 回溯
        // A removed prop of one of the three kinds is deactivated and its timer and label are
        // dropped before the bag is rescanned. Without a GameManager it is only marked inactive.
        if (!isAdd && curItem.BagItemBase.ItemType == BagItemType.Prop)
        {
            int curId = (curItem.BagItemBase as PropData).Id;
            if (itemType1.Contains(curId) || itemType2.Contains(curId) || itemType3.Contains(curId))
            {
                curItem.isActive = false;
                if (!UISingleton<GameManager>.Instance) return;
                curItem.UpdateTimerMask(0);
                itemTimers.Remove(curItem);
                if (curItem.itemTimerLabel)
                {
                    UISingleton<GameManager>.Instance.uIItemTimerManager.RemoveItem(curItem.itemTimerLabel);
                    curItem.itemTimerLabel = null;
                }
            }
        }
        // Rescans the whole layer-0 bag, so adding or removing one item can switch other props on
        // or off.
        foreach (var item in PlayerBagGrid.Instance.itemDatas[0])
        {
            if (item.BagItemBase.ItemType == BagItemType.Prop)
            {
                var propData = item.BagItemBase as PropData;
                int id = propData.Id;
                BagItem targetItem = null;
                if (itemType1.Contains(id))
                {
                    targetItem = CheckType1Active(item);
                }
                else if (itemType2.Contains(id))
                {
                    targetItem = CheckType2Active(item);
                }
                else if (itemType3.Contains(id))
                {
                    targetItem = CheckType3Active(item);
                }
                if (targetItem != null)
                {
                    item.isActive = true;
                    // A new timer starts only when the prop is not tracked yet. A prop that is
                    // already running keeps its progress, and only its target is updated in the
                    // branch below.
                    if (UISingleton<GameManager>.Instance && !itemTimers.ContainsKey(item))
                    {
                        BagItemEffect bagItemEffect = new BagItemEffect();
                        bagItemEffect.duration = GetTimerItemDuration(propData.EffectDuration);
                        bagItemEffect.targetItem = targetItem;
                        bagItemEffect.sourceItem = item;
                        itemTimers[item] = bagItemEffect;
                        if (UISingleton<GameManager>.Instance)
                            item.itemTimerLabel = UISingleton<GameManager>.Instance.uIItemTimerManager.AddItem(propData.TimerIcon, bagItemEffect.duration);
                    }
                    else if (itemTimers.TryGetValue(item, out BagItemEffect runningEffect))
                    {
                        runningEffect.targetItem = targetItem;
                    }
                }
                else
                {
                    // Props whose id is in none of the three lists also reach this branch and are
                    // marked inactive; their timer is removed only when they hold a label.
                    item.isActive = false;
                    if (item.itemTimerLabel)
                    {
                        itemTimers.Remove(item);
                        UISingleton<GameManager>.Instance.uIItemTimerManager.RemoveItem(item.itemTimerLabel);
                        item.itemTimerLabel = null;
                    }
                }
            }
        }
    }
    public float GetTimerItemDuration(float duration)
    {
        // Each id-505 upgrade shortens the duration by multiplying it; 10 s with ExtraValue1 0.2
        // gives 8 s, and two such entries give 6.4 s.
        float d = duration;
        foreach (var info in ScenePlayerData.upgradeChoiceDatas)
        {
            if (info.Id == 505)
            {
                d *= (1 - info.ExtraValue1);
            }
        }
        return d;
    }
    /// <summary>
    /// Id 16 needs at least one neighbouring star item that is a charge item. Its target is then
    /// the first item that its stars affect; with no affected item it stays inactive.
    /// </summary>
    private BagItem CheckType1Active(BagItem curItem)
    {
        BagItem targetItem = null;
        bool isCharged = false;
        var effectedItems = AppData.GetNearbyStarItems(curItem);
        foreach (var effectedItem in effectedItems)
        {
            var effectedData = effectedItem.BagItemBase as PropData;
            if (effectedData.IsChargeItem)
            {
                isCharged = true;
                break;
            }
        }
        if (!isCharged) return targetItem;
        List<BagItem> relevantItems = AppData.GetStarAffectedItems(curItem);
        if (relevantItems.Count > 0)
        {
            targetItem = relevantItems[0];
        }
        return targetItem;
    }
    /// <summary>
    /// Ids 47 and 60 target themselves and become active once any neighbouring star item is a
    /// charge item.
    /// </summary>
    private BagItem CheckType2Active(BagItem curItem)
    {
        BagItem targetItem = null;
        var effectedItems = AppData.GetNearbyStarItems(curItem);
        foreach (var effectedItem in effectedItems)
        {
            var effectedData = effectedItem.BagItemBase as PropData;
            if (effectedData.IsChargeItem)
            {
                targetItem = curItem;
                break;
            }
        }
        return targetItem;
    }
    /// <summary>
    /// Id 14 needs no charge item; it targets the first item that its stars affect.
    /// </summary>
    private BagItem CheckType3Active(BagItem curItem)
    {
        BagItem targetItem = null;
        List<BagItem> effectItems = AppData.GetStarAffectedItems(curItem);
        if (effectItems.Count > 0)
        {
            targetItem = effectItems[0];
        }
        return targetItem;
    }
}
