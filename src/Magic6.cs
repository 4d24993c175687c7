using UnityEngine;

/// <summary>
/// Strikes the nearest enemies on screen, one strike (Magic6_0) on each, up to the attack count.
/// The strikes hurt every DamageInterval until the spell's duration ends; with no enemy on screen
/// nothing is struck.
/// </summary>
public class Magic6 : BaseMagic
{
    public override void OnActivateMagic()
    {
        base.OnActivateMagic();
        int curAttackCount = AttackCountAdd;
        float attackRange = AttackRangeAdd();
        Vector3 centerPos = Singleton<PlayerManager>.Instance.center.position;
        var enemys = EnemyFinder.GetNearestEnemy(centerPos, AppData.GetScreenWidth() / 2, curAttackCount);

        foreach (var enemy in enemys)
        {
            var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic6_0);
            effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            effect.transform.localScale = Vector3.one * attackRange;
            effect.transform.position = enemy.enemyManager.transform.position;
            effectTypes.Add(EffectType.Magic6_0);
            effects.Add(effect);

            //伤害挂载
            var hurt = effect.GetOrAddComponent<MagicHurtCollision>();
            hurt.effectType = EffectType.Magic6_0;
            hurt.baseMagic = this;
        }
    }
}
