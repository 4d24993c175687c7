/*
 * A hazard shrine that hurts the player in exchange for a reward. Each apply deals damage that
 * grows with curUseTimes, drops one random prop that jumps out of the building, and refreshes the
 * description, which shows the damage the next use will deal.
 */
using DG.Tweening;
using UnityEngine;

public class MapBuilding6 : MapBuildingBase
{
	[SerializeField]
	private SpriteRenderer sprLight;

	[SerializeField]
	private int curUseTimes;

	public override void Start()
	{
		base.Start();
	}

	protected override string BuildingDescEx(string content)
	{
		content = content + "\n <color=red>-" + GetCurDamage() + "HP</color>";
		return content;
	}

	protected override void OnApply()
	{
		base.OnApply();
		sprLight.gameObject.SetActive(value: false);
		AudioManager.Instance.PlaySound(AudioHash.MapBuilding6);
		DamageResult damageResult = default(DamageResult);
		damageResult.Damage = GetCurDamage();
		damageResult.IsCritical = false;
		// Requests one random prop and takes it.
		PropData propData = Singleton<DataSource>.Instance.propsDatabase.GetrPropsRandomN(1)[0];
		GameObject obj = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Item_Drop_Prop);
		obj.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
		obj.transform.position = base.transform.position;
		ItemDrop itemDrop = obj.GetComponent<ItemDrop>();
		itemDrop.SetItemData(propData, EffectType.Item_Drop_Prop);
		float jumpDistance = Random.Range(0.3f, 0.6f);
		float jumpDuration = Random.Range(0.3f, 0.8f);
		Vector2 direction = Random.insideUnitCircle.normalized;
		Vector3 landPos = base.transform.position + (Vector3)(direction * jumpDistance);
		Sequence sequence = DOTween.Sequence();
		// Updating independently of Time.timeScale lets the jump play even while the game is
		// paused.
		sequence.SetUpdate(true);
		sequence.Append(obj.transform.DOJump(landPos, 1.2f, 1, jumpDuration).SetEase(Ease.OutQuad));
		// curUseTimes rises only after the damage is dealt, so this use costs the value the
		// description showed.
		Singleton<PlayerManager>.Instance.TakeDamage(damageResult);
		curUseTimes++;
		UpdateDes();
	}

	/// <summary>
	/// Damage by use count is 10, 15, 25, then 50: the third use (curUseTimes 2) costs 25, and
	/// every use from the fourth on costs 50.
	/// </summary>
	private int GetCurDamage()
	{
		int[] array = new int[5] { 10, 15, 25, 50, 50 };
		int result = 50;
		if (curUseTimes < array.Length)
		{
			result = array[curUseTimes];
		}
		return result;
	}
}
