/*
 * Fires Magic14_0 projectiles when activated, in one of two patterns. If the player owns item 63,
 * four screen-wide sweeps cross from both sides. Otherwise one projectile is aimed at each of the
 * nearest enemies. PlaySingle is shared by both patterns: it orients, scales and registers each
 * effect, widens its collider, and drives a tween sequence that moves and pulses the effect before
 * returning it to the pool. OnUpdate passes item 63 to CheckSuperWeapon every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

#region 精准打击

public class Magic14 : BaseMagic
{
    public override void OnInitData()
    {
        base.OnInitData();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        CheckSuperWeapon(63);
    }

    public override void OnActivateMagic()
    {
        base.OnActivateMagic();
        BagItem item = AppData.HasItemById(63);
        float attackRange = AttackRangeAdd();
        int curAttackCount = AttackCountAdd;
        // Stops any DOTween tweens still running on the player's center transform before new
        // effects are launched.
        DG.Tweening.DOTween.Kill(Singleton<PlayerManager>.Instance.center.transform);
        if (item)
        {
            var myPos = Singleton<PlayerManager>.Instance.center.position;
            // Adding 1 makes width/2 half a unit beyond each screen edge, so sweeps start just off
            // screen.
            float width = AppData.GetScreenWidth() + 1f;
            float height = AppData.GetScreenHeight() / 5f;
            // With h = screenHeight/5, the lanes sit at y offsets -1.5h and +0.5h on the left and
            // -0.5h and +1.5h on the right. This gives four lanes spaced h apart that alternate
            // sides.
            List<Vector2> posList = new()
            {
                new(myPos.x - width / 2f, myPos.y - height * 1.5f),
                new(myPos.x - width / 2f, myPos.y + height * 0.5f),
                new(myPos.x + width / 2f, myPos.y - height * 0.5f),
                new(myPos.x + width / 2f, myPos.y + height * 1.5f),
            };
            foreach (var pos in posList)
            {
                // Left-side spawns travel +x and right-side spawns travel -x, so every sweep
                // crosses toward the other edge.
                float sign = pos.x < myPos.x ? 1 : -1;
                var dir = new Vector3(sign, 0, 0);
                var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic14_0, durationTimer);
                effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
                effect.transform.position = pos;
                PlaySingle(effect, dir, 2f);
            }
        }
        else
        {
            var myPos = Singleton<PlayerManager>.Instance.center.position;
            var enemys = EnemyFinder.GetNearestEnemy(Singleton<PlayerManager>.Instance.transform.position, 5f, curAttackCount);
            // No enemy within radius 5 means nothing is spawned.
            if (enemys.Count == 0) return;
            for (int i = 0; i < enemys.Count; i++)
            {
                Vector3 dir = (enemys[i].enemyManager.Center.position - myPos).normalized;
                var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic14_0, durationTimer);
                effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
                effect.transform.position = Singleton<PlayerManager>.Instance.center.position;
                PlaySingle(effect, dir);
            }
        }
    }

    public void PlaySingle(GameObject effect, Vector3 dir, float speedMul = 1f)
    {
        // Clears tweens a reused pooled effect may still carry before new ones are added to it.
        DG.Tweening.DOTween.Kill(effect.transform);
        float attackRange = AttackRangeAdd();
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        // The effect is rotated to the travel angle plus 180°, so for dir (1,0) it is rotated
        // 180°.
        angle += 180f;
        effect.transform.rotation = Quaternion.Euler(0, 0, angle);
        effect.transform.localScale = Vector3.one * attackRange;
        MagicHurtCollision magicHurtCollision = effect.gameObject.GetOrAddComponent<MagicHurtCollision>();
        magicHurtCollision.baseMagic = this;
        effectTypes.Add(EffectType.Magic14_0);
        effects.Add(effect);
        BoxCollider2D myCollider = effect.GetComponent<BoxCollider2D>();
        float duration = 1f;
        // Over 1 s the collider's width is tweened to 1 and its x offset to -0.5.
        DOTween.To(() => myCollider.size, x => myCollider.size = x, new Vector2(1, myCollider.size.y), duration).SetEase(Ease.Linear);
        DOTween.To(() => myCollider.offset, x => myCollider.offset = x, new Vector2(-1f + 0.5f, myCollider.offset.y), duration).SetEase(Ease.Linear).OnComplete(() =>
        {

        });
        var sequence = DOTween.Sequence();
        Vector3 targetPos1 = effect.transform.position + (Vector3)dir.normalized * 0.5f;
        sequence.Append(effect.transform.DOMove(targetPos1, duration * 0.8f).SetEase(Ease.OutQuart));
        // This is read before the sequence runs, so the distance is measured from the spawn point:
        // MoveSpeedAdd × speedMul × durationTimer.
        Vector3 targetPos2 = effect.transform.position + (Vector3)dir.normalized * MoveSpeedAdd() * speedMul * durationTimer;
        sequence.Append(effect.transform.DOMove(targetPos2, durationTimer).SetEase(Ease.InSine));
        float pulseTime = 0.6f;
        // Join attaches the pulse to the second move. For example, durationTimer 2 gives
        // CeilToInt(3.33) = 4 yoyo loops of 0.6 s.
        int loops = Mathf.CeilToInt(durationTimer / pulseTime);
        sequence.Join(effect.transform.DOScale(Vector3.one * attackRange * 1.2f, pulseTime)
            .SetEase(Ease.InOutSine).SetLoops(loops, LoopType.Yoyo));
        // The pool return runs only after the whole sequence, both moves included, has finished.
        sequence.AppendCallback(() =>
        {
            UISingleton<EffectPool>.Instance.ReturnToPool(effect, EffectType.Magic14_0);
        });
    }





    public override void OnEndMagic()
    {
        base.OnEndMagic();
    }
}

#endregion
