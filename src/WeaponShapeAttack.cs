using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 武器外形攻击的公共部分
/// The attack shared by the Weapon{N}Attack shapes. Each attack sends AttackCountAdd effects one
/// after another: the first at the nearest enemy in reach (or along the facing when there is
/// none), the next ones at the next nearest, the rest fanned out around the first. The held
/// weapon swings toward each one. The shape's data sizes the effect (InitRange × range bonus),
/// keeps it for InitDuration (with the duration bonus) and, for thrown shapes, flies it at
/// InitMoveSpeed. Each shape class only says how its effect travels (Style).
/// </summary>
public class WeaponShapeAttack : PlayerWeaponAttackBase
{
    protected enum AttackStyle
    {
        /// <summary>斩击：在角色身前朝目标挥出</summary>
        Slash,
        /// <summary>范围：落在目标处并停留</summary>
        Area,
        /// <summary>投射：从角色飞向目标方向</summary>
        Projectile,
    }

    /// <summary>
    /// 攻击方式
    /// </summary>
    protected virtual AttackStyle Style => AttackStyle.Slash;

    [Header("多个特效无目标时的扇形间隔角度")]
    [SerializeField] private float spreadAngle = 30f;
    [Header("斩击与范围的索敌距离（特效大小的倍数）")]
    [SerializeField] private float searchRangeRate = 2f;

    /// <summary>
    /// Effects still out, with their pool type, so opacity changes and InitData reach them.
    /// </summary>
    private readonly List<(GameObject effect, EffectType effectType)> liveEffects = new List<(GameObject, EffectType)>();

    public override void OnAttack()
    {
        // AttackCountAdd rolls its multi-attack chance on every read, so it is read once here.
        int count = Mathf.Max(1, (int)AttackCountAdd);
        StartCoroutine(Attack(count));
    }

    private IEnumerator Attack(int count)
    {
        PlayerManager player = Singleton<PlayerManager>.Instance;
        float scale = shapeData.InitRange * (1 + AttackRangeAdd);
        float duration = AppData.GetAffixesBonusValue(shapeData.InitDuration,
            player.CharacterStats.GetStatsFinalValue(WeaponAffixesType.AttackDuration), WeaponAffixesType.AttackDuration);
        float reach = Style == AttackStyle.Projectile ? shapeData.InitMoveSpeed * duration : scale * searchRangeRate;
        bool fastMode = IsAttackFastMode();
        // Star-linked items 18 and 19 add full hits and 20% sub-hits to every effect of this
        // attack.
        int extraHits = Item18ActiveCount();
        int subHits = Item19ActiveCount();

        List<EnemyHurtCollision> targets = EnemyFinder.GetNearestEnemy(player.center.position, reach, count);
        Vector3 firstDirection = targets.Count > 0
            ? (targets[0].enemyManager.Center.position - player.center.position).normalized
            : GetIdleDirection(player);

        PlayerWeapon playerWeapon = player.GetComponentInChildren<PlayerWeapon>();
        AudioManager.Instance.PlaySound(AudioHash.Sword_Attack);

        for (int i = 0; i < count; i++)
        {
            Vector3 direction;
            Vector3 targetPosition;
            if (i < targets.Count && targets[i])
            {
                targetPosition = targets[i].enemyManager.Center.position;
                direction = (targetPosition - player.center.position).normalized;
            }
            else
            {
                // Spare effects alternate sides: +30°, -30°, +60°, -60° ...
                int step = (i + 1) / 2;
                float offset = spreadAngle * step * (i % 2 == 1 ? 1 : -1);
                direction = Quaternion.Euler(0, 0, offset) * firstDirection;
                targetPosition = player.center.position + direction * reach * 0.5f;
            }

            Vector3 effectDirection = direction;
            Vector3 effectTarget = targetPosition;
            if (playerWeapon)
            {
                playerWeapon.OnAttack(effectDirection, () => FireEffect(effectDirection, effectTarget, scale, duration, reach, extraHits, subHits), fastMode);
            }
            else
            {
                FireEffect(effectDirection, effectTarget, scale, duration, reach, extraHits, subHits);
            }

            if (i < count - 1)
            {
                // Same spacing as the held weapon's swing, so each effect has its own swing.
                yield return new WaitForSeconds(fastMode ? 0.05f : 0.15f);
            }
        }
    }

    /// <summary>
    /// With nothing in reach the attack goes where the hero walks, or where it faces.
    /// </summary>
    private Vector3 GetIdleDirection(PlayerManager player)
    {
        Vector3 moveDirection = player.GetCurMoveDirection();
        if (moveDirection.sqrMagnitude > 0f)
        {
            return moveDirection.normalized;
        }
        return player.GetFaceDirection();
    }

    private void FireEffect(Vector3 direction, Vector3 targetPosition, float scale, float duration, float reach, int extraHits, int subHits)
    {
        // Shapes with elemental prefabs use the prefab of the current buff. The others use the
        // plain effect, tinted through its WeaponExchant.
        EffectType effectType = GetWeaponEffectType();
        GameObject effect = effectType.ToString() == $"Weapon_Effect_{weaponShapeId}"
            ? GetWeaponEffect()
            : UISingleton<EffectPool>.Instance.SpawnEffect(effectType, 0);
        if (effect == null)
        {
            return;
        }

        PlayerManager player = Singleton<PlayerManager>.Instance;
        Vector3 origin = player.center.position;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        effect.transform.localScale = Vector3.one * scale;

        if (Style == AttackStyle.Slash)
        {
            effect.transform.position = origin + direction * scale * 0.5f;
            effect.transform.rotation = Quaternion.Euler(0, 0, angle);
        }
        else if (Style == AttackStyle.Area)
        {
            effect.transform.position = targetPosition;
            effect.transform.rotation = Quaternion.identity;
        }
        else
        {
            effect.transform.position = origin;
            effect.transform.rotation = Quaternion.Euler(0, 0, angle);
            effect.transform.DOMove(origin + direction * reach, duration).SetEase(Ease.Linear);
        }

        // The collision resets its hit counts in OnEnable, so they are set after the spawn.
        PlayerWeaponCollision collision = effect.GetOrAddComponent<PlayerWeaponCollision>();
        collision.playerWeapon = this;
        collision.effectType = effectType;
        collision.hitCount += extraHits;
        collision.subHitCount += subHits;

        liveEffects.Add((effect, effectType));
        // A tween rather than a coroutine, so the effect still returns if this attack script is
        // replaced while the effect is out.
        DOVirtual.DelayedCall(duration, () => ReturnEffect(effect, effectType), false);
    }

    private void ReturnEffect(GameObject effect, EffectType effectType)
    {
        int index = liveEffects.FindIndex(e => e.effect == effect);
        if (index < 0)
        {
            return;
        }
        liveEffects.RemoveAt(index);
        UISingleton<EffectPool>.Instance.ReturnToPool(effect, effectType);
    }

    /// <summary>
    /// Stops the attack in progress and takes back every effect still out.
    /// </summary>
    public override void InitData()
    {
        base.InitData();
        foreach (var (effect, effectType) in liveEffects.ToArray())
        {
            ReturnEffect(effect, effectType);
        }
    }

    /// <summary>
    /// Effects already out take the new weapon opacity at once; new ones get it on spawn.
    /// </summary>
    public override void UpdateWeaponOpacity()
    {
        foreach (var (effect, effectType) in liveEffects)
        {
            if (!effect)
            {
                continue;
            }
            foreach (SpriteRenderer spriteRenderer in effect.GetComponentsInChildren<SpriteRenderer>(true))
            {
                Color color = spriteRenderer.color;
                color.a = AppData.saveData.weaponOpatic;
                spriteRenderer.color = color;
            }
        }
    }
}
