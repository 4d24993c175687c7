/*
 * Drives the tutorial sequences. Each sequence locks player movement, camera follow and key input,
 * runs a named block on a Fungus flowchart, and is later released by a public callback that clears
 * those locks and records progress. AcceptTask stores the task id and NPC transform so that
 * AcceptTaskFinish can register the task and drop its gifts at that NPC; ExecuteBlock and
 * FinishBlock form the same lock/unlock pair for the "Chat" blocks. CreateBoss moves the player
 * near the map's birth point and draws a ring of fire effects, and a coroutine later spawns one
 * boss into curBoss. StartBossShow hides that boss and teleports four more around the player one
 * second apart. Other public methods hand out starter items or a weapon using staged effects and
 * tweens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Fungus;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.UI;
using Newtonsoft.Json;
using UnityEngine.Tilemaps;

using PathDreamer.Navigation;

/// <summary>
/// Execution order 100 makes this component's Start and Update run after components with lower
/// order values, which includes the default 0.
/// </summary>
[DefaultExecutionOrder(100)]
public class GuideManager : UISingleton<GuideManager>
{
   /// <summary>
   /// Blocks here are run by name ("ChatTask", "Chat{n}"); only AcceptTaskFinish, FinishBlock and
   /// RestoreCamera undo the locks that their callers set.
   /// </summary>
   [SerializeField] private Flowchart flowchart;
   /// <summary>
   /// Activated only by FinishBlock(2).
   /// </summary>
   [SerializeField] private GameObject layerMain;
   public int guideLevelTime = 90;

   /// <summary>
   /// Assigned by CreateBossEx about 2.3 scaled seconds after CreateBoss; StartBossShow deactivates
   /// it, so StartBossShow must only be called after that assignment.
   /// </summary>
   private GameObject curBoss;
   /// <summary>
   /// Set by StartBossShow and never reset in this class.
   /// </summary>
   public bool isBossShowing;
   
   [SerializeField] private Fungus.Localization localization;
   
   void Start()
   {
      // The language enum's string form must match a language name that the localization component
      // knows.
      SetLanuge(LanguageManager.GetLanguage().ToString());
   }   
   void Update()
   {
   }
   
   public Flowchart GetFlowchart()
   {
      return flowchart;
   }

   /// <summary>
   /// Shared between AcceptTask and AcceptTaskFinish; a second AcceptTask before the finish
   /// callback overwrites both values.
   /// </summary>
   private int curAcceptTaskId;
   private Transform curNpc;
   public void AcceptTask(int taskId, string npcName, Transform npcTr)
   {
      curAcceptTaskId = taskId;
      curNpc = npcTr;
      
      string taskBlockName = "ChatTask";
    
      // Velocity and speed are zeroed before IgnoreMovement is set, so the character does not keep
      // drifting during the dialogue.
      Singleton<PlayerManager>.Instance.rb.velocity = Vector2.zero;
      Singleton<PlayerManager>.Instance.Character.SetSpeed(0f);
      Singleton<PlayerManager>.Instance.IgnoreMovement = true;
      
      CameraManager.instance.IsStopFollow = true;
      UISingleton<UIManager>.Instance.disableKeydown = true;
      var task = Singleton<DataSource>.Instance.guideTaskDatabase.GetData(taskId);
      // The variables are set before ExecuteBlock so that the block reads this task's text and NPC
      // name rather than those of the previous call.
      flowchart.SetStringVariable("TaskContent", task.desc.GetText());
      flowchart.SetStringVariable("NpcName", npcName);
      flowchart.ExecuteBlock(taskBlockName);
      Singleton<PlayerManager>.Instance.StopRunAudio();
   }

   public void AcceptTaskFinish()
   {
      Singleton<PlayerManager>.Instance.IgnoreMovement = false;
      CameraManager.instance.IsStopFollow = false;
      UISingleton<UIManager>.Instance.disableKeydown = false;
      // Cleared here even though AcceptTask never sets it.
      ScenePlayerData.isStopAllEnemy = false;
      
      // GuideTaskManager.AcceptTask ignores an id that is already active, but the gifts below
      // still drop each time this method runs.
      GuideTaskManager.AcceptTask(curAcceptTaskId);
      var task = Singleton<DataSource>.Instance.guideTaskDatabase.GetData(curAcceptTaskId);
      if (task.gifts.Count > 0)
      {
         List<GameObject> itemDrops = new List<GameObject>();
         foreach (var item in task.gifts)
         {
            // Each unit is a separate drop object, so a gift with num 3 yields three objects; they
            // are added to unPickItems only when a VillageManager instance exists.
            for (int i = 0; i < item.num; i++)
            {
               GameObject go = AppData.CreateDropItem(item);
               itemDrops.Add(go);
               UISingleton<VillageManager>.Instance?.unPickItems.Add(go);
            }
         }
         
         DropGroupManager.DoDrop(curNpc, itemDrops, 0.8f);
      }
   }

   public void ExecuteBlock(int index)
   {
      string blockName = $"Chat{index}";
   
      // Uses StopHeroMove instead of the manual velocity and speed reset that AcceptTask performs.
      Singleton<PlayerManager>.Instance.StopHeroMove();
      CameraManager.instance.IsStopFollow = true;
      UISingleton<UIManager>.Instance.disableKeydown = true;
      flowchart.ExecuteBlock(blockName);
   }
   
   public void ExecuteBlockByTime(int index, float time)
   {
      // The delay runs in scaled time, so with Time.timeScale at 0 the block never starts.
      StartCoroutine(DelayExecuteBlock(index, time));
   }

   private IEnumerator DelayExecuteBlock(int index, float time)
   {
      yield return new WaitForSeconds(time);
      
      ExecuteBlock(index);
   }

   public void FinishBlock(int index)
   {
      Debug.Log($"FinishBlock:{index}");
      
      // Every index releases the locks; only 1 and 2 also persist a flag, and other indices such
      // as 10 only unlock and resume enemies.
      Singleton<PlayerManager>.Instance.IgnoreMovement = false;
      CameraManager.instance.IsStopFollow = false;
      UISingleton<UIManager>.Instance.disableKeydown = false;
      
      if (index == 1)
      {
         AppData.saveData.isGuideFinish1 = true;
         AppData.SaveData();
         
         // Starts the level and shows key prompts, then fades the guide mask over 3 s and
         // deactivates it only once the fade completes.
         UISingleton<GameManager>.Instance.mapLevelManager.StartLevel();
         UISingleton<GameManager>.Instance.uiKeyPrompt.Show();
         
         UISingleton<GameManager>.Instance.GuideMask.DOFade(0, 3).OnComplete(() =>
         {
            UISingleton<GameManager>.Instance.GuideMask.gameObject.SetActive(false);
         });
      }
      else if (index == 2)
      {
         layerMain.SetActive(true);
         AppData.saveData.isGuideFinish2 = true;
         AppData.SaveData();
      }
      
      ScenePlayerData.isStopAllEnemy = false;
   }

   public void RestoreCamera()
   {
      CameraManager.instance.IsStopFollow = false;
   }

   /// <summary>
   /// Drops one sword hilt plus six materials (ids 0, 5, 10, 15, 20, 25), seven objects in all,
   /// from this manager's own transform.
   /// </summary>
   public void GiveFiveMaterails()
   {
      List<GameObject> itemDrops = new List<GameObject>();

      var handle = WeaponFactory.CreateSwordHilt(15, 0.8f);
      GameObject go = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Item_Drop_Prop);
      go.transform.parent = UISingleton<VillageManager>.Instance.dropLayer;
      go.GetComponent<ItemDrop>().SetItemData(handle, EffectType.Item_Drop_Prop);
      // Unlike the materials, the hilt is not added to unPickItems.
      itemDrops.Add(go);

      List<int> materialIds = new List<int>{0, 5, 10, 15, 20, 25};
      for (int i = 0; i < materialIds.Count; i++)
      {
         var id = materialIds[i];
         var data = Singleton<DataSource>.Instance.materialsDatabase.GetData(id);
         data.ItemType = BagItemType.Materail;
         // The material's effect is chosen by its quality, and it passes EffectType.None to
         // SetItemData, whereas the hilt passes Item_Drop_Prop.
         var effectType = AppData.GetDropEffectType(data.GetQualityType());
         go = UISingleton<EffectPool>.Instance.SpawnEffect(effectType);
         go.transform.parent = UISingleton<VillageManager>.Instance.dropLayer;
         go.GetComponent<ItemDrop>().SetItemData(data, EffectType.None);
         itemDrops.Add(go);
         UISingleton<VillageManager>.Instance?.unPickItems.Add(go);
      }
      
      DropGroupManager.DoDrop(transform, itemDrops, 0.8f);
   }
   
   public void GiveOneWeapon()
   {
      StartCoroutine(GiveOneWeaponHandle());
   }

   /// <summary>
   /// Every wait is realtime and every later tween uses SetUpdate(true), so the sequence runs under
   /// a reduced or zero timeScale. Timeline: 3 s hover, 0.3 s flight to the player, 0.5 s, panel
   /// opens and weapon is added, 0.1 s, 0.3 s flight to the bag slot, 2 s, pop-in, 1.5 s, close all
   /// UI.
   /// </summary>
   public IEnumerator GiveOneWeaponHandle()
   {
      var effect3 = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic7_1, 0.25f);
      effect3.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
      effect3.transform.position = Singleton<PlayerManager>.Instance.transform.position + new Vector3(1, 0, 0);
      
      var effect2 = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Magic7_0);
      effect2.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
      effect2.transform.localScale = Vector3.one * 0.5f;
      effect2.transform.position = Singleton<PlayerManager>.Instance.transform.position + new Vector3(1, 0.3f, 0);

      // Switched to unscaled time to match the realtime waits; it is set back to AnimatePhysics
      // before the effect returns to the pool.
      effect2.transform.Find("Effect").GetComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;

      var sr = effect2.transform.Find("Effect").GetComponent<SpriteRenderer>();
      // Draws the effect on the UI layer so it appears over the opened panel; it is restored to
      // "Character" before pooling so the pooled effect is back in its usual state.
      sr.sortingLayerName = "UI";
      sr.sortingOrder = 1;
      
      // An endless yoyo bob of 0.1 units that continues until DOTween.Kill on the transform.
      effect2.transform.DOLocalMoveY(effect2.transform.localPosition.y + 0.1f, 0.3f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
      
      yield return new WaitForSecondsRealtime(3);
      // Flies to the player while scaling from 0.5 to 1 and spinning 540 degrees, all in 0.3 s.
      effect2.transform.DOMove(Singleton<PlayerManager>.Instance.transform.position, 0.3f).SetEase(Ease.Linear).SetUpdate(true);
      effect2.transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.3f).SetEase(Ease.OutQuad).SetUpdate(true);
      effect2.transform.DORotate(new Vector3(0, 0, 540), 0.3f).SetEase(Ease.OutQuad).SetUpdate(true);
      yield return new WaitForSecondsRealtime(0.5f);
      
      //最重要的一定先打开神器面板，不然直接加入背包，背包会自动将它隐藏
      UISingleton<UIManager>.Instance.OpenUI(UISingleton<UICharacter>.Instance.gameObject);
      
      // Fixed starter weapon: hilt arguments 30 and 1.8f, shape 0, price 0, and one orange
      // AttackCount affix with bonus 2.
      var handle = WeaponFactory.CreateSwordHilt(30, 1.8f);
      handle.ShapeId = 0;
      var weapon = WeaponFactory.CreateTempWeapon(handle);
      weapon.Price = 0;
      var affix = new WeaponAffixes();
      affix.Type = WeaponAffixesType.AttackCount;
      affix.Bonus = 2;
      affix.Quality = QualityType.Orange;
      weapon.Affixes.Add(affix);

      BagItem item = PlayerBagGrid.Instance.AddItem(weapon);
      // The bag entry stays hidden until the effect has flown onto it.
      item.gameObject.SetActive(false);
      
      DOTween.Kill(effect2.transform);
      yield return new WaitForSecondsRealtime(0.1f);
      // Targets 0.298 units above the bag item's position.
      effect2.transform.DOMove(item.transform.position + new Vector3(0, 0.298f, 0), 0.3f).SetEase(Ease.Linear).SetUpdate(true);
      
      yield return new WaitForSecondsRealtime(2);
      
      sr.sortingLayerName = "Character";
      sr.sortingOrder = 1;
      effect2.transform.Find("Effect").GetComponent<Animator>().updateMode = AnimatorUpdateMode.AnimatePhysics;
      DOTween.Kill(effect2);
      UISingleton<EffectPool>.Instance.ReturnToPool(effect2, EffectType.Magic7_0);
      
      item.gameObject.SetActive(true);
      item.transform.localScale = Vector3.one * 0.6f;
      // Pops from 0.6 to 1.2 over 0.3 s, then after a 0.3 s delay settles to 1 over 0.2 s; the
      // sound plays when the second step is queued.
      item.transform.DOScale(1.2f, 0.3f).SetEase(Ease.OutQuad).SetUpdate(true).OnComplete(() =>
      {
         item.transform.DOScale(1f, 0.2f).SetEase(Ease.OutQuad).SetDelay(0.3f).SetUpdate(true);
         AudioManager.Instance.PlaySound(AudioHash.Give_Weapon, 1, 1);
      });
      
      yield return new WaitForSecondsRealtime(1.5f);
      
      UISingleton<UIManager>.Instance.CloseAllUI();
   }

   public void CreateBoss()
   {
      UISingleton<GameManager>.Instance.GuidePrompt.SetActive(true);
      // A 0.01 s fade makes the mask opaque almost at once, even when timeScale is 0.
      UISingleton<GameManager>.Instance.GuideMask.DOFade(1, 0.01f).SetUpdate(true);
      CameraManager.instance.IsStopFollow = false;
      ScenePlayerData.isStopAllEnemy = true;

      // Index [0] requires at least one BirthPos tag point on the building tilemap.
      Vector3 pos = UISingleton<GameManager>.Instance.mapManager.mapCreate.GetTilemapTagPoints(
            UISingleton<GameManager>.Instance.mapManager.buildingTagTileMap, NavigationTags.BirthPos)[0]
         .worldPosition;

      float radius = 2;
      // Normalizing puts the point on the radius-2 circle rather than inside it, e.g. (0.6, 0.8)
      // becomes (1.2, 1.6).
      Vector2 randomCircle = UnityEngine.Random.insideUnitCircle.normalized * radius;
      Vector3 bornPos = pos + new Vector3(randomCircle.x, randomCircle.y, 0);

      PlayerManager playerManager = Singleton<PlayerManager>.Instance;
      Transform playerTr = playerManager.transform;
      // Running tweens on the transform and rigidbody are killed first so none of them pulls the
      // player away from bornPos after the teleport.
      playerTr.DOKill();

      if (playerManager.rb != null)
      {
         playerManager.rb.DOKill();
         playerManager.rb.velocity = Vector2.zero;
         playerManager.rb.position = bornPos;
      }

      playerTr.position = bornPos;
      playerManager.StopHeroMove();
      StartCoroutine(CreateBossEx(pos));
      
      // Runs immediately, so the fire ring centres on the player's new position.
      PlaceArea();
   }

   /// <summary>
   /// Uses scaled waits: 1 s of prompt, a 0.3 s fade, then 1 s more before the boss spawns at the
   /// birth point itself rather than at the player.
   /// </summary>
   private IEnumerator CreateBossEx(Vector3 pos)
   {
      //显示一秒
      yield return new WaitForSeconds(1);
      UISingleton<GameManager>.Instance.GuidePrompt.GetComponent<Image>()
         .DOFade(0, 0.3f);
      yield return new WaitForSeconds(0.3f);
      UISingleton<GameManager>.Instance.GuidePrompt.SetActive(false);
      
      yield return new WaitForSeconds(1f);
      CameraManager.instance.IsStopFollow = true;
      EnemyBoss1000 boss = (EnemyBoss1000)EnemyCreate.CreateEnemy(1000, pos, 1);
      boss.isGuideBoss = true;
      curBoss = boss.gameObject;
      boss.animator.SetBool("IsMoving", false);
      boss.animator.SetTrigger("Cast");
      
      //展示boss
      Camera cam = Camera.main;
      Vector3 end = boss.transform.position;
      // Keeps the camera's own z so the pan changes only x and y.
      end.z = cam.transform.position.z;
      cam.transform.DOMove(end, 1.5f).SetEase(Ease.OutQuad).SetUpdate(true);
   }

   public void StartBossShow()
   {
      isBossShowing = true;
      ScenePlayerData.isStopAllEnemy = true;
      // Slows the game to 0.8; nothing in this class restores timeScale.
      Time.timeScale = 0.8f;
      // offsetR equals radius, so the four spawn points are the corners of a square centred on the
      // player; with radius 5 they sit at (±5, ±5).
      float radius = AppData.GetScreenHeight() / 2;
      float screenSizeRadius = radius;
      float offsetR = screenSizeRadius;
      Vector2 direction = UnityEngine.Random.insideUnitCircle.normalized * screenSizeRadius +
                        UnityEngine.Random.insideUnitCircle * 0.3f;
      
      Vector3 nowEndPos = Singleton<PlayerManager>.Instance.transform.position + new Vector3(direction.x, direction.y, 0);

      Vector3 center = Singleton<PlayerManager>.Instance.transform.position;
      // 计算四个位置
      Vector3 leftPos = center + new Vector3(-offsetR, radius, 0); // 左
      Vector3 rightPos = center + new Vector3(offsetR, radius, 0); // 右
      Vector3 leftBottomPos = center + new Vector3(-offsetR, -radius, 0); // 左下
      Vector3 rightBottomPos = center + new Vector3(offsetR, -radius, 0); // 右下
   
      curBoss.SetActive(false);
      
      // Index sets the delay, so bosses appear clockwise from top-left at 0, 1, 2 and 3 s.
      List<Vector3> poses = new List<Vector3> { leftPos, rightPos, rightBottomPos, leftBottomPos };
      for (int i = 0; i < poses.Count; i++)
      {
         StartCoroutine(PlayBossAnimation(poses[i], i));
      }
   }
   
   private IEnumerator PlayBossAnimation(Vector3 pos, int index)
   {
      float perTime = 1F;
      float duration = index * perTime;
      yield return new WaitForSeconds(duration);
      
      // Spawned far off the map with auto skills off, then teleported 0.1 s later.
      EnemyBoss1000 boss = (EnemyBoss1000)EnemyCreate.CreateEnemy(1000, new Vector3(-10000, -1000, 0), 1);
      boss.isAutoCastSkill = false;
      yield return new WaitForSeconds(0.1f);
      boss.CastTeleportToPos(pos);
      
      //摄像头移动
      Camera cam = Camera.main;
      Vector3 end = boss.transform.position;
      end.z = cam.transform.position.z;
      cam.transform.DOMove(end, 0.3f).SetEase(Ease.OutQuad).SetUpdate(true);
      
      // Only the last boss pans the camera back, and only after that pan does it restore follow,
      // resume enemies and zoom out by 1.3 times.
      if (index == 3)
      {
         yield return new WaitForSeconds(0.7f);
         //摄像头移动
         Vector3 back = Singleton<PlayerManager>.Instance.transform.position;
         back.z = cam.transform.position.z;
         cam.transform.DOMove(back, 0.3f).SetEase(Ease.OutQuad).SetUpdate(true).OnComplete(() =>
         {
            CameraManager.instance.IsStopFollow = false;
            ScenePlayerData.isStopAllEnemy = false;
            var size = Camera.main.orthographicSize;
            Camera.main.DOOrthoSize(size * 1.3f, 0.6f);
         });
      }
      
      
      // Subtracting duration aligns the attacks: each boss waits duration + 0.1 + (3.3 −
      // duration), so all four start DelayAttack1 3.4 s after StartBossShow.
      yield return new WaitForSeconds(3 * perTime + 0.3f - duration);
      StartCoroutine(boss.DelayAttack1());
   }


   public void CloseSayDialog()
   {
      // Index 10 matches neither branch of FinishBlock, so it only unlocks input and camera and
      // resumes enemies.
      SayDialog.GetSayDialog().Stop();
      FinishBlock(10);
   }

   public void AddWishlist()
   {
      SteamAddToWhishlist.AddToWishlistStatic();
      SayDialog.GetSayDialog().Stop();
      FinishBlock(10);
   }
   
   public void SetLanuge(string language)
   {
      localization.SetActiveLanguage(language);
      Debug.Log("Fungus当前激活的语言是: " + localization.ActiveLanguage + " " + language);
   }

   /// <summary>
   /// Rings the player with fire effects at the full screen height, twice the boss square's
   /// half-side. With radius 5 the circumference is 31.42; divided by 0.3 and floored this gives
   /// 104 effects. Because of the floor, the actual gap is slightly over 0.3.
   /// </summary>
   private void PlaceArea()
   {
      Vector2 center = Singleton<PlayerManager>.Instance.transform.position;
      float radius = AppData.GetScreenHeight();  // 圆半径
      float spacing = 0.3f; // 相邻 sprite 的间距

// 计算圆周长
      float circumference = 2 * Mathf.PI * radius;

// 根据周长和间距，计算要放置的 sprite 数量
      int sprites = Mathf.FloorToInt(circumference / spacing);

      for (int i = 0; i < sprites; i++)
      {
         // 计算该 sprite 在圆周上的角度
         float angle = (i / (float)sprites) * Mathf.PI * 2;

         // 计算该 sprite 的位置
         float x = center.x + Mathf.Cos(angle) * radius;
         float y = center.y + Mathf.Sin(angle) * radius;

         GameObject go = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Range_Fire);
         go.transform.parent = UISingleton<GameManager>.Instance.enemyLayer;
         go.transform.position = new Vector3(x, y, 0);
      }
   }
}
