/*
 * Runs a mine cart building: Show places it, slides the cart in along its track and, when the
 * slide ends, pushes back nearby enemies that can be knocked back. Applying the building opens the
 * temporary mine cart bag UI, which is bound to this cart. The notice icon is redrawn on start, on
 * every input mode change, when the hero enters or leaves, and on Show. It is hidden while the
 * building is unavailable, shows an input prompt while the player is in range, and shows an accept
 * icon otherwise. TransportToVillage ends the building's use: it marks it unavailable, removes its
 * indicator, then slides and fades the cart before destroying the object.
 */
using DG.Tweening;
using UnityEngine;

public class MapBuilding0 : MapBuildingBase
{
   [SerializeField]
   private SpriteRenderer cart;
   [SerializeField]
   private SpriteRenderer track;

   public bool isCreateByTalent;
   private TempMineCartBagGrid tempMineCartBagGrid;
   private const float ArrivalDuration = 1f;
   private const float ImpactRadius = 1.2f; // 召唤矿车的敌人推开半径
   private bool playerInRange;

   public override void Start()
   {
      base.Start();

      // Subscribed here and removed in OnDestroy, so a destroyed building stops receiving input
      // mode events.
      InputModeState.OnChanged += OnNoticeInputModeChanged;
      RefreshNoticeIcon(true);
   }

   protected override void OnDestroy()
   {
      InputModeState.OnChanged -= OnNoticeInputModeChanged;
      base.OnDestroy();
   }

   private void OnNoticeInputModeChanged(InputMode inputMode)
   {
      RefreshNoticeIcon(true);
   }

   private void RefreshNoticeIcon(bool force = false)
   {
      if (chatIcon == null)
      {
         return;
      }

      if (!isAvailable)
      {
         chatIcon.SetActive(false);
         return;
      }

      chatIcon.SetActive(true);

      SpriteRenderer renderer = chatIcon.GetComponent<SpriteRenderer>();
      if (playerInRange)
      {
         // Gamepad input uses prompt sprite index 1, and any other input mode uses index 0.
         if (InputModeState.Current == InputMode.Gamepad)
            renderer.sprite = PlayerManager.Instance.chatIconSprites[1];
         else
            renderer.sprite = PlayerManager.Instance.chatIconSprites[0];
      }
      else
      {
         renderer.sprite = UIManager.Instance.ispCanAccept;
      }
   }

   protected override void OnHeroIn()
   {
      playerInRange = true;
      base.OnHeroIn();
      RefreshNoticeIcon(true);
   }

   public override void OnHeroOut()
   {
      playerInRange = false;
      base.OnHeroOut();
      RefreshNoticeIcon(true);
   }

   public void Show(Vector3 pos, bool strongImpact = false)
   {
      gameObject.SetActive(true);
      transform.position = pos;

      // The cart starts 0.35 to the left and slides to 0 over one second; the knockback runs only
      // in the tween's completion callback.
      cart.transform.localPosition = new Vector3(-0.35f, 0, 0);
      cart.transform.DOLocalMoveX(0, 1f).OnComplete(() => {
         PlayArrivalImpact(strongImpact);
      });

      AudioManager.Instance.PlaySound(AudioHash.MapBuilding0, 1f, 1f);
      RefreshNoticeIcon(true);
   }

   private static void KnockbackNearbyEnemies(Vector3 cartPos, float force)
   {
      // Walks the shared enemy list backward and skips null or dead enemies, bosses, enemies that
      // can't be knocked back, and ids 8, 1002 and 1003.
      for (int i = ScenePlayerData.enemies.Count - 1; i >= 0; i--)
      {
         EnemyManager enemy = ScenePlayerData.enemies[i];
         if (enemy == null || !enemy.IsAlive) continue;

         EnemyData data = enemy.EnemyStats.enemyData;
         if (data.IsBoss || !data.IsCanKnock || data.Id == 8 || data.Id == 1002 || data.Id == 1003) continue;

         Vector3 diffVector = enemy.transform.position - cartPos;
         // Squared distances are compared, so no square root is needed: an enemy 1.0 away (1.0) is
         // pushed, and one 1.3 away (1.69) is not.
         if (diffVector.sqrMagnitude > 1.44f) continue; // 1.2 * 1.2

         enemy.StartCoroutine(enemy.KnockBackByForce(cartPos, force));
      }
   }

   private void PlayArrivalImpact(bool strongImpact)
   {
      float force = strongImpact ? 0.38f : 0.3f;

      KnockbackNearbyEnemies(transform.position, force);
   }

   protected override void OnApply()
   {
      // The bag grid is created on the first apply and reused afterwards, so later applies show
      // the same grid for this cart.
      if (tempMineCartBagGrid == null)
      {
         tempMineCartBagGrid = UITempMineCart.Instance.CreateTempMineCart().GetComponent<TempMineCartBagGrid>();
         tempMineCartBagGrid.mapBuilding0 = this;
         tempMineCartBagGrid.gameObject.SetActive(true);
      }

      UITempMineCart.Instance.curMineCarGrid = tempMineCartBagGrid;
      UIManager.Instance.OpenUI(UITempMineCart.Instance.gameObject);
   }

   public void TransportToVillage()
   {
      AudioManager.Instance.PlaySound(AudioHash.Map_Building_Use, 1f, 1f);
      isAvailable = false;
      usageTimes++;
      // Calling OnHeroOut clears playerInRange and redraws the icon, which is now hidden because
      // isAvailable was set false just above.
      OnHeroOut();

      GameManager.Instance.targetIndicatorManager.RemoveIndicator(transform);
      cart.transform.DOLocalMoveX(0.35f, 1f);
      cart.DOFade(0, 1f).OnComplete(() => 
      {
         track.DOFade(0, 0.3f);
         Destroy(gameObject);
      });
   }

}
