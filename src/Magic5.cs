using DG.Tweening;
using UnityEngine;

#region 平斩

/// <summary>
/// Flat slash: slash waves fly along the aim angle, fanned 15 degrees apart. Each wave pierces
/// PenValueAdd enemies (without limit with prop 36, see MagicHurtCollision) and then breaks where it
/// is.
/// </summary>
public class Magic5 : BaseMagic
{
    private const float FanAngle = 15f;

    public override void OnActivateMagic()
    {
        base.OnActivateMagic();
        int curAttackCount = AttackCountAdd;
        float attackRange = AttackRangeAdd();
        Vector3 pos = Singleton<PlayerManager>.Instance.center.position;
        float aimAngle = AppData.GetInputMouseAngle(Singleton<PlayerManager>.Instance.transform);

        for (int i = 0; i < curAttackCount; i++)
        {
            // Centred on the aim: 3 waves go at -15, 0 and +15 degrees.
            float angle = aimAngle + (i - (curAttackCount - 1) / 2f) * FanAngle;
            StartEffect(pos, angle, attackRange);
        }
    }

    private void StartEffect(Vector3 pos, float angle, float attackRange)
    {
        float radian = angle * Mathf.Deg2Rad;
        Vector2 dir = new Vector2(Mathf.Cos(radian), Mathf.Sin(radian));
        var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic5_0, magicData.Duration);
        effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        effect.transform.localScale = Vector3.one * attackRange * 2;
        effect.transform.position = pos;
        effect.transform.rotation = Quaternion.Euler(0, 0, angle);

        //伤害挂载
        var hurt = effect.GetOrAddComponent<MagicHurtCollision>();
        hurt.effectType = EffectType.Magic5_0;
        hurt.curPenValue = PenValueAdd();
        hurt.baseMagic = this;

        // The wave moves at a constant speed for the spell's duration.
        Vector2 endPos = new Vector2(pos.x, pos.y) + dir * MoveSpeedAdd() * magicData.Duration;
        effect.transform.DOMove(endPos, magicData.Duration).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Called by the wave's MagicHurtCollision when its piercing is used up: the wave breaks
    /// (Magic5_1) where it stands and goes back to the pool.
    /// </summary>
    public void OnPenExhausted(GameObject effect, EffectType effectType)
    {
        var breakEffect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic5_1, 0.4f);
        breakEffect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        breakEffect.transform.localScale = effect.transform.localScale;
        breakEffect.transform.position = effect.transform.position;
        breakEffect.transform.rotation = effect.transform.rotation;
        UISingleton<EffectPool>.Instance.ReturnToPool(effect, effectType);
    }
}

#endregion
