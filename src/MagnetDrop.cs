/*
 * Magnet pickup: when absorbed it pulls every active coin and experience drop toward the player.
 * It also pulls bag items when isAbsorbItem is set. It then removes its target indicator and pools
 * itself.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class MagnetDrop : BaseDrop
{
    public bool isAbsorbItem = false;

    public override void OnEnable()
    {
        base.OnEnable();
    }

    public override void OnAbsorbed()
    {
        // Loops over a copy of the list, so drops that unregister during the pull do not break the
        // loop.
        foreach (var drop in ScenePlayerData.totalCoinsAndExps.ToList())
        {
            // Null and inactive entries (already pooled) are skipped.
            if (drop != null && drop.activeSelf)
            {
                var dropShader = drop.GetComponent<BaseDrop>();
                if (dropShader)
                {
                    dropShader.StartAbsorb(PlayerManager.Instance.center, 3, true);
                }
            }
        }
        if (isAbsorbItem)
        {
            // Bag items are pulled only when isAbsorbItem is set.
            foreach (var dropItem in ScenePlayerData.dropItems.ToList())
            {
                if (dropItem)
                {
                    dropItem.StartAbsorb(PlayerManager.Instance.center, 3, true);
                }
            }
        }

        UISingleton<GameManager>.Instance.targetIndicatorManager.RemoveIndicator(this.transform);

        OnRecycle();
    }

    protected override void OnRecycle()
    {
        UISingleton<EffectPool>.Instance.ReturnToPool(this.gameObject, EffectType.Magnet_Drop);
    }

}
