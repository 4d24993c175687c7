using DG.Tweening;
using UnityEngine;

/// <summary>
/// Falling strikes: a mark (Magic7_0) shows where each strike will fall, on the nearest enemies
/// or at random spots on screen when fewer are near, and after FallTime the impact (Magic7_1) hits
/// there. Only the impact hurts.
/// </summary>
public class Magic7 : BaseMagic
{
    private const float FallTime = 0.5f;
    private const float ImpactTime = 0.33f;

    public override void OnActivateMagic()
    {
        base.OnActivateMagic();
        int curAttackCount = AttackCountAdd;
        float attackRange = AttackRangeAdd();
        Vector3 centerPos = Singleton<PlayerManager>.Instance.center.position;
        float halfWidth = AppData.GetScreenWidth() / 2;
        float halfHeight = AppData.GetScreenHeight() / 2;
        var enemys = EnemyFinder.GetNearestEnemy(centerPos, halfWidth, curAttackCount);

        for (int i = 0; i < curAttackCount; i++)
        {
            Vector3 pos;
            if (i < enemys.Count)
            {
                pos = enemys[i].enemyManager.transform.position;
            }
            else
            {
                pos = centerPos + new Vector3(Random.Range(-halfWidth, halfWidth), Random.Range(-halfHeight, halfHeight), 0);
            }
            StartStrike(pos, attackRange);
        }
    }

    private void StartStrike(Vector3 pos, float attackRange)
    {
        var mark = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic7_0, FallTime);
        mark.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        mark.transform.localScale = Vector3.one * attackRange;
        mark.transform.position = pos;

        DOVirtual.DelayedCall(FallTime, () =>
        {
            var impact = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic7_1, ImpactTime);
            impact.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            impact.transform.localScale = Vector3.one * attackRange;
            impact.transform.position = pos;
            //伤害挂载
            var hurt = impact.GetOrAddComponent<MagicHurtCollision>();
            hurt.effectType = EffectType.Magic7_1;
            hurt.baseMagic = this;
        });
    }
}
