/*
 * A hurt collider for the boss's whip that reports it can deal damage only while strikeActive is
 * set and an owning boss is assigned.
 */
using UnityEngine;

/// <summary>
/// 触手抽打伤害判定：仅在 strikeActive 且存在 owner 时可造成伤害。
/// </summary>
public class Boss1001CsWhipHurt : EnemyHurtCollision
{
    [Tooltip("所属触手")]
    public Boss1001Cs owner;

    [Tooltip("当前是否处于抽打有效帧窗口")]
    public bool strikeActive = false;

    [Tooltip("本次攻击方向索引：0上 1下 2左 3右")]
    public int attackIndex;

    public bool CanDealDamage => strikeActive && owner != null;

}
