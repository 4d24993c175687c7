/*
 * A poison status effect that tints a non-boss carrier green when applied; otherwise it defers
 * entirely to the base buff class.
 */
using UnityEngine;

public class PoisonBuff : BaseBuff
{
    public PoisonBuff(BuffData data, GameObject target)
    {
        this.data = data;
        this.target = target;
    }
    
    protected override void OnUpdate(float deltaTime)
    {
        base.OnUpdate(deltaTime);
    }

    public override void OnAddBuff()
    {
        base.OnAddBuff();
        if (sr && !IsBoss)
        {
            sr.color = new Color(33f / 255, 255f / 255, 0 / 255);
        }
    }
}
