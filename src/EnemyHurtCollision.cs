/*
 * Lets EnemyFinder results reach the owning EnemyManager; its trigger callbacks do nothing.
 */
using UnityEngine;

public class EnemyHurtCollision : MonoBehaviour
{
    public EnemyManager enemyManager { get; set; }

    private void OnTriggerEnter2D(Collider2D collision)
    {
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        
    }
}
