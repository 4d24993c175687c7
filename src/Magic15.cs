/*
 * Spawns a ring of short-lived Magic15_0 effects around the player, parented to the player so they
 * follow its movement. The count is AttackCountAdd plus, when item 64 is owned, its first star
 * bonus. Owning that item also turns on forced knockback for every effect.
 */
using UnityEngine;

#region 巨水倒剑

public class Magic15 : BaseMagic
{
    public override void OnInitData()
    {
        base.OnInitData();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
    }

    public override void OnActivateMagic()
    {
        base.OnActivateMagic();
        BagItem item = AppData.HasItemById(64);
        int curAttackCount = AttackCountAdd;
        float attackRange = AttackRangeAdd();
        if (item)
        {
            // The bonus is truncated to an int before being added.
            curAttackCount += (int)((item.BagItemBase as PropData).StarEffectBonus[0]);
        }
        for (int i = 0; i < curAttackCount; i++)
        {
            // Angles are spread evenly around the circle. For example, a count of 4 gives 0°, 90°,
            // 180° and 270°. A count of 0 skips the loop, so no division happens.
            float angle = i * Mathf.PI * 2f / curAttackCount;
            Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            float rotationAngle = angle * Mathf.Rad2Deg;
            // Each effect sits 0.6 units on the opposite side of its direction and is rotated to
            // that direction's angle.
            Vector2 pos = -dir * 0.6f;

            var effect = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic15_0, 0.75f);
            effect.transform.parent = Singleton<PlayerManager>.Instance.transform;
            effect.transform.localScale = Vector3.one * attackRange;
            effect.transform.localPosition = pos;
            effect.transform.rotation = Quaternion.Euler(0f, 0f, rotationAngle);

            var hurt = effect.GetOrAddComponent<MagicHurtCollision>();
            hurt.baseMagic = this;

            if (item)
            {
                hurt.isForceKnock = true;
            }
            else
            {
                hurt.isForceKnock = false;
            }
        }

    }



    public override void OnEndMagic()
    {
        base.OnEndMagic();
    }
}

#endregion
