/*
 * An altar that grants one random stat bonus. Start builds a fixed table of affix types and
 * values, all scaled by the building3 talent, and picks one entry. BuildingDescEx shows that
 * entry, and OnApply appends it to ScenePlayerData.altarAttrList, where it stays. With the
 * temporary-attribute talent a second copy is added as well and removed after that many seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AffixesTypeValue
{
	public WeaponAffixesType type;

	public float value;

	public AffixesTypeValue(WeaponAffixesType type, float value)
	{
		this.type = type;
		this.value = value;
	}
}

public class MapBuilding3 : MapBuildingBase
{
	[SerializeField]
	private SpriteRenderer sprLight;

	/// <summary>
	/// A base bonus of 10%, multiplied once in Start by the talent factor.
	/// </summary>
	private float bonus = 0.1f;

	private List<AffixesTypeValue> attrList = new List<AffixesTypeValue>();

	private int index;

	public override void Start()
	{
		base.Start();
		// With building3Bonus 0.5, bonus becomes 0.15 and the crit chance entry becomes 0.05 * 1.5
		// = 0.075.
		bonus *= 1f + TalentManager.talentBonus.building3Bonus;
		attrList = new List<AffixesTypeValue>
		{
			new AffixesTypeValue(WeaponAffixesType.Attack_Ex, bonus),
			new AffixesTypeValue(WeaponAffixesType.Damage, bonus),
			new AffixesTypeValue(WeaponAffixesType.Hp_Ex, bonus),
			new AffixesTypeValue(WeaponAffixesType.Defense_Ex, bonus),
			new AffixesTypeValue(WeaponAffixesType.CritChance, 0.05f * (1f + TalentManager.talentBonus.building3Bonus)),
			new AffixesTypeValue(WeaponAffixesType.CritDamage, bonus),
			new AffixesTypeValue(WeaponAffixesType.MultiAttack, bonus),
			new AffixesTypeValue(WeaponAffixesType.AttackInterval_Ex, bonus),
			new AffixesTypeValue(WeaponAffixesType.CastSpeed, bonus),
			new AffixesTypeValue(WeaponAffixesType.Luck, bonus),
			new AffixesTypeValue(WeaponAffixesType.DodgeChance, 0.02f * (1f + TalentManager.talentBonus.building3Bonus)),
			new AffixesTypeValue(WeaponAffixesType.BlockStrength, 0.02f * (1f + TalentManager.talentBonus.building3Bonus)),
			new AffixesTypeValue(WeaponAffixesType.MoveSpeed, bonus),
			new AffixesTypeValue(WeaponAffixesType.PickupRange, bonus),
			new AffixesTypeValue(WeaponAffixesType.ExpGainRate, bonus),
			new AffixesTypeValue(WeaponAffixesType.GoldGainRate, bonus),
			new AffixesTypeValue(WeaponAffixesType.Penetration, bonus),
			new AffixesTypeValue(WeaponAffixesType.AttackDuration, bonus)
		};
		// Picked once in Start, so the description and the applied bonus always refer to the same
		// entry.
		index = UnityEngine.Random.Range(0, attrList.Count);
	}

	protected override string BuildingDescEx(string content)
	{
		AffixesData data = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(attrList[index].type);
		content = content + "\n<color=green>" + data.Name + AppData.ToPercentString(attrList[index].value) + "</color>";
		return content;
	}

	protected override void OnApply()
	{
		base.OnApply();
		AudioManager.Instance.PlaySound(AudioHash.Building_F);
		sprLight.gameObject.SetActive(value: false);
		ScenePlayerData.altarAttrList.Add(attrList[index]);
		if (TalentManager.talentBonus.building3TempAttr > 0)
		{
			// Runs on the GameManager, so the timed removal does not depend on this building's
			// coroutines.
			UISingleton<GameManager>.Instance.StartCoroutine(AddTempAttr(index));
		}
		// Entry 2 is Hp_Ex, so max HP listeners are notified; reordering the table requires
		// changing this index too.
		if (index == 2)
		{
			EventBus.MaxHpChanged();
		}
		MessageManager.Instance.ShowMessage(attrList[index].type, attrList[index].value, Singleton<DataSource>.Instance.buildingsDatabase.GetData(buildingId));
	}

	private IEnumerator AddTempAttr(int index)
	{
		AffixesTypeValue data = attrList[index];
		// Adds the same object reference a second time; the later Remove drops only one of the two
		// copies, so the permanent one stays.
		ScenePlayerData.altarAttrList.Add(data);
		MessageManager.Instance.ShowMessage(data.type, data.value, Singleton<DataSource>.Instance.buildingsDatabase.GetData(buildingId));
		// The talent value is used directly as the duration in seconds.
		yield return new WaitForSeconds(TalentManager.talentBonus.building3TempAttr);
		ScenePlayerData.altarAttrList.Remove(data);
	}
}
