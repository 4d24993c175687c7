/*
 * A converter building whose lights cross-fade in a loop. Applying it does not mark it as used; it
 * registers itself with ConverterBagGrid and opens the converter UI. OnClickGo counts a use and
 * hides the lights, and CloseBuilding runs the base apply logic separately.
 */
using DG.Tweening;
using UnityEngine;

public class MapBuilding5 : MapBuildingBase
{
	[SerializeField]
	private SpriteRenderer sprLight0;

	[SerializeField]
	private SpriteRenderer sprLight1;

	private BagItemBase _curConvertItem;

	[HideInInspector]
	public BagItemBase curConvertItem
	{
		get
		{
			return _curConvertItem;
		}
		set
		{
			_curConvertItem = value;
		}
	}

	public override void Start()
	{
		base.Start();
		curConvertItem = null;
		Color color = sprLight0.color;
		Color color2 = sprLight1.color;
		color.a = 1f;
		color2.a = 0f;
		sprLight0.color = color;
		sprLight1.color = color2;
		float duration = 1f;
		DOTween.Sequence().Append(sprLight0.DOFade(0f, duration)).Join(sprLight1.DOFade(1f, duration))
			.Append(sprLight1.DOFade(0f, duration))
			.Join(sprLight0.DOFade(1f, duration))
			.SetLoops(-1)
			.SetEase(Ease.Linear);
	}

	protected override void OnApply()
	{
		// base.OnApply is not called here; it runs only through CloseBuilding.
		ConverterBagGrid.Instance.mapBuilding5 = this;
		UISingleton<UIManager>.Instance.OpenUI(UISingleton<UIConverter>.Instance.gameObject);
	}

	public void OnClickGo()
	{
		// Counts a use directly, without going through base.OnApply.
		usageTimes++;
		sprLight0.gameObject.SetActive(value: false);
		sprLight1.gameObject.SetActive(value: false);
	}

	public void CloseBuilding()
	{
		base.OnApply();
	}
}
