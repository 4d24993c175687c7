/*
 * On activation, fires one Magic19_0 bolt at each of up to AttackCountAdd nearest enemies within
 * radius 4. Each bolt travels in a straight line and carries a penetration value. When a bolt
 * reports an enemy hit through OnTriggerEnemy, one of two things happens. With item 68 owned, the
 * bolt latches onto its first hit enemy as trackEnemy and its flight tween is stopped. Otherwise
 * EleRoundEnemy chains lightning from the hit enemy to other living enemies nearby, drawing a
 * stretched line to each and damaging it.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

#region 雷電咒破

public class Magic19 : BaseMagic
{
    List<GameObject> lines = new List<GameObject>();
    public override void OnInitData()
    {
        base.OnInitData();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
    }

    public override void OnActivateMagic()
    {
        base.OnActivateMagic();
        int curAttackCount = AttackCountAdd;
        float attackRange = AttackRangeAdd();
        var targets = EnemyFinder.GetNearestEnemy(Singleton<PlayerManager>.Instance.transform.position, 4f, curAttackCount);
        // No enemy in range means no bolts are fired.
        if (targets.Count == 0) return;
        Vector3 playerPos = Singleton<PlayerManager>.Instance.center.position;
        for (int i = 0; i < targets.Count; i++)
        {
            Vector3 dir = (targets[i].transform.position - playerPos).normalized;
            // Each bolt starts 0.24 units from the player's center toward its target.
            Vector3 offset = dir * 0.24f;
            var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic19_0, durationTimer);
            effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            effect.transform.localScale = Vector3.one * attackRange;
            effect.transform.position = playerPos + offset;
            // The travel distance is speed × duration, so speed 3 and duration 2 move the bolt 6
            // units over 2 s.
            Vector3 movePos = dir.normalized * MoveSpeedAdd() * DurationAdd();
            effect.transform.DOMove(effect.transform.position + movePos, DurationAdd()).SetEase(Ease.Linear).OnComplete(() =>
            {
                UISingleton<EffectPool>.Instance.ReturnToPool(effect, EffectType.Magic19_0);
            });
            var myHurt = effect.GetOrAddComponent<MagicHurtCollision>();
            myHurt.curPenValue = PenValueAdd();
            myHurt.effectType = EffectType.Magic19_0;
            myHurt.baseMagic = this;
        }
    }
    public override void OnTriggerEnemy(MagicHurtCollision magicHurtCollision, EnemyHurtCollision enemy)
    {
        if (AppData.HasItemById(68))
        {
            // Only the first enemy hit becomes the tracked target, and later hits leave it
            // unchanged.
            if (magicHurtCollision.trackEnemy == null)
            {
                magicHurtCollision.trackEnemy = enemy.enemyManager;
                // Killing the tween without completing it means this tween's OnComplete pool
                // return does not run.
                DOTween.Kill(magicHurtCollision.transform);
            }
        }
        else
        {
            EleRoundEnemy(enemy.enemyManager);
        }
    }

    public void EleRoundEnemy(EnemyManager enemy)
    {
        Vector3 centerPos = enemy.Center.position;
        // Looks for up to 100 enemies within 1 unit of the hit enemy's center.
        var sparkNear = EnemyFinder.GetNearestEnemy(centerPos, 1f, 100);
        foreach (var other in sparkNear)
        {
            // Skips null entries and the hit enemy itself, so lightning only jumps to others.
            if (other == null || other.enemyManager == enemy) continue;
            if (other.enemyManager.IsAlive == false) continue;
            Vector3 start = centerPos;
            Vector3 end = other.enemyManager.Center.position;

            var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Buff_Electric_Line, 0.3f);
            effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            effect.transform.position = centerPos;

            // Passing true includes inactive children, so every sprite takes the saved alpha.
            var sprs = effect.GetComponentsInChildren<SpriteRenderer>(true);
            for (int j = 0; j < sprs.Length; j++)
            {
                var c = sprs[j].color;
                c.a = AppData.saveData.magicOpatic;
                sprs[j].color = c;
            }

            Vector2 dir = (end - start).normalized;
            // The line is rotated toward the other enemy, and its x scale is set to the distance
            // between the two centers.
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            effect.transform.rotation = Quaternion.Euler(0f, 0f, angle);

            float dist = Vector2.Distance(start, end);
            effect.transform.localScale = new Vector3(dist, 1f, 1f);

            // Each chained enemy takes GetDamage with a multiplier of 1, credited to the player
            // object.
            other.enemyManager.TakeDamage(GetDamage(other.enemyManager, 1f), Singleton<PlayerManager>.Instance.gameObject, true, 0.12f);
        }
    }

    public override void OnEndMagic()
    {
        base.OnEndMagic();
    }
}

#endregion
