/*
 * Adds a ranged attack cycle on top of the base enemy. OnMove runs a four-state machine that walks
 * toward the player, waits out a cooldown, counts down a windup and then attacks. EnterState is
 * where each state's timers and animator parameters are set, and subclasses fill in
 * OnPrepareAttack and OnAttack. The Attack state does nothing on its own; in this class the
 * machine leaves it only through OnAttackFinished.
 */
using System.Collections;
using UnityEngine;

public class EnemyRanged : EnemyManager
{
    public enum EnemyState
    {
        Idle,
        Move,
        AttackPrepare,
        Attack
    }
    [SerializeField] private bool isAttacking = false;
    [SerializeField] private int attackIndex;
    [SerializeField] EnemyState state = EnemyState.Move;
    public Transform attackPoint;
    public float attackCooldown = 1f;
    public float prepareTime = 2f;
    public float cooldownTimer = 0f;
    private float prepareTimer = 0f;

    /// <summary>
    /// Called from the base IniData on reuse. It sets Move without calling EnterState, so no
    /// animator parameters change here, and it replaces attackCooldown with the database value.
    /// </summary>
    public override void OnInitData()
    {
        base.OnInitData();
        state = EnemyState.Move;
        cooldownTimer = 0;
        prepareTimer = 0;
        attackCooldown = EnemyStats.enemyData.AttackCooldown;
    }
    public override void OnMove()
    {
        // Runs only when the base Update calls OnMove, so the timers pause during knockback,
        // skipped off-screen frames and isStopAllEnemy.
        switch (state)
        {
            case EnemyState.Move:
                base.OnMove();
                if (InAttackRange())
                {
                    // Reaching range while the cooldown is pending goes to Idle, and entering Idle
                    // refills the cooldown.
                    if (cooldownTimer <= 0) EnterState(EnemyState.AttackPrepare);
                    else EnterState(EnemyState.Idle);
                }
                break;
            case EnemyState.Idle:
                cooldownTimer -= Time.deltaTime;
                if (!InAttackRange()) EnterState(EnemyState.Move);
                else if (cooldownTimer <= 0) EnterState(EnemyState.AttackPrepare);
                break;
            case EnemyState.AttackPrepare:
                prepareTimer -= Time.deltaTime;
                if (prepareTimer <= 0f)
                {
                    EnterState(EnemyState.Attack);
                }
                break;
            case EnemyState.Attack:
                break;

            default:
                break;
        }
    }
    public void EnterState(EnemyState newState)
    {
        state = newState;
        switch (newState)
        {
            case EnemyState.Idle:
                // Every entry into Idle restarts the full cooldown, e.g. 1 s with the default
                // attackCooldown.
                cooldownTimer = attackCooldown;
                PlayAnim("Idle");
                break;
            case EnemyState.Move:
                PlayAnim("Move");
                break;
            case EnemyState.AttackPrepare:
                prepareTimer = prepareTime;
                PlayAnim("AttackPrepare");
                OnPrepareAttack();
                break;
            case EnemyState.Attack:
                PlayAnim("Attack");
                OnAttack();
                break;
            default:
                break;
        }
    }

    public virtual void OnPrepareAttack()
    {

    }
    public virtual void OnAttack()
    {

    }
    public virtual bool InAttackRange()
    {
        // Also writes the inAttackRange animator bool on every call.
        bool inRange = Vector3.Distance(transform.position, Singleton<PlayerManager>.Instance.transform.position) <= EnemyStats.enemyData.AttackDistance;
        animator.SetBool("inAttackRange", inRange);
        return inRange;
    }
    private void PlayAnim(string animName)
    {
        switch (animName)
        {
            case "Idle":
                animator.SetBool("isMoving", false);
                animator.SetBool("isPreparing", false);
                animator.SetBool("isAttacking", false);
                break;
            case "Move":
                animator.SetBool("isMoving", true);
                animator.SetBool("isPreparing", false);
                animator.SetBool("isAttacking", false);
                break;
            case "AttackPrepare":
                animator.SetBool("isMoving", false);
                // AttackPrepare sets isAttacking true; the Attack case fires doAttack and clears
                // it.
                animator.SetBool("isPreparing", true);
                animator.SetBool("isAttacking", true);
                break;
            case "Attack":
                animator.SetTrigger("doAttack");
                animator.SetBool("isAttacking", false);
                break;
        }
    }

    public IEnumerator OnAttackFinished(float time)
    {
        // Waits time seconds of scaled time, then returns to Idle, which starts the cooldown.
        yield return new WaitForSeconds(time);
        EnterState(EnemyState.Idle);
    }
}
