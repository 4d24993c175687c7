using UnityEngine;

/// <summary>
/// Lingering fields: lays one damage field on each of the nearest enemies around the player (a
/// random spot near the player for each field no enemy takes). The fields hurt every
/// DamageInterval and are taken back when the spell's duration ends.
/// </summary>
public class Magic2 : BaseMagic
{
    public override void OnActivateMagic()
    {
        base.OnActivateMagic();
        int curAttackCount = AttackCountAdd;
        float attackRange = AttackRangeAdd();
        Vector3 centerPos = Singleton<PlayerManager>.Instance.center.position;
        var enemys = EnemyFinder.GetNearestEnemy(centerPos, 4f, curAttackCount);

        for (int i = 0; i < curAttackCount; i++)
        {
            Vector3 pos;
            if (i < enemys.Count)
            {
                pos = enemys[i].enemyManager.transform.position;
            }
            else
            {
                // Spare fields land 1 to 2.5 units from the player.
                Vector2 randomPoint = Random.insideUnitCircle.normalized * Random.Range(1f, 2.5f);
                pos = centerPos + new Vector3(randomPoint.x, randomPoint.y, 0);
            }

            var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic2_0);
            effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            effect.transform.localScale = Vector3.one * attackRange * 2;
            effect.transform.position = pos;
            effectTypes.Add(EffectType.Magic2_0);
            effects.Add(effect);

            //伤害挂载
            var hurt = effect.GetOrAddComponent<MagicHurtCollision>();
            hurt.effectType = EffectType.Magic2_0;
            hurt.baseMagic = this;
        }
    }
}
