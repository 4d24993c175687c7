/*
 * Shows a forged weapon's result in an animated panel, then sends the weapon back to its bag slot.
 * Show fills the stat texts, affix rows and skill line from the item's WeaponData. InitData then
 * collapses all of them to scale zero, and DoAnimation chains DOTween callbacks: a quality-based
 * sword flies to the centre, glows and bursts into the weapon icon, which slides aside before a
 * Sequence pops the rows in one by one. Take or close, by click or gamepad, runs StartMoveToBag to
 * fly a temporary icon to the bag item that Show hid, then Hide releases input and may start a
 * forge guide.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WeaponForgeStats : ItemStatsPanel
{
	[SerializeField]
	private TextMeshProUGUI txtAttackInterval;

	[SerializeField]
	private TextMeshProUGUI txtCritChance;

	[SerializeField]
	private TextMeshProUGUI txtCritDamage;

	[SerializeField]
	private TextMeshProUGUI txtDefense;

	[SerializeField]
	private TextMeshProUGUI txtAttackCount;

	[SerializeField]
	private List<WeaponForgeLight> lights = new List<WeaponForgeLight>();

	[SerializeField]
	private GameObject line;

	[SerializeField]
	private Image iconSword;

	[SerializeField]
	private Material fireMaterial;

	[SerializeField]
	private GameObject affixItemPrefab;

	[SerializeField]
	private GameObject skillContent;

	[SerializeField]
	private Image skillIcon;

	[SerializeField]
	private TextMeshProUGUI txtSkillDesc;

	[SerializeField]
	private GameObject btnTake;

	/// <summary>
	/// Light effect picked by quality in Show; InitData hides it and the last animation step shows
	/// it, so Show must assign it before calling InitData.
	/// </summary>
	private WeaponForgeLight curLight;

	/// <summary>
	/// The forged item in the bag; Show sets its scale to zero so it stays invisible until the
	/// flying icon lands or the panel is closed.
	/// </summary>
	private BagItem curBagItem;

	/// <summary>
	/// Affix row clones created in Show; they are destroyed and cleared both at the start of each
	/// Show and in Hide.
	/// </summary>
	private List<GameObject> items = new List<GameObject>();

	/// <summary>
	/// The row pop-in sequence, kept so OnClickClose can complete it early; Show sets it to null
	/// until the animation reaches that step.
	/// </summary>
	private Sequence showSeq;

	/// <summary>
	/// Set once the fly-back starts, so closing after Take does not start a second flight.
	/// </summary>
	private bool isMoving;

	private GameObject tempIcon;

	/// <summary>
	/// Unscaled time before which gamepad presses are ignored; each handled press sets it 0.2 s
	/// ahead, and Show resets it to 0.
	/// </summary>
	private float _gamepadActionCooldownUntil;

	/// <summary>
	/// Assigned in Awake, so the last instance to wake becomes the one reachable here.
	/// </summary>
	public static WeaponForgeStats Instance { get; private set; }

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		Hide();
	}

	private void Update()
	{
		// Gamepad handling runs only while the panel is active and the forge UI is the top UI.
		if (!base.gameObject.activeInHierarchy || !InputModeState.IsGamepad)
		{
			return;
		}
		if (UISingleton<UIManager>.Instance == null ||
		    UISingleton<UIManager>.Instance.GetCurrentUI() != UISingleton<UIForge>.Instance?.gameObject)
		{
			return;
		}

		// Uses unscaled time, like every tween here, so the cooldown still runs when
		// Time.timeScale is zero.
		if (Time.unscaledTime < _gamepadActionCooldownUntil)
		{
			return;
		}

		// The Take button counts only once its pop-in has grown its scale past 0.9, so South does
		// nothing until the row animation has nearly reached the button.
		if (GameInput.ButtonSouthPressedThisFrame() && UINavInputGuard.TryConsumeSouth() && btnTake != null && btnTake.transform.localScale.x > 0.9f)
		{
			OnClickTake();
			_gamepadActionCooldownUntil = Time.unscaledTime + 0.2f;
			return;
		}

		if (GameInput.ButtonEastPressedThisFrame() && UINavInputGuard.TryConsumeEast())
		{
			OnClickClose();
			_gamepadActionCooldownUntil = Time.unscaledTime + 0.2f;
		}
	}

	public override void Show(BagItem bagItem)
	{
		if (bagItem.BagItemBase.GetQualityType() >= QualityType.Orange)
		{
			AudioManager.Instance.PlaySound(AudioHash.Forge_Finish, 1f, 1f);
		}
		else
		{
			AudioManager.Instance.PlaySound(AudioHash.Forge_Finish, 1f, 1f);
		}
		// 清理旧词条展示
		foreach (WeaponForgeLight light in lights)
		{
			light.gameObject.SetActive(value: false);
		}
		foreach (GameObject item in items)
		{
			Object.Destroy(item);
		}
		items.Clear();
		// Hide only does its cleanup while this is set, so it must be set here before any later
		// Hide call.
		AppData.guideCurForgeWeapon = bagItem;
		showSeq = null;
		isMoving = false;
		// Blocks keyboard input while the panel is open; Hide clears it again.
		UISingleton<UIManager>.Instance.disableKeydown = true;
		base.gameObject.SetActive(value: true);
		_gamepadActionCooldownUntil = 0f;
		// Centres the virtual cursor on the screen for gamepad users, and the selection is cleared
		// so no earlier UI element keeps focus.
		if (InputModeState.IsGamepad && UISingleton<UIManager>.Instance != null)
		{
			UISingleton<UIManager>.Instance.SetVirtualCursorScreenPosition(
				new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), true);
		}
		if (UnityEngine.EventSystems.EventSystem.current != null)
		{
			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
		}

		curBagItem = bagItem;
		// 新装备展示固定回到屏幕中心
		GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
		// The cast assumes the item is a weapon; anything else makes weaponData null and the next
		// line throws.
		WeaponData weaponData = bagItem.BagItemBase as WeaponData;
		icon.sprite = weaponData.Icon();
		txtName.text = weaponData.Name;
		txtNameDesc.text = Singleton<DataSource>.Instance.promptsDatabase.GetData("武器").Content;
		txtAttack.text = AppData.ToIntString(weaponData.Attack, false, "");
		txtAttackDesc.text = AppData.GetAffixName(WeaponAffixesType.Attack);
		txtAttackInterval.text = AppData.GetAffixName(WeaponAffixesType.AttackInterval) + ":" + AppData.ToIntString(weaponData.AttackInterval, false, "0");
		txtCritChance.text = AppData.GetAffixName(WeaponAffixesType.CritChance) + ":" + AppData.ToPercentString(weaponData.CritChance, false, "0%");
		txtCritDamage.text = AppData.GetAffixName(WeaponAffixesType.CritDamage) + ":" + AppData.ToPercentString(weaponData.CritDamage, false, "0%");
		txtDefense.text = AppData.GetAffixName(WeaponAffixesType.Defense) + ":" + AppData.ToIntString(weaponData.Defense, false, "0");
		txtAttackCount.text = AppData.GetAffixName(WeaponAffixesType.MultiAttack) + ":" + AppData.ToPercentString(weaponData.MultiAttack, false, "0%");
		// Sword hilt affixes come before the weapon's own affixes, and this order is also the
		// order in which the rows pop in later.
		foreach (WeaponAffixes affix in weaponData.SwordHilt.Affixes)
		{
			// Each row is a clone placed under the template's own parent, so it joins the same
			// layout group as the template.
			ItemStatsAffixItem component = Object.Instantiate(affixItemPrefab, affixItemPrefab.transform.parent).GetComponent<ItemStatsAffixItem>();
			component.gameObject.SetActive(value: true);
			items.Add(component.gameObject);
			component.UpdateContent(affix);
		}
		foreach (WeaponAffixes affix2 in weaponData.Affixes)
		{
			ItemStatsAffixItem component2 = Object.Instantiate(affixItemPrefab, affixItemPrefab.transform.parent).GetComponent<ItemStatsAffixItem>();
			component2.gameObject.SetActive(value: true);
			items.Add(component2.gameObject);
			component2.UpdateContent(affix2);
		}
		// Only the first skill is shown, so Skills must hold at least one entry; its two quality
		// bonuses fill placeholders {0} and {1} of the skill description.
		WeaponSkill weaponSkill = weaponData.Skills[0];
		SkillData data = Singleton<DataSource>.Instance.skillsDatabase.GetData(weaponSkill.SkillId);
		skillIcon.sprite = data.Icon;
		txtSkillDesc.text = string.Format(data.Desc, AppData.ToPercentString(weaponData.Skills[0].QualityBonus, false, ""), AppData.ToPercentString(weaponData.Skills[0].QualityBonusEx, false, ""));
		// 按品质刷新底色、图标和展示光效
		txtName.color = colors[(int)weaponData.Quality - 1];
		bg.sprite = bgSprites[(int)weaponData.Quality - 1];
		// Quality is 1-based: a weapon of quality 3 uses colors[2], bgSprites[2] and lights[2], so
		// each list needs an entry for every quality.
		curLight = lights[(int)weaponData.Quality - 1];
		icon.SetNativeSize();
		InitData();
		DoAnimation();
		// Hides the real bag slot item so the flying copy can land on it.
		curBagItem.transform.localScale = Vector3.zero;
		AppData.ForceRebuildLayoutDeep(base.transform);
	}

	private void InitData()
	{
		// 重置锻造结果动画所有局部表现
		GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
		icon.color = new Color(1f, 1f, 1f, 0f);
		icon.transform.localScale = Vector3.zero;
		icon.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
		icon.transform.localScale = Vector2.one;
		iconSword.gameObject.SetActive(value: false);
		iconSword.transform.localScale = Vector3.one;
		iconSword.GetComponent<RectTransform>().anchoredPosition = new Vector2(-2.4f, -4.4f);
		iconSword.color = new Color(1f, 1f, 1f, 1f);
		// curLight must already be set, which Show does just before calling this method.
		curLight.Hide();
		line.SetActive(value: false);
		// 所有词条先缩放到 0，后续逐条弹出
		txtName.transform.localScale = Vector2.zero;
		txtNameDesc.transform.localScale = Vector2.zero;
		txtAttack.transform.localScale = Vector2.zero;
		txtAttackDesc.transform.localScale = Vector2.zero;
		txtAttackInterval.transform.localScale = Vector2.zero;
		txtCritChance.transform.localScale = Vector2.zero;
		txtCritDamage.transform.localScale = Vector2.zero;
		txtDefense.transform.localScale = Vector2.zero;
		txtAttackCount.transform.localScale = Vector2.zero;
		btnTake.transform.localScale = Vector2.zero;
		// Affix rows are collapsed too, so they can pop in one by one later.
		for (int i = 0; i < items.Count; i++)
		{
			items[i].transform.localScale = Vector2.zero;
		}
		skillContent.transform.localScale = Vector2.zero;
	}

	private void DoAnimation()
	{
		// Backdrop fades in over 2 s while the callback chain below runs; every tween is
		// independent of Time.timeScale.
		GetComponent<Image>().DOFade(1f, 2f).SetEase(Ease.Linear)
			.SetUpdate(isIndependentUpdate: true);
		iconSword.gameObject.SetActive(value: true);
		// The sword sprite is chosen by the same 1-based quality index as in Show.
		iconSword.sprite = ForgeBagGrid.Instance.GetComponent<ForgeProgress>().swordSprites[(int)curBagItem.BagItemBase.GetQualityType() - 1];
		// The sword first slides from its offset start to the centre over 0.5 s, and each later
		// stage starts in the completion callback of the stage before.
		iconSword.GetComponent<RectTransform>().DOAnchorPos(Vector2.zero, 0.5f).SetUpdate(isIndependentUpdate: true)
			.OnComplete(delegate
			{
				// 打造前光剑收拢、抖动、过曝
				iconSword.transform.DOScale(Vector3.one * 1.2f, 0.3f).SetLoops(4, LoopType.Yoyo).SetUpdate(isIndependentUpdate: true);
				// Grow pulse: 4 yoyo loops of 0.3 s take 1.2 s, while the shake and the red ramp
				// both last 2 s.
				iconSword.GetComponent<RectTransform>().DOShakeAnchorPos(2f, new Vector2(UnityEngine.Random.Range(5, 8), UnityEngine.Random.Range(5, 8)), 15, 90f).SetUpdate(isIndependentUpdate: true);
				iconSword.material = fireMaterial;
				// The sword gets the shared fire material, and _RedIntensity is raised from 0 to 2
				// over 2 s; when it finishes, the burst starts.
				iconSword.material.SetFloat("_RedIntensity", 0f);
				DOTween.To(() => iconSword.material.GetFloat("_RedIntensity"), delegate(float x)
					{
						iconSword.material.SetFloat("_RedIntensity", x);
					}, 2f, 2f).SetEase(Ease.Linear).SetUpdate(isIndependentUpdate: true)
					.SetTarget(iconSword)
					.OnComplete(delegate
					{
						// 光剑爆炸并转变成最终装备图标
						UISingleton<FlashScreen>.Instance.StartFlash(0.2f);
						// Burst: the sword shrinks and fades in 0.3 s while the icon fades in at
						// double size and its red glow eases from 3 to 0 over 1 s before its
						// material is cleared.
						iconSword.transform.DOScale(Vector3.zero, 0.3f).SetUpdate(isIndependentUpdate: true);
						iconSword.DOFade(0f, 0.3f).SetUpdate(isIndependentUpdate: true);
						icon.transform.DOScale(Vector3.one * 2f, 0.3f).SetUpdate(isIndependentUpdate: true);
						icon.DOFade(1f, 0.3f).SetUpdate(isIndependentUpdate: true);
						icon.material = fireMaterial;
						icon.material.SetFloat("_RedIntensity", 3f);
						DOTween.To(() => icon.material.GetFloat("_RedIntensity"), delegate(float x)
						{
							icon.material.SetFloat("_RedIntensity", x);
						}, 0f, 1f).SetEase(Ease.Linear).SetUpdate(isIndependentUpdate: true)
							.OnComplete(delegate
							{
								icon.material = null;
							});
						// The icon already reaches scale 2 in the burst, so this tween waits 1.1 s
						// and then holds it there; after that the icon shrinks to 1 and slides
						// left over 0.2 s.
						icon.transform.DOScale(Vector3.one * 2f, 0.3f).SetEase(Ease.OutBack).SetDelay(1.1f)
							.SetUpdate(isIndependentUpdate: true)
							.OnComplete(delegate
							{
								icon.transform.DOScale(Vector3.one, 0.2f).SetUpdate(isIndependentUpdate: true);
								icon.transform.GetComponent<RectTransform>().DOAnchorPos(new Vector2(-55f, 18.5f), 0.2f).SetUpdate(isIndependentUpdate: true)
									.OnComplete(delegate
									{
										// 图标停到左侧后逐条显示词条面板
										curLight.Show();
										float d = 0.1f;
										Sequence sequence = DOTween.Sequence().SetUpdate(isIndependentUpdate: true);
										// Stored so OnClickClose can finish it at once.
										showSeq = sequence;
										// Each step takes 0.1 s, and Join makes name and
										// description pop together: with 4 affix rows this gives 7
										// stat steps, 4 row steps, skill and Take, 13 × 0.1 = 1.3
										// s.
										sequence.Append(txtName.transform.DOScale(Vector2.one, d).SetEase(Ease.OutBack));
										sequence.Join(txtNameDesc.transform.DOScale(Vector2.one, d).SetEase(Ease.OutBack));
										sequence.Append(txtAttack.transform.DOScale(Vector2.one, d).SetEase(Ease.OutBack));
										sequence.Join(txtAttackDesc.transform.DOScale(Vector2.one, d).SetEase(Ease.OutBack));
										sequence.Append(txtAttackInterval.transform.DOScale(Vector2.one, d).SetEase(Ease.OutBack));
										sequence.Append(txtCritChance.transform.DOScale(Vector2.one, d).SetEase(Ease.OutBack));
										sequence.Append(txtCritDamage.transform.DOScale(Vector2.one, d).SetEase(Ease.OutBack));
										sequence.Append(txtDefense.transform.DOScale(Vector2.one, d).SetEase(Ease.OutBack));
										sequence.Append(txtAttackCount.transform.DOScale(Vector2.one, d).SetEase(Ease.OutBack));
										for (int i = 0; i < items.Count; i++)
										{
											sequence.Append(items[i].transform.DOScale(Vector2.one, d).SetEase(Ease.OutBack));
										}
										// The divider line appears between the last affix row and
										// the skill block.
										sequence.AppendCallback(delegate
										{
											line.SetActive(value: true);
										});
										sequence.Append(skillContent.transform.DOScale(Vector2.one, d).SetEase(Ease.OutBack));
										sequence.Append(btnTake.transform.DOScale(Vector2.one, d).SetEase(Ease.OutBack));
										AppData.ForceRebuildLayoutDeep(base.transform);
									});
							});
					});
			});
	}

	/// <summary>
	/// Flies a copy of the icon back to the bag slot and hides the panel at once; the copy lives on
	/// MainCanvasTop, so it stays visible after the panel is gone.
	/// </summary>
	private void StartMoveToBag()
	{
		isMoving = true;
		GameObject gameObject = GameObject.Find("MainCanvasTop");
		// 复制一个临时图标从锻造面板飞回背包格子
		Vector3 vector = gameObject.GetComponent<RectTransform>().InverseTransformPoint(icon.transform.position);
		Vector3 vector2 = gameObject.GetComponent<RectTransform>().InverseTransformPoint(curBagItem.transform.position);
		tempIcon = new GameObject("tempWeaponIcon", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
		tempIcon.transform.parent = gameObject.transform;
		tempIcon.transform.localScale = Vector3.one;
		tempIcon.GetComponent<Image>().sprite = icon.sprite;
		tempIcon.GetComponent<Image>().SetNativeSize();
		tempIcon.GetComponent<RectTransform>().anchoredPosition = vector;
		tempIcon.GetComponent<RectTransform>().DOAnchorPos(vector2, 0.5f).SetUpdate(isIndependentUpdate: true)
			.OnComplete(delegate
			{
				// When the 0.5 s flight ends, the copy is removed and the bag item is shown again
				// at full scale.
				Object.Destroy(tempIcon);
				curBagItem.transform.localScale = Vector3.one;
			});
		Hide();
	}

	public void OnClickTake()
	{
		UISingleton<UIForge>.Instance.btnQuastion.SetActive(value: true);
		StartMoveToBag();
	}

	/// <summary>
	/// Drag in the forge bag is always re-enabled; the remaining cleanup runs only while a forged
	/// weapon is recorded.
	/// </summary>
	public override void Hide()
	{
		base.Hide();
		if (ForgeBagGrid.Instance != null)
		{
			ForgeBagGrid.Instance.isDragDisabled = false;
		}
		if ((bool)AppData.guideCurForgeWeapon)
		{
			foreach (GameObject item in items)
			{
				Object.Destroy(item);
			}
			items.Clear();
			UISingleton<UIManager>.Instance.disableKeydown = false;
			if (ForgeBagGrid.Instance != null)
			{
				ForgeBagGrid.Instance.btnQuestion?.SetActive(true);
				ForgeBagGrid.Instance.btnForge?.SetActive(true);
				// The reforge guide is checked before smelt, so a player with 5 forges and neither
				// unlocked first gets the reforge guide; smelt (at 3 or more forges) waits for a
				// later close.
				if (AppData.saveData.forgeTotalTimes >= 5 && !AppData.saveData.isForgeReforgeUnlock)
				{
					UISingleton<UIManager>.Instance.ResumeGame();
					DOVirtual.DelayedCall(0.1f, delegate
					{
						UISingleton<GuideFunGuideManager>.Instance.ShowForgeReforge();
					});
				}
				else if (AppData.saveData.forgeTotalTimes >= 3 && !AppData.saveData.isForgeSmeltUnlock)
				{
					UISingleton<UIManager>.Instance.ResumeGame();
					DOVirtual.DelayedCall(0.1f, delegate
					{
						UISingleton<GuideFunGuideManager>.Instance.ShowForgeSmelt();
					});
				}
			}
		}
	}

	public void OnClickClose()
	{
		// Kill(true) completes the sequence, so all rows jump straight to full scale instead of
		// stopping halfway.
		if (showSeq != null && showSeq.IsActive())
		{
			showSeq.Kill(true);
			showSeq = null;
		}
		// A close after Take skips the second flight because isMoving is already set.
		if (!isMoving)
		{
			StartMoveToBag();
		}
		// Stops any icon or sword tweens still running from DoAnimation.
		icon.DOKill();
		icon.transform.DOKill();
		iconSword.DOKill();
		iconSword.transform.DOKill();
		// The flying copy is removed at once, and the bag item is shown again.
		if ((bool)tempIcon)
		{
			Object.Destroy(tempIcon);
		}
		if ((bool)curBagItem)
		{
			curBagItem.transform.localScale = Vector3.one;
		}
		Hide();
	}
}
