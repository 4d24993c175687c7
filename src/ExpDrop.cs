/*
 * Experience pickup: while enabled it is listed in totalCoinsAndExps, and when absorbed it plays a
 * sound, unlists and pools itself, then grants dropExp.
 */
using UnityEngine;

public class ExpDrop : BaseDrop
{
    public EffectType effectType;
    public int dropExp;
    public override void OnEnable()
    {
        base.OnEnable();
        ScenePlayerData.totalCoinsAndExps.Add(this.gameObject);
    }

    private void Start()
    {
    }

    public override void OnAbsorbed()
    {
        AudioManager.Instance.PlaySound(AudioHash.Exp_Pick);
        OnRecycle();
        // dropExp is read after OnRecycle; pooling does not clear the field.
        int exp = dropExp;

        PlayerManager.Instance.AddExp(exp);
    }

    protected override void OnRecycle()
    {
        ScenePlayerData.totalCoinsAndExps.Remove(this.gameObject);
        UISingleton<EffectPool>.Instance.ReturnToPool(this.gameObject, effectType);

    }
}
