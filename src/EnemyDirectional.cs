/*
 * Moves the enemy along a fixed direction at its move speed and returns it to the pool after
 * duration seconds. OnInitData resets the timer so pooled reuse starts fresh. Facing follows
 * direction, not the player.
 */
using UnityEngine;

public class EnemyDirectional : EnemyManager
{
    public Vector3 direction;

    public float duration;
    
    private float timeCount;

    public override void OnInitData()
    {
        base.OnInitData();
        timeCount = 0;
    }

    public override void OnMove()
    {
        float speed = EnemyStats.MoveSpeed;
        // direction is not normalized here, so its length scales the effective speed.
        transform.position += direction * speed * Time.deltaTime;
        
        timeCount += Time.deltaTime;
        if (timeCount >= duration)
        {
            UISingleton<EnemyPool>.Instance.ReturnToPool(gameObject, Id);
        }
    }

    public override void LookAtPlayer()
    {
        //是否朝左
        float flipX;
        if (isFlipX)
        {
            // isFlipX inverts the sprite convention: a leftward direction gives a positive scale.
            flipX = direction.x < 0 ? 1 : -1;
        }
        else
        {
            flipX = direction.x > 0 ? 1 : -1;
        }

        transform.localScale =
            new Vector3(flipX * Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
    }

}
