using UnityEngine;

/// <summary>
/// 地图事件伤害
/// Contact damage of a level event's hazard (earthquake thorns, fire trail): the player takes
/// damage on touching it, reduced by defence and at least 1. While the player absorbs damage, the
/// raw damage is stored instead and none is dealt.
/// </summary>
public class MapEventHurtCollision : MonoBehaviour
{
    [Header("伤害")]
    public int damage;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.GetComponentInParent<PlayerManager>() == null)
        {
            return;
        }

        PlayerManager player = Singleton<PlayerManager>.Instance;
        player.TakeDamage(GetDamage(player), gameObject);
    }

    private DamageResult GetDamage(PlayerManager player)
    {
        float defense = player.CharacterStats.GetStatsFinalValue(WeaponAffixesType.Defense);
        float finalDamage = AppData.GetDamageRed(damage, defense);

        if (player.IsAbsorbingDamage)
        {
            player.AbsorbedDamage += damage;
            return new DamageResult(0, false);
        }

        if (finalDamage < 1f)
        {
            return new DamageResult(1f, false);
        }
        return new DamageResult(finalDamage, false);
    }
}
