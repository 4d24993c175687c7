/*
 * A chest that starts closed; applying it plays the open sound, swaps to the open sprite and drops
 * items rolled for the chest source.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MapBuilding7 : MapBuildingBase
{
	[SerializeField]
	private SpriteRenderer openSpr;

	[SerializeField]
	private SpriteRenderer closeSpr;

	[SerializeField]
	private Image circleBar;

	public override void Start()
	{
		base.Start();
		openSpr.gameObject.SetActive(value: false);
		closeSpr.gameObject.SetActive(value: true);
	}

	protected override void OnApply()
	{
		base.OnApply();
		AudioManager.Instance.PlaySound(AudioHash.Open_Box);
		openSpr.gameObject.SetActive(value: true);
		closeSpr.gameObject.SetActive(value: false);
		// The only modifier adds building7CoinNum from the talents as a flat bonus to the coin
		// count.
		List<DropModifier> list = new List<DropModifier>();
		list.Add(new DropModifier
		{
			dropType = DropType.Coin,
			flatCountBonus = TalentManager.talentBonus.building7CoinNum
		});
		List<GameObject> allDropItems = DropGroupManager.GetAllDropItems(base.transform, DropSourceType.Chest, list);
		// Items are rolled first and then dropped from the chest's transform.
		DropGroupManager.DoDrop(base.transform, allDropItems);
	}
}
