/*
 * Spawns an effect attached to the player on each cast, scaled by attack range and larger while
 * item 31 is held, links its hurt collider to this spell, and fires the effect animator's End
 * trigger shortly before the duration runs out.
 */
using UnityEngine;

/// <summary>
/// 布雷技能
/// </summary>
public class Magic0 : BaseMagic
{
    private float endTimeCount;
    private float endTimer;
    Animator animator;
    public override void OnInitData()
    {


        base.OnInitData();
    }

    public override void OnActivateMagic()
    {
        base.OnActivateMagic();
        BagItem bagItem = AppData.HasItemById(31);
        endTimeCount = 0;
        // Fires End about a third of a second before durationTimer, set by base.OnActivateMagic,
        // runs out.
        endTimer = durationTimer - 0.333f;
        GameObject effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic0_0);
        effect.transform.parent = Singleton<PlayerManager>.Instance.transform;
        // Holding item 31 triples the effect scale: 6 instead of 2 per unit of range.
        if (bagItem)
        {
            // Set the effect scale based on the attack range
           
            effect.transform.localScale = Vector3.one * AttackRangeAdd() * 6;

        }
        else
        {
            effect.transform.localScale = Vector3.one * AttackRangeAdd() * 2;
        }

        effect.transform.localPosition = Vector3.zero + new Vector3(0, 0.05f, 0);
        effectTypes.Add(EffectType.Magic0_0);
        effects.Add(effect);

        animator = effect.transform.Find("Effect").GetComponent<Animator>();



        // Links the effect's hurt collider to this spell through baseMagic.
        var comp = effect.GetOrAddComponent<MagicHurtCollision>();
        comp.baseMagic = this;
    }
    public override void OnUpdate()
    {
        base.OnUpdate();

        endTimeCount += Time.deltaTime;
        if (animator != null && endTimeCount >= endTimer)
        {
            animator.SetTrigger("End");
            endTimeCount = 0;
        }
    }
    public override void OnEndMagic()
    {
        base.OnEndMagic();

    }
}
