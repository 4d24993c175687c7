/*
 * Spawns pooled effects that spring out from the player's center and then orbit it, each one
 * carrying a hurt collider tied to this magic. Activation works out an orbit radius and an angular
 * speed, then spreads the effects evenly around a circle. When a certain bag item is owned, the
 * orbit is faster and a counter-rotating outer ring is added. StartEffect records every effect in
 * the shared effects and effectTypes lists at matching indices, and OnEndMagic walks both lists in
 * step to pull the effects back and return them to the pool.
 */
using DG.Tweening;
using UnityEngine;

public class Magic8 : BaseMagic
{
    public override void OnInitData()
    {
        base.OnInitData();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        CheckSuperWeapon(39);
    }

    public override void OnActivateMagic()
    {
        base.OnActivateMagic();
        BagItem item = AppData.HasItemById(39);
        int attackCount = AttackCountAdd;
        var AttackDistance = AttackRangeAdd();
        // The radius is ExtraValue1 scaled by the boosted range over the base AttackRange; for
        // example, ExtraValue1 2 with range 3 against a base of 1.5 gives a radius of 4.
        var attackDistance = (magicData.ExtraValue1 * (AttackDistance / magicData.AttackRange));

        // Turns linear move speed into degrees per second by dividing by the orbit's
        // circumference, multiplying by 360 and then tripling; speed 6 at radius 4 gives about 6 /
        // 25.13 * 360 * 3 ≈ 258 degrees per second.
        var angleSpeed = ((MoveSpeedAdd() / (2f * Mathf.PI * attackDistance)) * 360) * 3;
        if (item)
        {
            angleSpeed *= ((item.BagItemBase as PropData).StarEffectBonus[0]);
        }

        for (int i = 0; i < attackCount; i++)
        {
            // Start angles are evenly spaced in radians, so three effects sit at 0, 2π/3 and 4π/3.
            float spcAngle = i * Mathf.PI * 2 / attackCount;
            StartEffect(spcAngle, attackDistance, AttackDistance, angleSpeed, 1);

            if (item)
            {
                StartEffect(spcAngle, attackDistance + (item.BagItemBase as PropData).StarEffectBonus[1], AttackDistance, angleSpeed, -1);
            }
        }
    }

    private void StartEffect(float spcAngle, float attackDistance, float attackRangeAdd, float degreesPerSecond, float rotationDir)
    {
        Vector3 targetPos = new Vector3(Mathf.Cos(spcAngle), Mathf.Sin(spcAngle), 0) * attackDistance;
        GameObject attackEffect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic8_0, 0);
        attackEffect.transform.parent = PlayerManager.Instance.transform;
        attackEffect.transform.localScale = Vector3.one * attackRangeAdd * 2;
        attackEffect.transform.localPosition = PlayerManager.Instance.center.localPosition;
        // Clears tweens left on the pooled object from an earlier use before the new ones start.
        attackEffect.transform.DOKill();
        attackEffect.transform.eulerAngles = Vector3.zero;
        // The orbit starts only after the 0.3 second outward bounce finishes, so MagicRotateAround
        // takes over at the effect's final radius and at its start angle converted to degrees.
        attackEffect.transform.DOLocalMove(PlayerManager.Instance.center.localPosition + targetPos, 0.3f).SetEase(Ease.OutBounce).OnComplete(() =>
        {
            attackEffect.GetOrAddComponent<MagicRotateAround>().StartRotation(attackDistance, spcAngle * Mathf.Rad2Deg, degreesPerSecond, rotationDir);
        });
        attackEffect.transform.DORotate(new Vector3(0, 0, 360f * rotationDir), 0.3f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);

        effectTypes.Add(EffectType.Magic8_0);
        effects.Add(attackEffect);
        //伤害挂载
        MagicHurtCollision magicHurtCollision = attackEffect.GetOrAddComponent<MagicHurtCollision>();
        magicHurtCollision.effectType = EffectType.Magic8_0;
        magicHurtCollision.curPenValue = PenValueAdd();
        magicHurtCollision.baseMagic = this;
    }

    public override void OnEndMagic()
    {
        isActive = false;
        for (int i = 0; i < effects.Count; i++)
        {
            GameObject effect = effects[i];
            EffectType effectType = effectTypes[i];
            effect.GetOrAddComponent<MagicRotateAround>().EndRotation();
            effect.transform.DOLocalMove(PlayerManager.Instance.center.localPosition, 0.3f).OnComplete(() =>
           {
               UISingleton<EffectPool>.Instance.ReturnToPool(effect, effectType);
           });
        }

        effects.Clear();
        effectTypes.Clear();
    }
}
