/*
 * Shared behavior for map buildings that the hero uses either by pressing the action button in
 * range or by standing in range for needTime seconds. Start derives the building id from the
 * trailing digits of the concrete class name and reads the use count from the buildings table.
 * Each frame Update runs the subclass OnUpdate hook, re-sorts listed sprites if the building
 * moved, detects the hero entering or leaving and then fires OnApply. OnApply counts uses and
 * disables the building once the count is reached.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Pairs a renderer with the offset passed to AppData.SetOrderByPosition whenever the building
/// moves.
/// </summary>
[Serializable]
public class SprSort
{
	public SpriteRenderer spriteRenderer;

	public int offset;
}

public class MapBuildingBase : MonoBehaviour
{
	public int buildingId;

	protected GameObject chatIcon;

	private bool isHeroIn;

	[SerializeField]
	private int offsetOrder;

	[Header("是否需要时间触发")]
	public bool isNeedTime;

	[Header("触发时间")]
	public float needTime;

	private float needTimeCount;

	[Header("使用次数")]
	[SerializeField]
	private int usageCount = 1;

	[Header("需要动态设置层级")]
	public List<SprSort> sprList = new List<SprSort>();

	public SpriteRenderer buildingRange;

	public int usageTimes;

	private Sequence flashSeq;

	[Header("是否可用的")]
	public bool isAvailable = true;

	private Vector3 lastPos;

	private readonly Collider2D[] overlapBuffer = new Collider2D[4];

	private Collider2D rangeProbeCollider;

	private ContactFilter2D playerContactFilter;

	private float interactRadius = 0.5f;

	public virtual void Start()
	{
		buildingRange = base.transform.Find("Range").GetComponent<SpriteRenderer>();
		// Range art grows with the talent bonus, e.g. a bonus of 0.2 scales it by 1.2.
		buildingRange.transform.localScale *= 1f + TalentManager.talentBonus.buildingRanggeBonus;
		if (!isNeedTime)
		{
			buildingRange.gameObject.SetActive(false);
		}
		else
		{
			// Only timed buildings show the flashing range; key buildings hide it and bob their
			// icon instead.
			BuildingRangeLoop();
		}
		chatIcon = base.transform.Find("Icon_F").gameObject;
		chatIcon.SetActive(false);
		if (!isNeedTime)
		{
			chatIcon.transform.DOBlendableLocalMoveBy(new Vector3(0f, 0.05f, 0f), 0.3f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
		}
		// The id comes from the runtime type name, so MapBuilding8 gives 8 and
		// MapBuildingTeleport100 gives 100; subclass names must end in digits.
		int id = int.Parse(Regex.Match(GetType().Name, "(\\d+)$").Groups[1].Value);
		buildingId = id;
		BuildingData data = Singleton<DataSource>.Instance.buildingsDatabase.GetData(buildingId);
		usageCount = data.UsageCount;
		interactRadius = GetInteractRadius();
		EnsureInteractCollider();
		EnsureObstacleSync();
		UpdateHandle();
		// Paired with the unsubscribe in OnDestroy, so overrides of OnDestroy must call the base.
		InputModeState.OnChanged += OnInputModeChanged;
	}

	protected virtual void OnDestroy()
	{
		InputModeState.OnChanged -= OnInputModeChanged;
	}

	private void OnInputModeChanged(InputMode mode)
	{
		UpdateHandle();
	}

	private float GetInteractRadius()
	{
		float result = 0.5f * (1f + TalentManager.talentBonus.buildingRanggeBonus);
		// Buildings 13, 14 and 15 use a fixed 0.8 that ignores the talent bonus; others get 0.5 ×
		// (1 + bonus), e.g. 0.6 for a bonus of 0.2.
		if (buildingId == 13 || buildingId == 14 || buildingId == 15)
		{
			result = 0.8f;
		}
		return result;
	}

	private void EnsureObstacleSync()
	{
		// Outside battle, or once the component exists, nothing is added; in battle it is added
		// once if any child collider is solid.
		if (!AppData.isInBattle || GetComponent<BuildingObstacleSync>() != null)
		{
			return;
		}
		Collider2D[] componentsInChildren = GetComponentsInChildren<Collider2D>();
		foreach (Collider2D collider2D in componentsInChildren)
		{
			if (!collider2D.isTrigger)
			{
				base.gameObject.AddComponent<BuildingObstacleSync>();
				break;
			}
		}
	}

	private void EnsureInteractCollider()
	{
		rangeProbeCollider = GetComponent<Collider2D>();
		playerContactFilter = default(ContactFilter2D);
		playerContactFilter.useLayerMask = true;
		playerContactFilter.layerMask = LayerMask.GetMask("Player");
		playerContactFilter.useTriggers = false;
	}

	private bool IsPlayerInRange()
	{
		// The building's own collider is tried first against Player-layer solid colliders; the
		// circle of interactRadius is the fallback. Both fill a 4-slot buffer, and a hit counts
		// only if it belongs to a PlayerManager.
		int count = 0;
		if (rangeProbeCollider != null)
		{
			count = rangeProbeCollider.OverlapCollider(playerContactFilter, overlapBuffer);
		}
		if (count == 0)
		{
			count = Physics2D.OverlapCircleNonAlloc(base.transform.position, interactRadius, overlapBuffer, playerContactFilter.layerMask);
		}
		for (int i = 0; i < count; i++)
		{
			if (overlapBuffer[i] != null && overlapBuffer[i].GetComponentInParent<PlayerManager>() != null)
			{
				return true;
			}
		}
		return false;
	}

	private void UpdateHandle()
	{
		if ((bool)chatIcon && (bool)chatIcon.GetComponent<SpriteRenderer>())
		{
			// Sprite 1 is used for gamepad and sprite 0 for other input modes.
			if (InputModeState.Current == InputMode.Gamepad)
			{
				chatIcon.GetComponent<SpriteRenderer>().sprite = Singleton<PlayerManager>.Instance.chatIconSprites[1];
			}
			else
			{
				chatIcon.GetComponent<SpriteRenderer>().sprite = Singleton<PlayerManager>.Instance.chatIconSprites[0];
			}
		}
	}

	private void BuildingRangeLoop()
	{
		// The old sequence is killed first so repeated calls do not stack fades; the loop fades
		// out over 1 s and back in over 1 s.
		flashSeq.Kill();
		buildingRange.gameObject.SetActive(true);
		flashSeq = DOTween.Sequence();
		flashSeq.Append(buildingRange.DOFade(0f, 1f)).Append(buildingRange.DOFade(1f, 1f)).SetLoops(-1, LoopType.Yoyo);
	}

	private void Update()
	{
		// OnUpdate runs every frame, even when the building is unavailable or the hero is away.
		OnUpdate();
		// Sorting is refreshed only when the position changed since the last frame.
		if (lastPos != base.transform.position)
		{
			for (int i = 0; i < sprList.Count; i++)
			{
				sprList[i].spriteRenderer.sortingLayerName = SortLayerTag.Character.ToString();
				AppData.SetOrderByPosition(sprList[i].spriteRenderer, sprList[i].offset);
			}
			lastPos = base.transform.position;
		}
		if (isAvailable)
		{
			bool inRange = IsPlayerInRange();
			if (inRange && !isHeroIn)
			{
				OnHeroIn();
			}
			else if (!inRange && isHeroIn)
			{
				if (isNeedTime)
				{
					buildingRange.transform.Find("Progress").DOScale(0f, 0.1f);
				}
				OnHeroOut();
			}
		}
		// While any UI is open the hold timer pauses and key presses are ignored.
		if (!isAvailable || !isHeroIn)
		{
			return;
		}
		if (UISingleton<UIManager>.Instance.HasActiveUI)
		{
			return;
		}
		if (isNeedTime)
		{
			needTimeCount += Time.deltaTime;
			// With needTime 2, after 0.5 s the progress is 0.25 and OnHeroStay scales Progress to
			// 1.18 × 0.25 = 0.295.
			OnHeroStay(needTimeCount / needTime);
			// After OnApply the building may stay available (usageCount above 1); needTimeCount
			// is reset, so each further use needs another full hold while the hero
			// stays.
			if (needTimeCount >= needTime)
			{
				buildingRange.DOKill();
				Vector3 baseScale = Vector3.one * 0.35f;
				// Pulses the range from 0.42 to 0.315 before hiding it.
				DOTween.Sequence().Append(buildingRange.transform.DOScale(baseScale * 1.2f, 0.2f).SetEase(Ease.OutCubic))
					.Append(buildingRange.transform.DOScale(baseScale * 0.9f, 0.15f).SetEase(Ease.InCubic))
					.AppendCallback(delegate
					{
						buildingRange.gameObject.SetActive(false);
					});
				buildingRange.transform.Find("Finish").GetComponent<SpriteRenderer>().DOFade(1f, 0.15f);
				needTimeCount = 0f;
				OnApply();
			}
		}
		else if (!UISingleton<UIManager>.Instance.disableKeydown && GameInput.ActionPressed())
		{
			OnApply();
		}
	}

	protected virtual void OnHeroIn()
	{
		// Entering clears the hold timer, so leaving and coming back starts the hold over.
		needTimeCount = 0f;
		isHeroIn = true;
		chatIcon.SetActive(true);
		if (!isNeedTime)
		{
			UISingleton<GameManager>.Instance.buildingChat.target = base.transform;
			UpdateDes();
		}
		else
		{
			// While the hero is in range the flashing stops and the range stays fully opaque.
			flashSeq.Kill();
			buildingRange.DOFade(1f, 0.01f);
		}
	}

	/// <summary>
	/// Hook for subclasses to rewrite the description before it is shown.
	/// </summary>
	protected virtual string BuildingDescEx(string content)
	{
		return content;
	}

	protected virtual void OnHeroStay(float progress)
	{
		if (isNeedTime)
		{
			buildingRange.transform.Find("Progress").localScale = Vector3.one * 1.18f * progress;
		}
	}

	public void UpdateDes()
	{
		BuildingData data = Singleton<DataSource>.Instance.buildingsDatabase.GetData(buildingId);
		// The chat bubble is shown only when the description is not empty.
		if (data.Desc != "")
		{
			string content = BuildingDescEx(data.Desc);
			UISingleton<GameManager>.Instance.buildingChat.Show(content, 0f);
		}
	}

	public virtual void OnHeroOut()
	{
		isHeroIn = false;
		chatIcon.SetActive(false);
		if (!isNeedTime)
		{
			UISingleton<GameManager>.Instance.buildingChat.Hide();
		}
	}

	protected virtual void OnUpdate()
	{
	}

	protected virtual void OnApply()
	{
		// Nothing is counted while the player is dead. Reaching usageCount disables the building
		// and forces the hero out, and listeners are told of each use.
		if (Singleton<PlayerManager>.Instance.IsAlive)
		{
			usageTimes++;
			if (usageTimes >= usageCount)
			{
				isAvailable = false;
				OnHeroOut();
			}
			EventBus.BuildingUseChanged();
		}
	}
}
