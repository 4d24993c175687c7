using UnityEngine;

/// <summary>
/// An aura around the player: it opens (Magic20_0), stays on the player and hurts every
/// DamageInterval for the spell's duration (Magic20_1; prop 69 lengthens it, see
/// BaseMagic.DurationAdd), and closes (Magic20_2) when the duration ends.
/// </summary>
public class Magic20 : BaseMagic
{
    private const float OpenCloseTime = 0.5f;

    public override void OnActivateMagic()
    {
        base.OnActivateMagic();
        float attackRange = AttackRangeAdd();
        Transform playerTransform = Singleton<PlayerManager>.Instance.transform;
        Vector3 centerLocalPos = Singleton<PlayerManager>.Instance.center.localPosition;

        var open = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic20_0, OpenCloseTime);
        open.transform.parent = playerTransform;
        open.transform.localScale = Vector3.one * attackRange * 2;
        open.transform.localPosition = centerLocalPos;

        var aura = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic20_1);
        aura.transform.parent = playerTransform;
        aura.transform.localScale = Vector3.one * attackRange * 2;
        aura.transform.localPosition = centerLocalPos;
        effectTypes.Add(EffectType.Magic20_1);
        effects.Add(aura);

        //伤害挂载
        var hurt = aura.GetOrAddComponent<MagicHurtCollision>();
        hurt.effectType = EffectType.Magic20_1;
        hurt.baseMagic = this;
    }

    public override void OnEndMagic()
    {
        // Each aura closes where it was before the base returns it to the pool.
        foreach (GameObject aura in effects)
        {
            var close = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic20_2, OpenCloseTime);
            close.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            close.transform.localScale = aura.transform.localScale;
            close.transform.position = aura.transform.position;
        }
        base.OnEndMagic();
    }
}
