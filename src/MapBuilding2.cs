/*
 * A healing shrine whose light pulses until it is applied; applying it while the player is alive
 * hides the light, fades the blood sprite and adds a share of max HP to current HP.
 */
using DG.Tweening;
using UnityEngine;

public class MapBuilding2 : MapBuildingBase
{
	[SerializeField]
	private SpriteRenderer sprBlood;

	[SerializeField]
	private SpriteRenderer sprLight;

	public override void Start()
	{
		base.Start();
		sprLight.DOFade(0f, 1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
	}

	protected override void OnApply()
	{
		// A dead player gets nothing, and the building is not marked as used.
		if (Singleton<PlayerManager>.Instance.IsAlive)
		{
			base.OnApply();
			AudioManager.Instance.PlaySound(AudioHash.Restore_Hp);
			sprLight.gameObject.SetActive(value: false);
			sprBlood.DOFade(0f, 0.6f);
			// Heals half of max HP, scaled by the talent: with building2Bonus 0.2 the share is
			// 0.6.
			float num = 0.5f * (1f + TalentManager.talentBonus.building2Bonus);
			Singleton<PlayerManager>.Instance.CharacterStats.CurrentHp += Singleton<PlayerManager>.Instance.CharacterStats.Hp * num;
		}
	}
}
