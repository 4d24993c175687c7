using DG.Tweening;
using UnityEngine;

/// <summary>
/// 神秘药剂
/// Potions thrown at the nearest enemies (or 1 to 2.5 units away when fewer are near); each bursts
/// into a splash where it lands, which hurts every DamageInterval until the spell's duration ends.
/// Prop 35 speeds up the casting (BaseMagic.CastSpeedAdd).
/// </summary>
public class Magic4 : BaseMagic
{
    private const float ThrowDuration = 0.5f;

    public override void OnActivateMagic()
    {
        base.OnActivateMagic();
        int curAttackCount = AttackCountAdd;
        float attackRange = AttackRangeAdd();
        // Every potion starts from the same point even if the player moves while they fly.
        Vector3 origin = Singleton<PlayerManager>.Instance.center.position;
        var enemys = EnemyFinder.GetNearestEnemy(origin, 4f, curAttackCount);

        for (int i = 0; i < curAttackCount; i++)
        {
            Vector3 targetPos;
            if (i < enemys.Count)
            {
                targetPos = enemys[i].enemyManager.transform.position;
            }
            else
            {
                Vector2 randomPoint = Random.insideUnitCircle.normalized * Random.Range(1f, 2.5f);
                targetPos = origin + new Vector3(randomPoint.x, randomPoint.y, 0);
            }
            ThrowPotion(origin, targetPos, attackRange);
        }
    }

    private void ThrowPotion(Vector3 origin, Vector3 targetPos, float attackRange)
    {
        var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic4_0);
        effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        effect.transform.localScale = Vector3.one * attackRange;
        effect.transform.position = origin;
        effectTypes.Add(EffectType.Magic4_0);
        effects.Add(effect);

        //伤害挂载
        var hurt = effect.GetOrAddComponent<MagicHurtCollision>();
        hurt.effectType = EffectType.Magic4_0;
        hurt.baseMagic = this;

        // The potion hurts only once it has landed.
        Collider2D hurtCollider = effect.GetComponent<Collider2D>();
        hurtCollider.enabled = false;
        effect.transform.DOJump(targetPos, 1.5f, 1, ThrowDuration).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            hurtCollider.enabled = true;
        });
    }
}
