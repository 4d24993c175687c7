/*
 * Drops a damaging Magic16_0 fire effect at the player's position on a repeating timer driven from
 * OnUpdate rather than from activation. The interval shrinks as the first star bonuses of all
 * owned copies of item 65 multiply together. Magic16Fire pairs a GameObject with a duration.
 */
using System.Collections.Generic;
using UnityEngine;


public class Magic16Fire
{
    public GameObject obj;
    public float duration;

    public Magic16Fire(GameObject obj, float duration)
    {
        this.obj = obj;
        this.duration = duration;
    }
}

#region 火焰地面
public class Magic16 : BaseMagic
{
    Dictionary<Vector3Int, Magic16Fire> fireList = new Dictionary<Vector3Int, Magic16Fire>();

    float timeCount;

    bool isStart;

    public override void OnInitData()
    {
        base.OnInitData();
        isStart = true;
    }

    public override void OnUpdate()
    {
        timeCount += Time.deltaTime;
        float mul = 1f;
        // Every owned copy of item 65 multiplies its first star bonus into mul, and copies without
        // bonuses are skipped.
        AppData.EachItemById(65, item =>
        {
            PropData prop = item.BagItemBase as PropData;
            if (prop != null && prop.StarEffectBonus != null && prop.StarEffectBonus.Count > 0)
                mul *= prop.StarEffectBonus[0];
        });
        // For example, CoolDown 4 with two bonuses of 2 gives mul 4 and an interval of 1 s. The
        // Max floor keeps a zero or negative product from dividing by zero.
        float normalCD = magicData.CoolDown / Mathf.Max(mul, 0.0001f);
        if (timeCount >= normalCD)
        {
            // Reset to zero, so any overshoot past the interval is discarded.
            timeCount = 0f;
            float range = AttackRangeAdd();
            var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic16_0, DurationAdd());
            effect.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            effect.transform.localScale = Vector3.one * range;
            effect.transform.position = Singleton<PlayerManager>.Instance.transform.position;
            MagicHurtCollision magicHurt = effect.GetOrAddComponent<MagicHurtCollision>();
            magicHurt.baseMagic = this;
        }
    }

    public override void OnActivateMagic()
    {
        base.OnActivateMagic();
    }

    public override void OnEndMagic()
    {
        base.OnEndMagic();
    }
}


#endregion
