/*
 * Every frame while the player lives, finds Gold-layer colliders within the player's final pickup
 * range and tells each drop to start absorbing toward this transform.
 */
using UnityEngine;

using DG.Tweening;

public class PlayerCollector : MonoBehaviour
{
    public float absorbRadius = 5f;
    public LayerMask layerMask;
    /// <summary>
    /// Reused buffer, so each overlap query returns at most 50 colliders per frame with no new
    /// allocation.
    /// </summary>
    Collider2D[] results = new Collider2D[50];
    void Start()
    {
        layerMask = LayerMask.GetMask(LayerTag.Gold.ToString());
        // Seeded from the raw PickupRange only; Update recomputes the final value each frame and
        // never reads this field.
        absorbRadius = GetComponent<PlayerManager>().CharacterStats.PickupRange;
    }

    void Update()
    {
        if (!Singleton<PlayerManager>.Instance.IsAlive) return;
        float radius = Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.PickupRange);
        int count = Physics2D.OverlapCircleNonAlloc(transform.position, radius, results, layerMask);

        for (int i = 0; i < count; i++)
        {
            // Components are tried in a fixed order and the first one found on a collider is the
            // only one started.
            var goldView = results[i].GetComponent<GoldDrop>();
            if (goldView != null)
            {
                goldView.StartAbsorb(transform);
                continue;
            }
            var expView = results[i].GetComponent<ExpDrop>();
            if (expView != null)
            {
                expView.StartAbsorb(transform);
                continue;
            }
            var itemView = results[i].GetComponent<ItemDrop>();
            if (itemView != null)
            {
                itemView.StartAbsorb(transform);
                continue;
            }
            var magnetView = results[i].GetComponent<MagnetDrop>();
            if (magnetView != null)
            {
                magnetView.StartAbsorb(transform);
                continue;
            }

        }

    }

}
