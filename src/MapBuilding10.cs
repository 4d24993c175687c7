/*
 * Runs a spike trap that attacks on an interval read from the building data's ExtraValue1. Each
 * attack plays every child spike's animation, waits 0.48 s, then enables the trap collider for
 * 0.35 s. During that window the player can be hurt once, either by an overlap check when the
 * window opens or through the trigger when the player enters. Damage is ExtraValue2 reduced by the
 * player's defense.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapBuilding10 : MapBuildingBase
{
   private List<SpikeScript> spikes = new List<SpikeScript>();
   private Collider2D collider2d;
   private const float DamageEnableDelay = 0.48f;
   private const float DamageActiveDuration = 0.35f;
   private Coroutine attackRoutine;

   private float attackInterval;
   private float timeCount = 0;
   private bool damageActive;
   private bool damageDealt;

   public override void Start()
   {
      base.Start();

      BuildingData building = DataSource.Instance.buildingsDatabase.GetData(buildingId);
      attackInterval = building.ExtraValue1;

      SpikeScript[] spikesForChild = transform.GetComponentsInChildren<SpikeScript>(true);
      spikes.AddRange(spikesForChild);
      collider2d = gameObject.GetComponent<Collider2D>();
      // The collider is kept off outside the damage window, so the trigger can't fire while the
      // spikes are down.
      if (collider2d)
         collider2d.enabled = false;
      damageActive = false;         
   }   

   protected override void OnUpdate()
   {
      timeCount += Time.deltaTime;

      if (timeCount >= attackInterval)
      {
         timeCount = 0;
         // Any cycle still running is stopped before a new one starts, so only one attack
         // coroutine is active at a time.
         if (attackRoutine != null)
            StopCoroutine(attackRoutine);
         attackRoutine = StartCoroutine(DoSpikeAttack());
      }
   }

   private IEnumerator DoSpikeAttack()
   {
      foreach (SpikeScript spike in spikes)
      {
         if (spike)
            spike.PlayerAttack();
      }

      yield return new WaitForSeconds(DamageEnableDelay);

      SetDamageActive(true);
      // A player already standing on the spikes when the collider turns on does not cause a
      // trigger enter, so an overlap query is made here.
      TryDamageOverlappingPlayer();

      yield return new WaitForSeconds(DamageActiveDuration);
      SetDamageActive(false);
      attackRoutine = null;
   }

   private void SetDamageActive(bool active)
   {
      damageActive = active;
      // The once-per-window flag is cleared when a window opens, and ApplySpikeDamage sets it on
      // the first hit.
      if (active)
         damageDealt = false;
      if (collider2d)
         collider2d.enabled = active;
   }

   private void TryDamageOverlappingPlayer()
   {
      if (!collider2d || !PlayerManager.Instance)
         return;

      ContactFilter2D contactFilter = new ContactFilter2D
      {
         useLayerMask = true,
         layerMask = LayerMask.GetMask("Player"),
         useTriggers = true
      };

      // At most four overlapping colliders are read, and the loop stops at the first one belonging
      // to the player.
      Collider2D[] results = new Collider2D[4];
      int count = collider2d.OverlapCollider(contactFilter, results);
      for (int i = 0; i < count; i++)
      {
         if (results[i] && results[i].GetComponentInParent<PlayerManager>() != null)
         {
            ApplySpikeDamage();
            break;
         }
      }
   }

   private void OnTriggerEnter2D(Collider2D collision)
   {
      if (!damageActive)
         return;

      if (collision.GetComponentInParent<PlayerManager>() != null)
         ApplySpikeDamage();
   }

   // 动态计算伤害
   public DamageResult GetDamage()
   {
      float baseDamage = DataSource.Instance.buildingsDatabase.GetData(buildingId).ExtraValue2;
      float defense = PlayerManager.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.Defense);
      float dmg = AppData.GetDamageRed(baseDamage, defense);
      // While the player absorbs damage, the unreduced base damage is added to AbsorbedDamage and
      // the hit deals zero.
      if (PlayerManager.Instance.IsAbsorbingDamage)
      {
         PlayerManager.Instance.AbsorbedDamage += baseDamage;
         return new DamageResult(0, false);
      }

      // If reduction brings damage to zero or below, the hit still deals 1.
      if (dmg <= 0)
         return new DamageResult(1, false);

      return new DamageResult(dmg, false);
   }

   private void ApplySpikeDamage()
   {
      if (!PlayerManager.Instance || damageDealt)
         return;

      damageDealt = true;
      PlayerManager.Instance.TakeDamage(GetDamage(), gameObject);
   }
}
