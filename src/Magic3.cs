using UnityEngine;

/// <summary>
/// 光矢
/// Light bolts shot out evenly around the player from a random start angle; each flies straight and
/// bounces off the screen edges (MagicScreenBounceMover, which also splits them with prop 33) until
/// the spell's duration ends.
/// </summary>
public class Magic3 : BaseMagic
{
    public override void OnActivateMagic()
    {
        base.OnActivateMagic();
        int curAttackCount = AttackCountAdd;
        Vector3 centerPos = Singleton<PlayerManager>.Instance.center.position;
        float startAngle = Random.Range(0f, 360f);

        for (int i = 0; i < curAttackCount; i++)
        {
            float radian = (startAngle + i * 360f / curAttackCount) * Mathf.Deg2Rad;
            Vector2 dir = new Vector2(Mathf.Cos(radian), Mathf.Sin(radian));

            GameObject attackEffect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic3_0, 0);
            attackEffect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            // Same size as the bolts a bounce splits off.
            attackEffect.transform.localScale = Vector3.one * AttackRangeAdd() * 1.5f;
            attackEffect.transform.position = centerPos;
            MagicScreenBounceMover mover = attackEffect.GetOrAddComponent<MagicScreenBounceMover>();
            mover.magic3 = this;
            // A pooled bolt may carry the split count of its last flight.
            mover.splitTimes = 0;
            mover.StartMove(dir, magicData.MoveSpeed);
            effectTypes.Add(EffectType.Magic3_0);
            effects.Add(attackEffect);
            //伤害挂载
            attackEffect.GetOrAddComponent<MagicHurtCollision>().baseMagic = this;
        }
    }
}
