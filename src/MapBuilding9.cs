using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MapBuilding9 : MapBuildingBase
{
	[UnityEngine.SerializeField]
	private GameObject arrowBase;

	[UnityEngine.SerializeField]
	private Image circleBar;

	[UnityEngine.SerializeField]
	private Animator animator;

	[UnityEngine.SerializeField]
	private AudioSource audioSource;

	private float duration;

	private float attackInteval;

	private float useTimeCount;

	private float attackTimeCount;

	private bool isOpen;

	public override void Start()
	{
		base.Start();
		// ExtraValue1 is how long the ballista stays active in seconds, and ExtraValue2 is the
		// delay between shots.
		BuildingData data = Singleton<DataSource>.Instance.buildingsDatabase.GetData(buildingId);
		duration = data.ExtraValue1;
		attackInteval = data.ExtraValue2;
	}

	protected override void OnHeroIn()
	{
		base.OnHeroIn();
		audioSource.Play();
	}

	public override void OnHeroOut()
	{
		base.OnHeroOut();
		audioSource.Stop();
	}

	/// <summary>
	/// The base use count is spent here, on activation; OnUpdate only closes the ballista once the
	/// active duration runs out.
	/// </summary>
	protected override void OnApply()
	{
		base.OnApply();
		animator.SetBool("active", true);
		isOpen = true;
		arrowBase.SetActive(true);
	}

	/// <summary>
	/// While open, fires at the nearest enemy within 3.5 units each interval, then closes after the
	/// duration.
	/// </summary>
	protected override void OnUpdate()
	{
		if (!isOpen)
		{
			return;
		}
		attackTimeCount -= Time.deltaTime;
		if (attackTimeCount <= 0f)
		{
			List<EnemyHurtCollision> nearestEnemy = EnemyFinder.GetNearestEnemy(base.transform.position, 3.5f, 1, null);
			if (nearestEnemy.Count == 0)
			{
				// This return also skips the duration count, so the duration only runs down while
				// targets are in range or the shot timer is still cooling down.
				return;
			}
			animator.SetTrigger("attack");
			Vector3 direction = nearestEnemy[0].enemyManager.Center.position - base.transform.position;
			// The extra 90 degrees turns the sprite, which points up, toward the target. A target
			// straight to the right gives 0 + 90 = 90 degrees.
			float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 90f;
			arrowBase.transform.DORotate(new Vector3(0f, 0f, angle), 0.3f);
			GameObject gameObject = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Arrow_Fire, 0.3f);
			gameObject.GetComponent<BallistaArrowCollision>().buildingData = Singleton<DataSource>.Instance.buildingsDatabase.GetData(buildingId);
			gameObject.transform.parent = UISingleton<GameManager>.Instance.enemyLayer;
			gameObject.transform.position = base.transform.position + new Vector3(0f, 0.13f, 0f);
			gameObject.transform.rotation = Quaternion.Euler(0f, 0f, angle);
			// The arrow always travels 3.5 units, the search radius, whatever the enemy's actual
			// distance.
			Vector3 endValue = gameObject.transform.position + direction.normalized * 3.5f;
			gameObject.transform.DOMove(endValue, 0.3f).SetEase(Ease.Linear);
			attackTimeCount = attackInteval;
			AudioManager.Instance.PlaySound(AudioHash.Arrow_Fire, 1f, 1f);
		}
		useTimeCount += Time.deltaTime;
		if (useTimeCount >= duration)
		{
			animator.SetBool("active", false);
			isOpen = false;
			arrowBase.SetActive(false);
		}
	}
}
