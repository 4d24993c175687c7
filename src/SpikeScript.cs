using UnityEngine;

/// <summary>
/// 地刺
/// One spike of the spike trap (MapBuilding10): thrusts out when the trap attacks. The trap deals
/// the damage once its damage window opens.
/// </summary>
public class SpikeScript : MonoBehaviour
{
    private Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void PlayerAttack()
    {
        animator.SetTrigger("Attack");
    }
}
