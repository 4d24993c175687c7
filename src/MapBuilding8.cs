/*
 * Interactive map building that, when used, hides its light, drops items from the Grass drop
 * source and can heal the player by a talent bonus.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MapBuilding8 : MapBuildingBase
{
	[UnityEngine.SerializeField]
	private SpriteRenderer sprLight;

	[UnityEngine.SerializeField]
	private Image circleBar;

	[UnityEngine.SerializeField]
	private AudioSource audioSource;

	public override void Start()
	{
		base.Start();
	}

	/// <summary>
	/// The looping sound plays only while the hero is in range.
	/// </summary>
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

	protected override void OnApply()
	{
		// base.OnApply runs first and may use up the building, which calls OnHeroOut and stops the
		// sound.
		base.OnApply();
		AudioManager.Instance.PlaySound(AudioHash.Gather, 1f, 1f);
		sprLight.gameObject.SetActive(false);
		List<DropModifier> modifiers = new List<DropModifier>();
		List<GameObject> allDropItems = DropGroupManager.GetAllDropItems(base.transform, DropSourceType.Grass, modifiers);
		DropGroupManager.DoDrop(base.transform, allDropItems, 1f);
		// Heals only when the talent bonus is positive; the amount is added straight to CurrentHp.
		if (TalentManager.talentBonus.building8RecoverHp > 0f)
		{
			Singleton<PlayerManager>.Instance.CharacterStats.CurrentHp += TalentManager.talentBonus.building8RecoverHp;
		}
	}
}
