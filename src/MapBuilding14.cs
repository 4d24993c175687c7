/*
 * Turns this building into a boss altar that, when applied, plays a summoning cutscene and rings
 * itself with an arc of fire. ShowBoss saves and then freezes the enemies, the player and camera
 * follow. It pans and shakes the camera, sinks the building and bones, spawns the boss just below
 * the building, hides the building and restores the saved flags. PlaceArea spreads pooled fire
 * effects along an arc from GetPointsOnArc and keeps them in rangeFires until ClearRangeFires
 * returns them. Awake and the player trigger register the building in ScenePlayerData as the scene
 * exit.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class MapBuilding14 : MapBuildingBase
{
	[SerializeField]
	private GameObject boneLeft;

	[SerializeField]
	private GameObject boneRight;

	[SerializeField]
	private GameObject building;

	[SerializeField]
	private GameObject bonesHeap;

	[SerializeField]
	private GameObject tanHaoPrefab;

	public Material matDead;

	/// <summary>
	/// Set for the whole cutscene, so a ShowBoss call made while one is already running does
	/// nothing.
	/// </summary>
	private bool isSummonSequenceRunning;

	/// <summary>
	/// Fire effects spawned by PlaceArea, held here until ClearRangeFires hands them back to the
	/// pool.
	/// </summary>
	private List<GameObject> rangeFires = new List<GameObject>();

	private void Awake()
	{
		// Registers this building as the scene exit in Awake, ahead of any Start, so the player
		// trigger can later point the teleport indicator at it.
		ScenePlayerData.exitBuilding = base.gameObject;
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
		AudioManager.Instance.PlaySound(AudioHash.Building_F);
		StartCoroutine(ShowBoss());
		PlaceArea();
	}

	private void HideBone(GameObject bone, float duration)
	{
		bone.transform.DOLocalMoveY(-2f, duration);
	}

	private void ShowTanHao()
	{
		// The marker pops in over 0.3 s, pulses six times for 0.4 s each between 0.8x and 1.2x of
		// this scale, then shrinks for 0.2 s, which is about 2.9 s before the callback destroys
		// it.
		Vector3 vector = Vector3.one * 3f;
		GameObject tanhao = UnityEngine.Object.Instantiate(tanHaoPrefab, UISingleton<GameManager>.Instance.effectLayer);
		tanhao.transform.position = base.transform.position + new Vector3(0f, 0.7f, 0f);
		tanhao.transform.localScale = Vector3.zero;
		Sequence s = DOTween.Sequence();
		s.Append(tanhao.transform.DOScale(vector, 0.1f).SetEase(Ease.OutCirc));
		s.Append(tanhao.transform.DOScale(vector * 1.2f, 0.2f).SetEase(Ease.InQuad));
		for (int i = 0; i < 6; i++)
		{
			s.Append(tanhao.transform.DOScale(vector * 0.8f, 0.2f).SetEase(Ease.OutQuad));
			s.Append(tanhao.transform.DOScale(vector * 1.2f, 0.2f).SetEase(Ease.InQuad));
		}
		s.Append(tanhao.transform.DOScale(Vector3.zero, 0.2f).SetEase(Ease.InBack));
		// Linking the sequence to the marker kills the tweens if the marker is destroyed first, so
		// they never touch a destroyed transform.
		s.SetTarget(tanhao).SetLink(tanhao);
		s.AppendCallback(delegate
		{
			UnityEngine.Object.Destroy(tanhao);
		});
	}

	private IEnumerator ShowBoss()
	{
		if (!isSummonSequenceRunning)
		{
			isSummonSequenceRunning = true;
			// The current freeze flags are saved so the finally block puts back whatever state
			// held before, instead of forcing them off.
			bool prevStopAllEnemy = ScenePlayerData.isStopAllEnemy;
			bool prevIgnoreMovement = Singleton<PlayerManager>.Instance.IgnoreMovement;
			bool prevCameraStopFollow = CameraManager.instance.IsStopFollow;
			ShowTanHao();
			Vector3 bossPoint = base.transform.position + new Vector3(0f, -0.3f, 0f);
			ScenePlayerData.isStopAllEnemy = true;
			Singleton<PlayerManager>.Instance.IgnoreMovement = true;
			Singleton<PlayerManager>.Instance.rb.velocity = Vector2.zero;
			Singleton<PlayerManager>.Instance.Character.SetSpeed(0f);
			CameraManager.instance.IsStopFollow = true;
			try
			{
				// The camera pans in 0.3 s to one unit above the boss point, keeping its own z,
				// then shakes for 3 s while the rest of the sequence runs.
				Camera.main.transform.DOMove(new Vector3(bossPoint.x, bossPoint.y + 1f, Camera.main.transform.position.z), 0.3f).SetEase(Ease.OutCubic).OnComplete(delegate
				{
					Camera.main.DOShakePosition(3f, 0.15f);
				});
				building.transform.DOLocalMoveY(-0.65f, 2f);
				// Timeline: the building sinks over 2 s, both bones start a 1 s drop at 1 s, and
				// the boss appears at 2 s.
				yield return new WaitForSeconds(1f);
				boneLeft.transform.DOLocalMoveY(-2f, 1f);
				boneRight.transform.DOLocalMoveY(-2f, 1f);
				yield return new WaitForSeconds(1f);
				ScenePlayerData.curBossPoint = EnemyCreate.CreateEnemy(1001, bossPoint, 1f).transform.position;
				// Deactivating this object stops its coroutines, but this runs after the last
				// yield, so the rest of the block and the finally block still complete in this
				// frame.
				base.gameObject.SetActive(false);
				UISingleton<MapLevelEventTips>.Instance?.Hide();
			}
			finally
			{
				// The player's velocity and speed are zeroed again, so no motion from before the
				// freeze carries on once movement is re-enabled.
				CameraManager.instance.IsStopFollow = prevCameraStopFollow;
				Singleton<PlayerManager>.Instance.IgnoreMovement = prevIgnoreMovement;
				Singleton<PlayerManager>.Instance.rb.velocity = Vector2.zero;
				Singleton<PlayerManager>.Instance.Character.SetSpeed(0f);
				ScenePlayerData.isStopAllEnemy = prevStopAllEnemy;
				isSummonSequenceRunning = false;
			}
		}
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.CompareTag("Player"))
		{
			// Only the first player contact in a scene adds the teleport indicator and updates the
			// task panel; later contacts just hide the event tip.
			if (!ScenePlayerData.isFindExitBuilding)
			{
				ScenePlayerData.isFindExitBuilding = true;
				UISingleton<GameManager>.Instance.targetIndicatorManager.AddIndicatorTeleport(ScenePlayerData.exitBuilding.transform);
				UISingleton<UITask>.Instance.SetContnt("召唤并击败 BOSS");
				UISingleton<UITask>.Instance.SetFinish(true);
			}
			UISingleton<MapLevelEventTips>.Instance?.Hide();
		}
	}

	private void PlaceArea()
	{
		// Despite its name, this value is the arc radius: 1.2 times half the screen width as
		// AppData reports it.
		float angle = AppData.GetScreenWidth() * 1.2f / 2f;
		// The arc starts at -195 degrees and sweeps 210 degrees counter-clockwise to 15 degrees,
		// with points about 0.3 units apart.
		List<Vector2> pointsOnArc = GetPointsOnArc(base.transform.position, angle, -195f, 210f, 0.3f);
		for (int i = 0; i < pointsOnArc.Count; i++)
		{
			GameObject gameObject = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Range_Fire);
			gameObject.transform.parent = UISingleton<GameManager>.Instance.enemyLayer;
			gameObject.transform.position = pointsOnArc[i];
			rangeFires.Add(gameObject);
		}
	}

	public void ClearRangeFires()
	{
		foreach (GameObject rangeFire in rangeFires)
		{
			// Colliders are turned off before the effects return to the pool so idle pooled fires
			// cannot trigger, and clearing the list makes a second call do nothing.
			rangeFire.GetComponent<Collider2D>().enabled = false;
			UISingleton<EffectPool>.Instance.ReturnToPool(rangeFire, EffectType.Range_Fire);
		}
		rangeFires.Clear();
	}

	public List<Vector2> GetPointsOnArc(Vector2 center, float radius, float startAngle, float angleRange, float distanceBetweenPoints)
	{
		List<Vector2> list = new List<Vector2>();
		// The point count is the arc length divided by the spacing, rounded up: for radius 6 and
		// 210 degrees, 3.665 rad * 6 / 0.3 = 73.3, giving 74 points.
		int pointCount = Mathf.CeilToInt(Mathf.Abs(angleRange) * Mathf.Deg2Rad * radius / distanceBetweenPoints);
		// Forcing at least two points places both arc ends and keeps the divisor below from being
		// zero; a zero radius gives two points at the center.
		if (pointCount <= 1)
		{
			pointCount = 2;
		}
		// The sweep is split into pointCount - 1 gaps so the last point lands exactly on
		// startAngle + angleRange, for example 210 / 73, about 2.88 degrees per step.
		float stepAngle = angleRange / (pointCount - 1);
		for (int i = 0; i < pointCount; i++)
		{
			float f = (startAngle + i * stepAngle) * Mathf.Deg2Rad;
			float x = center.x + radius * Mathf.Cos(f);
			float y = center.y + radius * Mathf.Sin(f);
			list.Add(new Vector2(x, y));
		}
		return list;
	}
}
