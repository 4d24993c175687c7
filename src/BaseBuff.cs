using UnityEngine;

public class BaseBuff
{
    public BuffData data;
    public float remainingTime;
    public GameObject target;
    private float tickTimer;
    public BuffManager buffManager;
    protected SpriteRenderer sr;

    /// <summary>
    /// Guards on EnemyManager being present; a target without one is never a boss.
    /// </summary>
    public bool IsBoss => target.GetComponent<EnemyManager>() && target.GetComponent<EnemyManager>().EnemyStats.enemyData.IsBoss;

    public bool Update(float deltaTime)   // 返回 true 表示要移除
    {
        // The timer starts at 0, so the first tick fires on the first Update.
        remainingTime -= deltaTime;
        tickTimer -= deltaTime;
        if (tickTimer <= 0)
        {
            if (data.Type == BuffType.Electric)
            {
                // Adding to the timer keeps leftover time, so long frames do not drift. With the
                // amp at 0.5, a 1 s interval becomes about 0.67 s.
                tickTimer += data.DamageInterval / (1 + TalentManager.talentBonus.lightningDebuffDmgAmp);
            }
            else
            {
                tickTimer += data.DamageInterval;
            }
            OnIntervalDamage();
        }

        OnUpdate(deltaTime);

        // OnUpdate still runs on the frame the buff expires.
        return remainingTime <= 0;
    }

    public virtual void OnAddBuff()
    {
        // The target must have an EnemyManager, because sr is used later in OnRemoveBuff.
        sr = target.GetComponent<EnemyManager>().SpriteRenderer;
        remainingTime = data.Duration;
    }

    public virtual void OnRemoveBuff()
    {
        sr.color = Color.white;
    }

    protected virtual void OnUpdate(float deltaTime) { }
    protected virtual void OnIntervalDamage() { }
}
