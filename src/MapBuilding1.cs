/*
 * Runs a grave building that loops its own audio while the hero is in range. When applied, it
 * lights up, plays the grave sound, drops grave loot with extra props granted by talents, and
 * reports the opening to achievements.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MapBuilding1 : MapBuildingBase
{
   [SerializeField]
   private SpriteRenderer sprLight;
   [SerializeField]
   private Image circleBar;
   [SerializeField]
   private AudioSource audioSource;


   public override void Start()
   {
      base.Start();
   }




   protected override void OnHeroIn()
   {
      base.OnHeroIn();
      // The loop starts on enter and stops on exit, so it plays only while the hero is near.
      audioSource.Play();
   }

   public override void OnHeroOut()
   {
      base.OnHeroOut();
      audioSource.Stop();
   }

   protected override void OnApply()
   {
      base.OnApply();

      sprLight.gameObject.SetActive(true);

      AudioManager.Instance.PlaySound(AudioHash.Grave, 1f, 1f);

      // The talent value adds a flat number of extra Prop drops on top of the grave's normal drop
      // roll.
      List<DropModifier> dropModifiers = new List<DropModifier>
      {
        new DropModifier
        {
            dropType = DropType.Prop,
            flatCountBonus = TalentManager.talentBonus.building1Num
        }
      };

      List<GameObject> objs = DropGroupManager.GetAllDropItems(this.transform, DropSourceType.Grave, dropModifiers);
      DropGroupManager.DoDrop(this.transform, objs, 1f);

      AchieveManager.OnGraveOpened();
   }

}
