/*
 * Keeps the status effects on one enemy and holds the serialized settings each effect type reads.
 * AddBuff looks up the type's settings in the buffs database. If a buff of that type is already
 * active, it only resets the timer; otherwise it builds a new buff and calls its OnAddBuff. Update
 * ticks every buff each frame, and when a buff reports expiry it calls OnRemoveBuff, drops the
 * buff and re-tints the sprite from what remains. The static chance and effect helpers add bonuses
 * from the player's upgrade choices, found through the three ids mapped to each type, and the
 * chance helper also adds an advancement node.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;


public class BuffManager : MonoBehaviour
{
    private List<BaseBuff> activeBuffs = new List<BaseBuff>();
    /// <summary>
    /// Index 0 adds ExtraValue1 to chance, index 1 adds ExtraValue1 to effect, and index 2 adds
    /// ExtraValue1 to chance and ExtraValue2 to effect; a type missing here makes the helpers throw
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<BuffType, List<int>> upgradeRelations = new()
    {
        {
            BuffType.Fire, new List<int>()
            {
                30, 31, 32
            }
        },
        {
            BuffType.Ice, new List<int>()
            {
                33, 34, 35
            }
        },
        {
            BuffType.Electric, new List<int>()
            {
                36, 37, 38
            }
        },
        {
            BuffType.Poison, new List<int>()
            {
                39, 40, 41
            }
        }
    };

    /// <summary>
    /// Each status flag scans the active list for a buff of its type.
    /// </summary>
    public bool isPoisoned
    {
        get
        {
            return activeBuffs.Find(item => item.data.Type == BuffType.Poison) != null;
        }
    }
    
    public bool isBurning
    {
        get
        {
            return activeBuffs.Find(item => item.data.Type == BuffType.Fire) != null;
        }
    }
    
    public bool isFrozen
    {
        get
        {
            return activeBuffs.Find(item => item.data.Type == BuffType.Ice) != null;
        }
    }
    
    public bool isElectrified
    {
        get
        {
            return activeBuffs.Find(item => item.data.Type == BuffType.Electric) != null;
        }
    }

    public int GetBuffCount()
    {
        return activeBuffs.Count;
    }

    public void AddBuff(BuffType buffType, float duration = -1f)
    {
        // Bosses receive no buffs; the method returns before any lookup.
        if (this.gameObject.GetComponent<EnemyManager>().EnemyStats.enemyData.IsBoss)
        {
            return;
        }
        BuffData data = Singleton<DataSource>.Instance.buffsDatabase.GetData(buffType);

        // At most one buff per type is kept: a repeat resets the timer to the data duration, or to
        // the passed duration, and does not call OnAddBuff again.
        var found = activeBuffs.Find(b => b.data.Type == buffType);
        if (found != null)
        {
            found.remainingTime = data.Duration;
            if (duration != -1f)
            {
                found.remainingTime = duration;
            }
            return;
        }

        BaseBuff baseBuff = null;
        switch (buffType)
        {
            case BuffType.Poison:
                baseBuff = new PoisonBuff(data, this.gameObject);
                break;
            case BuffType.Fire:
                baseBuff = new FireBuff(data, this.gameObject);
                break;
            case BuffType.Ice:
                baseBuff = new IceBuff(data, this.gameObject);
                break;
            case BuffType.Electric:
                baseBuff = new ElectricBuff(data, this.gameObject);
                break;
            default:
                break;
        }

        baseBuff.buffManager = this;
        baseBuff.target = this.gameObject;
        baseBuff.OnAddBuff();
        // The default -1 means keep the timer the buff set up itself; any other value overrides it
        // after OnAddBuff has run.
        if (duration != -1f)
        {
            baseBuff.remainingTime = duration;
        }
        activeBuffs.Add(baseBuff);

        // Only a newly added buff reaches this check, so it fires when the fourth distinct type
        // lands; with the level-4 CastSpeed node present, an enemy with 1000 max HP and a Bonus2
        // of 0.1 takes 100 damage.
        if (activeBuffs.Count >= 4)
        {
            var node = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CastSpeed, 4);
            if (node != null)
            {
                DamageResult damage;
                damage = default(DamageResult);
                float curBonus = 0f;
                if (this.gameObject.GetComponent<EnemyManager>().EnemyStats.enemyData.IsBoss)
                {
                    curBonus = 0.2f;
                }
                else
                {
                    curBonus = node.Bonus2;
                }
                damage.Damage = this.gameObject.GetComponent<EnemyManager>().EnemyStats.MaxHP * curBonus;
                this.gameObject.GetComponent<EnemyManager>().TakeDamage(damage, Singleton<PlayerManager>.Instance.gameObject, false, 0.12f);
            }
        }
    }

    public void ClearBuffs()
    {
        activeBuffs.Clear();
    }

    public void RestoreDebuffColor()
    {
        var spriteRenderer = GetComponent<EnemyManager>()?.SpriteRenderer;
        if (spriteRenderer == null) return;

        // Tint priority is burning, then frozen, then poisoned; an electric-only enemy or one with
        // no buffs goes back to white.
        if (isBurning)
        {
            spriteRenderer.color = new Color(255f / 255, 0 / 255, 0 / 255);
        } else if (isFrozen)
        {
            spriteRenderer.color = new Color(0f / 255, 255f / 255, 241f / 255);
        } else if (isPoisoned)
        {
            spriteRenderer.color = new Color(33f / 255, 255f / 255, 0 / 255);
        } else {
            spriteRenderer.color = Color.white;
        }
    }

    /// <summary>
    /// Returns the shared settings of the active buff of that type, not the buff instance, or null
    /// when none is active.
    /// </summary>
    public BuffData GetBuff(BuffType buffType)
    {
        var found = activeBuffs.Find(item => item.data.Type == buffType);
        if (found == null)
        {
            return null;
        }

        return found.data;
    }
    private void Update()
    {
        float deltaTime = Time.deltaTime;
        // Walks backwards so that RemoveAt does not shift an unvisited buff into the current
        // index.
        for (int i = activeBuffs.Count - 1; i >= 0; i--)
        {
            // A true result from Update means the buff has expired.
            if (activeBuffs[i].Update(deltaTime))
            {
                activeBuffs[i].OnRemoveBuff();
                activeBuffs.RemoveAt(i);
                this.RestoreDebuffColor();
            }
        }
    }


    public static float GetBuffFinalChance(BuffData data)
    {
        float chance = data.Chance;

        var relatedUpgradeIds = upgradeRelations[data.Type];
        // Every matching upgrade entry is added, so a repeated id counts once per occurrence; for
        // example, base 0.1 plus 0.05 from an upgrade plus a node Bonus2 of 0.02 gives 0.17 before
        // the luck adjustment.
        foreach (var item in ScenePlayerData.upgradeChoiceDatas)
        {
            if (item.Id == relatedUpgradeIds[0] || item.Id == relatedUpgradeIds[2])
            {
                chance += item.ExtraValue1;
            }
        }

        var node = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CastSpeed, 1);
        if (node != null)
        {
            chance += node.Bonus2;
        }
        chance = AppData.luckRate(chance);
        return chance;
    }

    public static float GetBuffFinalEffect(BuffData data)
    {
        float effect = data.EffectValue;

        var relatedUpgradeIds = upgradeRelations[data.Type];
        // Unlike the chance helper, this adds no advancement-node bonus; for example, base 0.2
        // plus an index-1 ExtraValue1 of 0.1 gives 0.3.
        foreach (var item in ScenePlayerData.upgradeChoiceDatas)
        {
            if (item.Id == relatedUpgradeIds[1])
            {
                effect += item.ExtraValue1;
            }
            else if (item.Id == relatedUpgradeIds[2])
            {
                effect += item.ExtraValue2;
            }
        }
        return effect;
    }

    /// <summary>
    /// Instance wrappers around the static helpers; they use no per-enemy state.
    /// </summary>
    public float ChanceValue(BuffData data)
    {
        return GetBuffFinalChance(data);
    }

    public float EffectValue(BuffData data)
    {
        return GetBuffFinalEffect(data);
    }
}



/// <summary>
/// Serialized inspector settings for one buff type; Name and Desc resolve their localized text on
/// each read.
/// </summary>
[System.Serializable]
public class BuffData
{
    [SerializeField] private int id;
    [Header("名称")]
    [SerializeField] private LocalizedText name;
    [Header("描述")]
    [SerializeField] private LocalizedText desc;
    [Header("持续时间")]
    [SerializeField] private float duration;
    [Header("类型")]
    [SerializeField] private BuffType type;
    [Header("概率")]
    [SerializeField] private float chance;
    [Header("效果值")]
    [SerializeField] private float effectValue;
    [Header("伤害间隔时间（秒）")]
    [SerializeField] private float damageInterval;
    [Header("单次伤害量")]
    [SerializeField] private float damagePerTick;
    [Header("图片")]
    [SerializeField] private Sprite icon;
    public int Id => id;
    public string Name => name.GetText();
    public string Desc => desc.GetText();
    public float Duration => duration;
    public BuffType Type => type;
    public float Chance => chance;
    public float EffectValue => effectValue;
    /// <summary>
    /// 伤害间隔时间（秒）
    /// </summary>
    public float DamageInterval => damageInterval;
    /// <summary>
    /// 单次伤害量
    /// </summary>
    public float DamagePerTick => damagePerTick;
    public Sprite Icon => icon;
}
