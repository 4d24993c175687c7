/*
 * Builds a pulsing poison aura on activation. CastPosion spawns AttackCountAdd Magic18_0 effects
 * on the player. Each one is driven by LoopPulseExpand, which repeatedly grows it from
 * PulseScaleMin to attackRange, with start times staggered by PulseOffset. If item 67 is owned, a
 * ring of Magic18_1 stars and Magic18_2 lines is attached to the player's center, and the center
 * spins forever so they orbit. Stars and lines are added to the base effects and effectTypes
 * lists. CastLaser fires moving Magic18_2 effects outward from each entry in stars every 1.2 s
 * while active.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#region 脉冲毒星

public class Magic18 : BaseMagic
{
    List<GameObject> stars = new();
    Coroutine _fireCoroutine;

    const float PulseOffset = 0.1f;     // 每颗脉冲球的启动间隔
    const float PulseScaleMin = 0.1f;     // 起始小球缩放
    const float PulseDuration = 0.6f;   // 每颗从 Min → Max 的耗时
    public override void OnInitData()
    {
        base.OnInitData();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        CheckSuperWeapon(67);
    }

    public override void OnActivateMagic()
    {
        base.OnActivateMagic();
        stars.Clear();

        BagItem item = AppData.HasItemById(67);
        float durationTimer = DurationAdd();
        int curAttackCount = AttackCountAdd;
        float attackRange = AttackRangeAdd();
        // Killing the old tween and zeroing the rotation keeps repeated activations from stacking
        // infinite spins.
        DG.Tweening.DOTween.Kill(Singleton<PlayerManager>.Instance.center.transform);
        Singleton<PlayerManager>.Instance.center.localRotation = Quaternion.identity;
        if (item)
        {
            int creepingStart = (int)((item.BagItemBase as PropData).StarEffectBonus[0]);
            for (int i = 0; i < creepingStart; i++)
            {
                // Stars are spread evenly, 0.5 units from the center. For example, 3 stars sit at
                // 0°, 120° and 240°.
                float angle = i * Mathf.PI * 2f / creepingStart;
                Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                Vector2 pos = dir * 0.5f;
                var star = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic18_1, 0f);
                star.transform.parent = Singleton<PlayerManager>.Instance.center;
                star.transform.localPosition = pos;
                effectTypes.Add(EffectType.Magic18_1);
                effects.Add(star);
                star.GetOrAddComponent<MagicHurtCollision>().baseMagic = this;
                // Each line is rotated to its star's direction plus 180° and placed at that star.
                float angles = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                angles += 180f;
                var line = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic18_2, 0f);
                line.transform.localScale = Vector3.one * 3f;
                line.transform.SetParent(Singleton<PlayerManager>.Instance.center);
                line.transform.localPosition = (Vector3)pos;
                line.transform.rotation = Quaternion.Euler(0, 0, angles);

                line.GetOrAddComponent<MagicHurtCollision>().baseMagic = this;
                effectTypes.Add(EffectType.Magic18_2);
                effects.Add(line);
            }
            var center = Singleton<PlayerManager>.Instance.center;
            // Loops of -1 repeat forever, and Incremental adds another 360° each 3 s loop, so
            // children of center keep orbiting.
            center.DOLocalRotate(new Vector3(0, 0, 360), 3f, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
        }

        StartCoroutine(CastPosion(0f, attackRange));
    }

    IEnumerator CastLaser()
    {
        // Waits 1.2 s before each volley, and stops once isActive turns false.
        while (isActive)
        {
            yield return new WaitForSeconds(1.2f);

            foreach (var target in stars)
            {
                // The direction runs from the player's center out through the star, so each effect
                // flies outward.
                var dir = (target.transform.position - Singleton<PlayerManager>.Instance.center.position).normalized;
                float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                angle += 180f;
                var obj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic18_2, PulseDuration);
                obj.transform.DOKill();
                obj.transform.SetParent(UISingleton<GameManager>.Instance.effectLayer);
                obj.transform.position = target.transform.position;
                obj.transform.rotation = Quaternion.Euler(0, 0, angle);
                // The effect flies to the point 5 units from the center along that direction over
                // PulseDuration, with z forced to 0, and is then returned to the pool.
                var movePos = Singleton<PlayerManager>.Instance.center.position + (Vector3)dir * 5f;
                movePos.z = 0;
                obj.transform.DOMove(movePos, PulseDuration).OnComplete(() =>
                {
                    UISingleton<EffectPool>.Instance.ReturnToPool(obj, EffectType.Magic18_2);
                });
                obj.GetOrAddComponent<MagicHurtCollision>().baseMagic = this;
            }
        }
    }

    IEnumerator CastPosion(float timer, float attackRange)
    {
        yield return new WaitForSeconds(timer);
        // This local position is reused as each pulse's local position under the player transform.
        var pos = Singleton<PlayerManager>.Instance.center.localPosition;
        for (int i = 0; i < AttackCountAdd; i++)
        {
            var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic18_0, durationTimer);
            effect.transform.parent = Singleton<PlayerManager>.Instance.transform;
            effect.transform.localPosition = pos;
            effect.transform.localScale = Vector3.one * PulseScaleMin;
            // Start delays are staggered. For example, 3 pulses start after 0, 0.1 and 0.2 s.
            StartCoroutine(LoopPulseExpand(effect, attackRange, i * PulseOffset));
            effect.GetOrAddComponent<MagicHurtCollision>().baseMagic = this;
        }
    }

    IEnumerator LoopPulseExpand(GameObject obj, float attackRange, float delay)
    {
        if (delay > 0f)
            yield return new WaitForSeconds(delay);

        Vector3 targetScale = Vector3.one * attackRange;
        // The loop ends when the magic deactivates or the pulse object is destroyed or made
        // inactive, for example when its lifetime ends and it is pooled.
        while (isActive && obj != null && obj.activeInHierarchy)
        {
            // 每一轮：0.1 → attackRange
            obj.transform.DOKill();
            obj.transform.localScale = Vector3.one * PulseScaleMin;
            obj.transform.DOScale(targetScale, PulseDuration).SetEase(Ease.OutSine);

            yield return new WaitForSeconds(PulseDuration);
            // 等这一整轮结束再进入下一轮
        }
    }
    public override void OnEndMagic()
    {
        base.OnEndMagic();
    }
}

#endregion
