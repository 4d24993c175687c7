/*
 * A building whose two lights cross-fade in a loop until it is applied; applying it stops the
 * loop, shows a third light and opens the upgrade choices UI.
 */
using DG.Tweening;
using UnityEngine;

public class MapBuilding4 : MapBuildingBase
{
	[SerializeField]
	private SpriteRenderer sprLight0;

	[SerializeField]
	private SpriteRenderer sprLight1;

	[SerializeField]
	private SpriteRenderer sprLight2;

	private Sequence seq;

	public override void Start()
	{
		base.Start();
		Color color = sprLight0.color;
		Color color2 = sprLight1.color;
		color.a = 1f;
		color2.a = 0f;
		sprLight0.color = color;
		sprLight1.color = color2;
		float duration = 1f;
		// Each 1 s step fades one light out while the other fades in, so a full cycle takes 2 s
		// and the two alphas always add up to one.
		seq = DOTween.Sequence()
			.Append(sprLight0.DOFade(0f, duration))
			.Join(sprLight1.DOFade(1f, duration))
			.Append(sprLight1.DOFade(0f, duration))
			.Join(sprLight0.DOFade(1f, duration))
			.SetLoops(-1)
			.SetEase(Ease.Linear);
	}

	protected override void OnApply()
	{
		base.OnApply();
		AudioManager.Instance.PlaySound(AudioHash.Building_F);
		// The looping sequence is killed before the lights are hidden so its fades stop running.
		seq.Kill();
		sprLight0.gameObject.SetActive(value: false);
		sprLight1.gameObject.SetActive(value: false);
		sprLight2.gameObject.SetActive(value: true);
		UISingleton<UIManager>.Instance.OpenUI(UISingleton<UIUpgradeChoices>.Instance.gameObject);
	}
}
