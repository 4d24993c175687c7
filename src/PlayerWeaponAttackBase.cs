/*
 * Base for shape-specific weapon attackers. It derives its shape id from the subclass name and
 * loads that shape's data. While the battle runs and the player lives, Update fires the virtual
 * OnAttack on a timer. Stat properties combine the character's final stat values with matching
 * upgrade choices for subclasses to read when attacking. Helpers count active star items in the
 * bag and build the weapon effect, or its effect type name, from the shape id and the current
 * attack buff.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
public class PlayerWeaponAttackBase : MonoBehaviour
{
    float attackTimeCount;
    public int weaponShapeId;
    public WeaponShapeData shapeData;
    WeaponExchant weaponExchant;
    public bool isDestroying;

    public virtual void Awake()
    {
        string className = GetType().Name;
        int splitLen1 = "Weapon".Length;
        int splitLen2 = "Attack".Length;
        // Strips a six-letter prefix and a six-letter suffix from the class name; a class named
        // Weapon12Attack yields "12", and int.Parse throws if the middle is not a number.
        string id = className.Substring(splitLen1, className.Length - splitLen1 - splitLen2);
        weaponShapeId = int.Parse(id);
        shapeData = Singleton<DataSource>.Instance.weaponShapesDatabase.GetData(weaponShapeId);
    }

    void Start()
    {
    }

    public virtual void InitData()
    {
        StopAllCoroutines();
    }

    public bool IsAttackFastMode()
    {
        // AttackIntervalAdd is used as attacks per second in Update, so fast mode means more than
        // three attacks per second.
        if (AttackIntervalAdd > 3)
        {
            return true;
        }

        return false;
    }

    protected float AttackRangeAdd
    {
        get
        {
            float bonusValue = Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.AttackRange, -1f);
            // Each upgrade choice with this id is folded in turn, so duplicate choices apply
            // repeatedly.
            foreach (UpgradeChoiceDataInfo info in ScenePlayerData.upgradeChoiceDatas)
            {
                if (info.Id == 29)
                {
                    bonusValue = AppData.GetAffixesBonusValue(bonusValue, info.ExtraValue1, WeaponAffixesType.AttackRange);
                }
            }
            return bonusValue;
        }
    }

    protected float CritChanceAdd
    {
        get
        {
            float bonusValue = Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.CritChance, -1f);
            foreach (UpgradeChoiceDataInfo info in ScenePlayerData.upgradeChoiceDatas)
            {
                if (info.Id == 28)
                {
                    bonusValue = AppData.GetAffixesBonusValue(bonusValue, info.ExtraValue1, WeaponAffixesType.CritChance);
                }
            }
            return bonusValue;
        }
    }

    protected float AttackIntervalAdd
    {
        get
        {
            // Without a primary weapon the rate is fixed at 0.1, which Update turns into one
            // attack every 10 seconds.
            if (AppData.GetPrimaryWeaponItem() == null)
            {
                return 0.1f;
            }
            return Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.AttackInterval, -1f);
        }
    }

    protected float AttackCountAdd
    {
        get
        {
            float bonusValue = Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.AttackCount, -1f);
            bonusValue += shapeData.InitCount;
            //多重攻击
            float rate = Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.MultiAttack, -1f);
            int rateA = (int)rate;
            float rateB = rate - rateA;
            bonusValue += rateA;
            if (UnityEngine.Random.Range(0f, 1f) < AppData.luckRate(rateB))
            {
                bonusValue += 1;
            }

            foreach (UpgradeChoiceDataInfo info in ScenePlayerData.upgradeChoiceDatas)
            {
                if (info.Id == 20)
                {
                    bonusValue = AppData.GetAffixesBonusValue(bonusValue, info.ExtraValue1, WeaponAffixesType.AttackCount);
                }
            }

            return bonusValue;
        }
    }

    protected float AttackAdd
    {
        get
        {
            return Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.Attack, -1f);
        }
    }

    void Update()
    {
        if (ScenePlayerData.isStopAllEnemy)
        {
            return;
        }
        if (isDestroying) return;
        // While enemies are frozen, the weapon is being destroyed, no battle runs or the player is
        // dead, the timer does not advance.
        if (!AppData.isInBattle)
        {
            return;
        }
        if (!Singleton<PlayerManager>.Instance.IsAlive)
        {
            return;
        }
        attackTimeCount += Time.deltaTime;
        float interval = AttackIntervalAdd;
        // Despite its name this is the period between attacks: a rate of 2 fires every 0.5
        // seconds.
        float attackCountPerSec = 1 / interval;
        if (attackTimeCount >= attackCountPerSec)
        {
            // Reset to zero rather than reduced, so time past the threshold is dropped.
            attackTimeCount = 0;
            var node = CharactersAdvManager.GetAdvNode(WeaponAffixesType.Hp, 3);
            if (node != null)
            {
                // With the Hp advancement node at index 3 owned, each attack heals 1 HP with
                // chance Bonus2.
                if (Random.Range(0f, 1f) < node.Bonus2)
                {
                    Singleton<PlayerManager>.Instance.CharacterStats.CurrentHp += 1;
                }
            }
            OnAttack();
        }
    }

    public virtual void OnAttack()
    {

    }

    public int Item18ActiveCount()
    {
        int rst = 0;
        if (AppData.GetPrimaryWeaponItem() == null)
        {
            return rst;
        }
        // Only grid list 0 is scanned. Each item with this id counts at most once, because the
        // break stops at its first non-Item slot whose star is active; with no primary weapon the
        // method returns 0.
        List<BagItem> subBagItems = PlayerBagGrid.Instance.itemDatas[0];
        foreach (BagItem item in subBagItems)
        {
            if (item.BagItemBase.GetId() == "18")
            {
                foreach (var slot in item.occupiedSlots)
                {
                    if (slot.type != ItemSlotInfoType.Item)
                    {
                        BagItem other = null;
                        if (AppData.IsStarActive(item.positionInBag, item, slot, out other))
                        {
                            rst++;
                            break;
                        }
                    }
                }
            }
        }

        return rst;
    }

    public int Item19ActiveCount()
    {
        int rst = 0;
        if (AppData.GetPrimaryWeaponItem() == null)
        {
            return rst;
        }
        // Same counting as Item18ActiveCount, for item id "19".
        List<BagItem> subBagItems = PlayerBagGrid.Instance.itemDatas[0];
        foreach (BagItem item in subBagItems)
        {
            if (item.BagItemBase.GetId() == "19")
            {
                foreach (var slot in item.occupiedSlots)
                {
                    if (slot.type != ItemSlotInfoType.Item)
                    {
                        BagItem other = null;
                        if (AppData.IsStarActive(item.positionInBag, item, slot, out other))
                        {
                            rst++;
                            break;
                        }
                    }
                }
            }
        }

        return rst;
    }

    public GameObject GetWeaponEffect()
    {
        BuffType buffType = ScenePlayerData.attackBuffType;
        // The spawned effect always uses the plain name for this shape, even with a buff active;
        // the buff only changes the material.
        EffectType effectType = (EffectType)Enum.Parse(typeof(EffectType), string.Format("Weapon_Effect_{0}", weaponShapeId));
        GameObject effect = UISingleton<EffectPool>.Instance.SpawnEffect(effectType, 0);
        if (effect == null) return null;
        SpriteRenderer spriteRenderer = effect.GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            // Falls back to a child named Effect when the root has no SpriteRenderer.
            spriteRenderer = effect.transform.Find("Effect").GetComponent<SpriteRenderer>();
        }
        Color color = spriteRenderer.color;
        color.a = AppData.saveData.weaponOpatic;
        spriteRenderer.color = color;
        // Renderer.material gives this renderer its own material instance, so the enchant settings
        // stay on this effect.
        Material material = spriteRenderer.material;
        if (buffType == BuffType.None)
        {
            material.SetFloat("_EnchantEnable", 0);
        }
        else
        {
            var weaponExchant = effect.GetComponent<WeaponExchant>();
            if (buffType != BuffType.None)
            {
                // Enchant strength comes from the effect's WeaponExchant component and the colour
                // from the matching buff; buffs other than these four keep the existing colour.
                material.SetFloat("_EnchantEnable", weaponExchant.value);
            }
            else
            {
                material.SetFloat("_EnchantEnable", 1);
            }
            if (buffType == BuffType.Poison)
            {
                material.SetColor("_EnchantColor", weaponExchant.posionColor);
            }
            else if (buffType == BuffType.Fire)
            {
                material.SetColor("_EnchantColor", weaponExchant.fireColor);
            }
            else if (buffType == BuffType.Ice)
            {
                material.SetColor("_EnchantColor", weaponExchant.iceColor);
            }
            else if (buffType == BuffType.Electric)
            {
                material.SetColor("_EnchantColor", weaponExchant.eleColor);
            }
        }
        return effect;
    }

    public EffectType GetWeaponEffectType()
    {
        BuffType buffType = ScenePlayerData.attackBuffType;
        int weaponType = weaponShapeId;
        var haveBuffShapes = new List<int>() { 6, 7, 8, 9, 10, 12, 13, 14, 15, 16, 17, 18 };
        // Shapes in this list always use the plain effect name. Others append the buff name when a
        // buff is active, so shape 3 with Fire parses "Weapon_Effect_3_Fire", and Enum.Parse
        // throws if no such member exists.
        if (buffType == BuffType.None || haveBuffShapes.Contains(weaponType))
        {
            return (EffectType)Enum.Parse(typeof(EffectType), string.Format("Weapon_Effect_{0}", weaponType));
        }
        return (EffectType)Enum.Parse(typeof(EffectType), string.Format("Weapon_Effect_{0}_{1}", weaponType, buffType.ToString()));
    }

    public virtual void UpdateWeaponOpacity()
    {

    }
}
