/*
 * Runs the level's exit altar, which registers itself as the exit building on Awake. The player's
 * first touch adds a teleport indicator and sets the task to summoning and defeating the boss.
 * Applying it starts its animation and rings the player with fire effects. It also runs a
 * coroutine that bounces the altar, shows a warning and dissolves its sprites over two seconds,
 * then creates enemy 1000 at the altar, records that point and deactivates the altar.
 * ClearRangeFires returns the ring to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class MapBuilding13 : MapBuildingBase
{  
   [SerializeField]
   private Animator animator;
   public Material matDead;
   private List<GameObject> rangeFires = new List<GameObject>();
   public List<SpriteRenderer> deadSprites = new List<SpriteRenderer>();

   private void Awake()
   {
      animator.speed = 0;
      // Set in Awake so the exit reference already exists when the trigger handler reads it.
      ScenePlayerData.exitBuilding = gameObject;
   } 

   public override void Start()
   {
      base.Start();
        
   }

   protected override void OnUpdate()
   {
      base.OnUpdate();
   }

   protected override void OnApply()
   {
      base.OnApply();
      animator.speed = 1;

      AudioManager.Instance.PlaySound(AudioHash.Building_F, 1f, 1f);

      StartCoroutine(ShowBoss());

      PlaceArea();
   }

   IEnumerator ShowBoss() 
   {
      Sequence seq = DOTween.Sequence();

      seq.Append(transform.DOScale(1.3f, 0.25f).SetEase(Ease.OutQuad));
      seq.Append(transform.DOScale(0.8f, 0.2f).SetEase(Ease.InQuad));
      seq.Append(transform.DOScale(1f, 0.15f).SetEase(Ease.OutBack));
      
      // The 0.6 s wait equals the three scale steps (0.25 + 0.2 + 0.15), so the warning appears
      // once the bounce ends.
      yield return new WaitForSeconds(0.6f);

      GameObject warning = EffectPool.Instance.SpawnEffect(EffectType.Skill_Warning_0, 0);
      warning.transform.parent = GameManager.Instance.effectLayer;
      warning.transform.localScale = Vector3.one * 0.37f * 1.5f;
      warning.transform.position = transform.position;
      warning.GetComponent<BossSkillWarning>().StartWaring(2f, () => { 
         EffectPool.Instance.ReturnToPool(warning, EffectType.Skill_Warning_0);
      });

      Vector3 pos = transform.position;

      foreach (var item in deadSprites)
      {
         item.material = matDead;
         // Each sprite switches to the dead material and animates _Amount to 1 over 2 s, matching
         // the warning length and the wait below.
         item.material.DOFloat(1f, "_Amount", 2f).SetEase(Ease.Linear);
      }

      yield return new WaitForSeconds(2f);

      // The boss is created at the position captured before the waits, and the same point is
      // stored for the teleporter in MapBuilding12.
      EnemyCreate.CreateEnemy(1000, pos);
      ScenePlayerData.curBossPoint = transform.position; // 记录创建boss的地点
      gameObject.SetActive(false);

      MapLevelEventTips.Instance?.Hide();
   }

   private void OnTriggerEnter2D(Collider2D other)
   {
      if (!other.gameObject.CompareTag("Player"))
         return;

      // The shared flag makes the indicator and task text happen only on the first touch; the tip
      // is hidden on every touch.
      if (!ScenePlayerData.isFindExitBuilding) 
      {
         ScenePlayerData.isFindExitBuilding = true;

         GameManager.Instance.targetIndicatorManager.AddIndicatorTeleport(ScenePlayerData.exitBuilding.transform);

         UITask.Instance.SetContnt("召唤并击败 BOSS");
         UITask.Instance.SetFinish(true);
      }

       MapLevelEventTips.Instance?.Hide();
   }

   private void PlaceArea() 
   {
      Vector2 targetPos = PlayerManager.Instance.transform.position;

      // The ring radius is the screen height and fires sit about 0.3 apart: with r = 5 the
      // circumference is about 31.4, giving 104 fires spaced 2π/104 radians apart.
      float r = AppData.GetScreenHeight();
      float spacing = 0.3f;

      float circumference = 2f * Mathf.PI * r;
      int count = Mathf.FloorToInt(circumference / spacing);

      for (int i = 0; i < count; i++)
      {
         float angle = (float)i / count * Mathf.PI * 2f;

         float x = targetPos.x + Mathf.Cos(angle) * r;
         float y = targetPos.y + Mathf.Sin(angle) * r;

         GameObject rangeFire = EffectPool.Instance.SpawnEffect(EffectType.Range_Fire, 0);
         rangeFire.transform.parent = GameManager.Instance.enemyLayer;
         rangeFire.transform.position = new Vector3(x, y, 0);
         rangeFires.Add(rangeFire);
      }
   }

   public void ClearRangeFires()
   {
      foreach (GameObject rangeFire in rangeFires)
      {
         // Each fire's collider is turned off before it goes back to the pool, so it no longer
         // collides.
         rangeFire.GetComponent<Collider2D>().enabled = false;
         EffectPool.Instance.ReturnToPool(rangeFire, EffectType.Range_Fire);
      }
      rangeFires.Clear();
   }
}
