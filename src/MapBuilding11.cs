/*
 * Runs a super chest whose open animation stays frozen until it is applied. Applying it counts the
 * use in ScenePlayerData, plays the animation and sound, and drops super chest loot with extra
 * coins from talents. It then recomputes the accumulated value for upgrade 510 and reports the
 * opening to achievements.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapBuilding11 : MapBuildingBase
{
    [SerializeField]
    private Animator animator;

    private void Awake()
    {
        // Speed 0 holds the animator at its first frame until OnApply sets it to 1.
        animator.speed = 0f;
    }

    public override void Start()
    {
        base.Start();
    }

    protected override void OnApply()
    {
        base.OnApply();

        ScenePlayerData.useBuilding11Times++;
        animator.speed = 1f;
        AudioManager.Instance.PlaySound(AudioHash.Open_Box, 1f, 1f);

        List<DropModifier> dropModifiers = new List<DropModifier>
        {
          new DropModifier
          {
              dropType = DropType.Coin,
              flatCountBonus = TalentManager.talentBonus.building7CoinNum
          }
        };

        List<GameObject> objs = DropGroupManager.GetAllDropItems(this.transform, DropSourceType.SuperChest, dropModifiers);

        DropGroupManager.DoDrop(this.transform, objs, 1f);

        // Recomputed from scratch on each use: every chosen upgrade with id 510 adds ExtraValue1
        // times the total uses, so one such upgrade at 0.05 after three uses gives 0.15.
        float upgrade510AccValue = 0;
        foreach (UpgradeChoiceDataInfo info in ScenePlayerData.upgradeChoiceDatas)
        {
            if (info.Id == 510)
            {
                upgrade510AccValue += info.ExtraValue1 * ScenePlayerData.useBuilding11Times;
            }
        }
        ScenePlayerData.upgrade510AccValue = upgrade510AccValue;

        AchieveManager.OnChestOpened();
    }
}
