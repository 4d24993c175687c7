/*
 * Fires a ring of pooled projectiles from the player's center. Without a certain bag item, each
 * projectile gets its hurt collider at once and glides outward along its ring direction. With the
 * item, the count grows and nearby high-health enemies are picked. For each such enemy a full ring
 * is spawned that first drifts half a unit outward, then arms its hurt collider, turns toward that
 * enemy and shoots on past it. Ending defers to the base magic.
 */
using DG.Tweening;
using UnityEngine;

public class Magic9 : BaseMagic
{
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
        float moveSpeed;
        base.OnActivateMagic();
        BagItem item = AppData.HasItemById(40);
        Vector3 centerPos = PlayerManager.Instance.center.position;
        int attackCount = AttackCountAdd;
        if (item)
        {
            // The item's third bonus value is added to the projectile count, truncated to an
            // integer.
            attackCount += (int)(item.BagItemBase as PropData).StarEffectBonus[2];
            // A full ring is spawned per enemy returned, so the total is attackCount times the
            // number of enemies found; if none are found, nothing is spawned.
            var enemies = EnemyFinder.GetRangeEnemyByMaxHp(PlayerManager.Instance.transform.position, 4, 1);
            moveSpeed = magicData.MoveSpeed * (item.BagItemBase as PropData).StarEffectBonus[1];
            foreach (var enemy in enemies)
            {
                for (int i = 0; i < attackCount; i++)
                {
                    // Angles are spread evenly in radians; four projectiles end up rotated to 0,
                    // 90, 180 and 270 degrees.
                    float angle = i * Mathf.PI * 2 / attackCount;
                    Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                    float zRot = angle * Mathf.Rad2Deg;
                    GameObject attackEffect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic9_0, magicData.Duration);
                    attackEffect.transform.DOKill();
                    attackEffect.transform.parent = GameManager.Instance.effectLayer;
                    attackEffect.transform.localScale = Vector3.one * AttackRangeAdd() * 2;
                    attackEffect.transform.position = centerPos;
                    attackEffect.transform.rotation = Quaternion.Euler(0, 0, zRot);
                    // The short outward step is half a unit from centerPos along the ring
                    // direction, in world space.
                    var realBack = new Vector2(attackEffect.transform.position.x, attackEffect.transform.position.y) + direction.normalized * 0.5f;
                    attackEffect.transform.DOMove(realBack, 0.6f).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        //伤害挂载
                        MagicHurtCollision magicHurtCollision = attackEffect.GetOrAddComponent<MagicHurtCollision>();
                        magicHurtCollision.effectType = EffectType.Magic9_0;
                        magicHurtCollision.curPenValue = PenValueAdd();
                        magicHurtCollision.baseMagic = this;
                        // The aim uses the enemy's position when the step ends, not when the enemy
                        // was picked. The flight covers moveSpeed × Duration × 2, so speed 4 and
                        // duration 1.5 travel 12 units.
                        Vector2 enemyDirection = enemy.transform.position - attackEffect.transform.position;
                        float enemyAngle = Mathf.Atan2(enemyDirection.y, enemyDirection.x) * Mathf.Rad2Deg;
                        attackEffect.transform.rotation = Quaternion.Euler(0, 0, enemyAngle);
                        Vector2 backPos = new Vector2(attackEffect.transform.position.x, attackEffect.transform.position.y) + enemyDirection.normalized * moveSpeed * magicData.Duration * 2f;
                        attackEffect.transform.DOMove(backPos, magicData.Duration).SetEase(Ease.OutCubic);
                    });
                }
            }
        }
        else
        {
            for (int i = 0; i < attackCount; i++)
            {
                float angle = i * Mathf.PI * 2 / attackCount;
                Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                float zRot = angle * Mathf.Rad2Deg;
                GameObject attackEffect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic9_0, magicData.Duration);
                attackEffect.transform.DOKill();
                attackEffect.transform.parent = GameManager.Instance.effectLayer;
                attackEffect.transform.localScale = Vector3.one * AttackRangeAdd() * 2;
                attackEffect.transform.position = centerPos;
                attackEffect.transform.rotation = Quaternion.Euler(0, 0, zRot);
                //伤害挂载
                MagicHurtCollision magicHurtCollision = attackEffect.GetOrAddComponent<MagicHurtCollision>();
                magicHurtCollision.effectType = EffectType.Magic9_0;
                magicHurtCollision.curPenValue = PenValueAdd();
                magicHurtCollision.baseMagic = this;
                // Straight flight of MoveSpeed × Duration units; speed 5 with duration 2 carries
                // each projectile 10 units, slowing near the end under OutCubic.
                Vector2 targetPos = new Vector2(attackEffect.transform.position.x, attackEffect.transform.position.y) + direction.normalized * magicData.MoveSpeed * magicData.Duration;
                attackEffect.transform.DOMove(targetPos, magicData.Duration).SetEase(Ease.OutCubic);
            }
        }
    }

    public override void OnEndMagic()
    {
        base.OnEndMagic();
    }
}
