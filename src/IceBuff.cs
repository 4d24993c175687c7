/*
 * A freeze effect that tints a non-boss carrier cyan, makes its body kinematic, and either stops
 * or rescales its animation, restoring both when removed.
 */
using UnityEngine;

public class IceBuff : BaseBuff
{
    public IceBuff(BuffData data, GameObject target)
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
            sr.color = new Color(0f / 255, 255f / 255, 241f / 255);
        }
        target.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        // If the roll is below freezeDebuffControl, the animator stops; otherwise its speed is
        // multiplied by 1 + EffectValue, so an EffectValue of -0.3 would give 70% speed.
        if (Random.value < TalentManager.talentBonus.freezeDebuffControl)
        {
            target.GetComponent<Animator>().speed = 0;
        } else
        {
            target.GetComponent<Animator>().speed *= 1 + data.EffectValue;
        }
        
    }

    public override void OnRemoveBuff()
    {
        base.OnRemoveBuff();
        target.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
        // Removal sets the speed to 1, not to the value it had before the buff.
        target.GetComponent<Animator>().speed = 1f;
    }
}
