/*
 * A forge that rewards the player for staying inside its range. Each OnUpdate adds frame time to
 * startTime, and also to currentProgress while the player is inside the trigger. Every totalTime
 * seconds of presence resets progress, bumps loopTimes and opens the forge stats UI with a sword
 * from GenerateTakeSword, whose bounds grow with startTime and may get a luck bonus. Applying the
 * building instead opens the same UI with a weaker sword from GenerateFailSword, flagged as a
 * temporary exit.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class MapBuilding15 : MapBuildingBase
{
	[SerializeField]
	private SpriteRenderer buildinglight;

	private int loopTimes;

	private float totalTime = 45f;

	private float currentProgress;

	/// <summary>
	/// Grows on every OnUpdate whether or not the player is inside, so the hidden bonus depends on
	/// total running time and not on presence.
	/// </summary>
	private float startTime;

	private bool isPlayerIn;

	[Header("最小阀值")]
	[SerializeField]
	private float minThreshold = 0.5f;

	[Header("最大阀值")]
	[SerializeField]
	private float maxThreshold = 0.8f;

	[Header("每个隐藏属性值增加多少阈值")]
	[SerializeField]
	private float hiddenPointStep = 0.05f;

	[Header("每多少秒增加1个隐藏属性值")]
	[SerializeField]
	private float hiddenPointGrowthInterval = 30f;

	[Header("每个幸运值增加多少概率产生超限")]
	[SerializeField]
	private float luckProbInc = 0.01f;

	[Header("超限数值")]
	[SerializeField]
	private float luckStatMult = 0.3f;

	private int hiddenPoint;

	private void Awake()
	{
	}

	public override void Start()
	{
		base.Start();
		// The range is shown from the start, at double scale.
		buildingRange.transform.localScale = Vector3.one * 2f;
		buildingRange.gameObject.SetActive(true);
		buildinglight.color = Color.white;
		buildinglight.DOColor(Color.red, 1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		startTime += Time.deltaTime;
		if (isPlayerIn)
		{
			currentProgress += Time.deltaTime;
			if (currentProgress >= totalTime)
			{
				// Progress resets to zero instead of keeping the overshoot, so each sword needs a
				// full totalTime of presence.
				currentProgress = 0f;
				loopTimes++;
				// Passes loopTimes + 1, the number of the cycle that is now starting.
				UISingleton<GameManager>.Instance.uiGiftProgress.SetLoopTimes(loopTimes + 1);
				SwordHiltData swordData = GenerateTakeSword();
				UISingleton<WeaponGiftForgeStats>.Instance.SetSwordData(swordData);
				UISingleton<UIManager>.Instance.OpenUI(UISingleton<WeaponGiftForgeStats>.Instance.gameObject);
			}
			UISingleton<GameManager>.Instance.uiGiftProgress.SetProgress(currentProgress / totalTime);
		}
	}

	protected override void OnApply()
	{
		base.OnApply();
		OnTempExit();
	}

	private void OnTempExit()
	{
		SwordHiltData swordData = GenerateFailSword();
		UISingleton<WeaponGiftForgeStats>.Instance.SetSwordData(swordData, isTempExit: true);
		UISingleton<UIManager>.Instance.OpenUI(UISingleton<WeaponGiftForgeStats>.Instance.gameObject);
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.CompareTag("Player"))
		{
			isPlayerIn = true;
			UISingleton<GameManager>.Instance.uiGiftProgress.UpdateProgresText(isIn: true);
		}
	}

	private void OnTriggerExit2D(Collider2D other)
	{
		if (other.gameObject.CompareTag("Player"))
		{
			isPlayerIn = false;
			// Unity's bool conversion skips the UI call when the manager object no longer exists.
			if ((bool)UISingleton<GameManager>.Instance)
			{
				UISingleton<GameManager>.Instance.uiGiftProgress.UpdateProgresText(isIn: false);
			}
		}
	}

	private SwordHiltData GenerateTakeSword()
	{
		MapLevelStageReward curMaxLevelReward = AppData.GetCurMaxLevelReward();
		// One hidden point is earned per interval: at startTime 95 s with 30 s per point,
		// hiddenPoint is 3, so the multipliers become 0.65 and 0.95.
		hiddenPoint = (int)(startTime / hiddenPointGrowthInterval);
		float lowerMult = minThreshold + hiddenPoint * hiddenPointStep;
		float upperMult = maxThreshold + hiddenPoint * hiddenPointStep;
		// Only the upper multiplier is capped at 1, so from 120 s it stays at 1 while the lower
		// one keeps rising.
		upperMult = Mathf.Min(upperMult, 1f);
		Vector2Int attackRange = curMaxLevelReward.SwordAttackRange;
		attackRange = new Vector2Int((int)(attackRange.x * lowerMult), (int)(attackRange.y * upperMult));
		// Keeps the lower bound at most 90% of the upper: with a base range of 100..200 and
		// multipliers 0.65/0.95 the result is (65, 190), which stays as it is because 171 > 65.
		attackRange.x = Mathf.Min(attackRange.x, (int)(attackRange.y * 0.9f));
		Vector2 intervalRange = curMaxLevelReward.SwordAttackIntervalRange;
		intervalRange = new Vector2(intervalRange.x * lowerMult, intervalRange.y * upperMult);
		intervalRange.x = Mathf.Min(intervalRange.x, intervalRange.y * 0.9f);
		float luckBonus = 0f;
		float statsFinalValue = Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.Luck);
		// The bonus chance is Luck times luckProbInc, so Luck 20 gives 0.2; on success both bounds
		// scale by 1 + luckStatMult, turning (65, 190) into (84, 247).
		if (UnityEngine.Random.Range(0f, 1f) < statsFinalValue * luckProbInc)
		{
			luckBonus = luckStatMult;
		}
		attackRange = new Vector2Int((int)(attackRange.x * (1f + luckBonus)), (int)(attackRange.y * (1f + luckBonus)));
		attackRange.x = Mathf.Min(attackRange.x, attackRange.y);
		// Random.Range with ints excludes the upper bound, so atk is below attackRange.y unless
		// both bounds are equal.
		int atk = UnityEngine.Random.Range(attackRange.x, attackRange.y);
		intervalRange = new Vector2(intervalRange.x * (1f + luckBonus), intervalRange.y * (1f + luckBonus));
		intervalRange.x = Mathf.Min(intervalRange.x, intervalRange.y);
		float attackInterval = UnityEngine.Random.Range(intervalRange.x, intervalRange.y);
		return WeaponFactory.CreateSwordHilt(atk, attackInterval);
	}

	private SwordHiltData GenerateFailSword()
	{
		MapLevelStageReward curMaxLevelReward = AppData.GetCurMaxLevelReward();
		Vector2Int swordAttackRange = curMaxLevelReward.SwordAttackRange;
		Vector2 swordAttackIntervalRange = curMaxLevelReward.SwordAttackIntervalRange;
		// In 99% of rolls both ranges are halved, with integer halving for attack (201 becomes
		// 100).
		if (UnityEngine.Random.Range(0f, 1f) < 0.99f)
		{
			swordAttackRange = new Vector2Int(swordAttackRange.x / 2, swordAttackRange.y / 2);
			swordAttackIntervalRange *= 0.5f;
		}
		int atk = UnityEngine.Random.Range(swordAttackRange.x, swordAttackRange.y);
		float attackInterval = UnityEngine.Random.Range(swordAttackIntervalRange.x, swordAttackIntervalRange.y);
		return WeaponFactory.CreateSwordHilt(atk, attackInterval);
	}
}
