using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal static class UISettingSliderRowBuilder
{
	private const float RowWidth = 367f;

	private const float RowHeight = 17f;

	private const float SliderWidth = 149.7655f;

	private const float SliderHeight = 15f;

	public static Slider EnsureRow(Transform parent, string rowName, string chinese, string english, Vector2 anchoredPos)
	{
		return EnsureRow(parent, rowName, chinese, english, anchoredPos, 0.5f, 2f, 1f);
	}

	/// <summary>
	/// Returns the row's Slider, creating the row under parent if no child named rowName exists.
	/// </summary>
	public static Slider EnsureRow(Transform parent, string rowName, string chinese, string english, Vector2 anchoredPos, float min, float max, float defaultValue)
	{
		Transform transform = parent.Find(rowName);
		// An existing row is reused: only its range is updated, while its value, labels and layout
		// stay as they are and defaultValue is ignored. Returns null if that row holds no Slider.
		if (transform != null)
		{
			Slider componentInChildren = transform.GetComponentInChildren<Slider>(true);
			if (componentInChildren != null)
			{
				componentInChildren.minValue = min;
				componentInChildren.maxValue = max;
			}
			return componentInChildren;
		}
		// Row is 367 wide, so its edges sit at x = -183.5 and 183.5 around the anchored centre.
		GameObject gameObject = CreateUiObject(rowName, parent, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
		RectTransform component = gameObject.GetComponent<RectTransform>();
		component.anchorMin = (component.anchorMax = new Vector2(0.5f, 0.5f));
		component.pivot = new Vector2(0.5f, 0.5f);
		component.sizeDelta = new Vector2(RowWidth, RowHeight);
		component.anchoredPosition = anchoredPos;
		Image component2 = gameObject.GetComponent<Image>();
		component2.sprite = UISettingSliderSprites.RowBackground;
		component2.type = Image.Type.Simple;
		GameObject gameObject2 = CreateUiObject("Text (TMP)", gameObject.transform, typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI), typeof(LocalizedTextMeshProGui));
		RectTransform component3 = gameObject2.GetComponent<RectTransform>();
		component3.anchorMin = (component3.anchorMax = new Vector2(0.5f, 0.5f));
		component3.pivot = new Vector2(0.5f, 0.5f);
		component3.sizeDelta = new Vector2(162.183f, RowHeight);
		// Label spans x = -87.41 ± 81.09, roughly -168.5 to -6.3, leaving a 15-unit left margin.
		component3.anchoredPosition = new Vector2(-87.40851f, 0f);
		TextMeshProUGUI component4 = gameObject2.GetComponent<TextMeshProUGUI>();
		component4.text = chinese;
		component4.fontSize = 8f;
		component4.alignment = TextAlignmentOptions.MidlineLeft;
		component4.color = new Color(0.8117648f, 0.6117647f, 0.38431376f, 1f);
		// Without the shared font asset the label keeps TextMeshPro's default font.
		if (UISettingSliderSprites.FontAsset != null)
		{
			component4.font = UISettingSliderSprites.FontAsset;
		}
		ApplyLocalizedStrings(gameObject2.GetComponent<LocalizedTextMeshProGui>(), chinese, english);
		GameObject gameObject3 = CreateUiObject("Slider", gameObject.transform, typeof(RectTransform), typeof(Slider));
		RectTransform component5 = gameObject3.GetComponent<RectTransform>();
		component5.anchorMin = (component5.anchorMax = new Vector2(0.5f, 0.5f));
		component5.pivot = new Vector2(0.5f, 0.5f);
		component5.sizeDelta = new Vector2(SliderWidth, SliderHeight);
		// Slider spans about 107.72 ± 74.88, roughly 32.8 to 182.6, ending just inside the row's
		// right edge.
		component5.anchoredPosition = new Vector2(107.72267f, -0.40001678f);
		GameObject gameObject4 = CreateUiObject("Background", gameObject3.transform, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
		RectTransform component6 = gameObject4.GetComponent<RectTransform>();
		component6.anchorMin = new Vector2(0f, 0.25f);
		component6.anchorMax = new Vector2(0f, 0.25f);
		component6.pivot = new Vector2(0.5f, 0.5f);
		component6.sizeDelta = new Vector2(138f, 9f);
		// Anchored at the slider's (0, 0.25) point, (-74.88, -3.75), so the 138x9 track centres
		// near the slider's middle.
		component6.anchoredPosition = new Vector2(74.7f, 3.8f);
		Image component7 = gameObject4.GetComponent<Image>();
		component7.sprite = UISettingSliderSprites.SliderBackground;
		component7.type = Image.Type.Simple;
		GameObject gameObject5 = CreateUiObject("Fill Area", gameObject3.transform, typeof(RectTransform));
		RectTransform component8 = gameObject5.GetComponent<RectTransform>();
		component8.anchorMin = new Vector2(0f, 0.25f);
		component8.anchorMax = new Vector2(1f, 0.75f);
		component8.anchoredPosition = new Vector2(-5f, 0f);
		// Fill Area is 20 narrower than the slider and shifted 5 left: about x = -69.9 to 59.9,
		// half the slider's height.
		component8.sizeDelta = new Vector2(-20f, 0f);
		GameObject gameObject6 = CreateUiObject("Fill", gameObject5.transform, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
		RectTransform component9 = gameObject6.GetComponent<RectTransform>();
		component9.anchorMin = Vector2.zero;
		component9.anchorMax = Vector2.one;
		component9.offsetMin = new Vector2(2.8f, 0.1f);
		component9.offsetMax = new Vector2(-0.79f, -3.6f);
		Image component10 = gameObject6.GetComponent<Image>();
		// No sprite, so the fill draws as a solid tinted rectangle.
		component10.sprite = null;
		component10.color = new Color(0.098039225f, 0.65882355f, 0.5176471f, 1f);
		GameObject gameObject7 = CreateUiObject("Handle Slide Area", gameObject3.transform, typeof(RectTransform));
		RectTransform component11 = gameObject7.GetComponent<RectTransform>();
		component11.anchorMin = Vector2.zero;
		component11.anchorMax = Vector2.one;
		// The handle travels 10 inside each end so it stays over the track at min and max.
		component11.offsetMin = new Vector2(10f, 0f);
		component11.offsetMax = new Vector2(-10f, 0f);
		GameObject gameObject8 = CreateUiObject("Handle", gameObject7.transform, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
		RectTransform component12 = gameObject8.GetComponent<RectTransform>();
		component12.sizeDelta = new Vector2(8f, SliderHeight);
		Image component13 = gameObject8.GetComponent<Image>();
		component13.sprite = UISettingSliderSprites.SliderHandle;
		component13.type = Image.Type.Simple;
		Slider component14 = gameObject3.GetComponent<Slider>();
		// The Slider drives the anchors of fillRect and handleRect from its value, so these must
		// be the Fill and Handle transforms.
		component14.fillRect = component9;
		component14.handleRect = component12;
		component14.targetGraphic = component13;
		component14.direction = Slider.Direction.LeftToRight;
		// Range is set before value so defaultValue is clamped to the new range, not the Slider's
		// default 0 to 1.
		component14.minValue = min;
		component14.maxValue = max;
		component14.value = defaultValue;
		return component14;
	}

	public static Toggle EnsureToggleRow(Transform parent, string rowName, string chinese, string english, Vector2 anchoredPos, bool defaultOn = true)
	{
		Transform transform = parent.Find(rowName);
		// Existing rows are returned unchanged, including their on/off state; defaultOn applies
		// only to new rows.
		if (transform != null)
		{
			return transform.GetComponentInChildren<Toggle>(true);
		}
		GameObject gameObject = CreateUiObject(rowName, parent, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
		RectTransform component = gameObject.GetComponent<RectTransform>();
		component.anchorMin = (component.anchorMax = new Vector2(0.5f, 0.5f));
		component.pivot = new Vector2(0.5f, 0.5f);
		component.sizeDelta = new Vector2(RowWidth, RowHeight);
		component.anchoredPosition = anchoredPos;
		Image component2 = gameObject.GetComponent<Image>();
		component2.sprite = UISettingSliderSprites.RowBackground;
		component2.type = Image.Type.Simple;
		GameObject gameObject2 = CreateUiObject("Text (TMP)", gameObject.transform, typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI), typeof(LocalizedTextMeshProGui));
		RectTransform component3 = gameObject2.GetComponent<RectTransform>();
		component3.anchorMin = (component3.anchorMax = new Vector2(0.5f, 0.5f));
		component3.pivot = new Vector2(0.5f, 0.5f);
		component3.sizeDelta = new Vector2(161.02f, RowHeight);
		component3.anchoredPosition = new Vector2(-80.509f, 0f);
		TextMeshProUGUI component4 = gameObject2.GetComponent<TextMeshProUGUI>();
		component4.text = chinese;
		component4.fontSize = 8f;
		component4.alignment = TextAlignmentOptions.MidlineLeft;
		component4.color = new Color(0.8117648f, 0.6117647f, 0.38431376f, 1f);
		if (UISettingSliderSprites.FontAsset != null)
		{
			component4.font = UISettingSliderSprites.FontAsset;
		}
		ApplyLocalizedStrings(gameObject2.GetComponent<LocalizedTextMeshProGui>(), chinese, english);
		GameObject gameObject3 = CreateUiObject("Toggle", gameObject.transform, typeof(RectTransform), typeof(Toggle));
		RectTransform component5 = gameObject3.GetComponent<RectTransform>();
		component5.anchorMin = (component5.anchorMax = new Vector2(0.5f, 0.5f));
		component5.pivot = new Vector2(0.5f, 0.5f);
		component5.sizeDelta = new Vector2(160f, 20f);
		component5.anchoredPosition = Vector2.zero;
		GameObject gameObject4 = CreateUiObject("Background", gameObject3.transform, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
		RectTransform component6 = gameObject4.GetComponent<RectTransform>();
		component6.anchorMin = new Vector2(0f, 1f);
		component6.anchorMax = new Vector2(0f, 1f);
		component6.pivot = new Vector2(0.5f, 0.5f);
		component6.sizeDelta = new Vector2(27f, 18f);
		// Anchor is the Toggle rect's top-left, (-80, 10) from the row centre, so the box centres
		// at (103.6, 0).
		component6.anchoredPosition = new Vector2(183.6f, -10f);
		Image component7 = gameObject4.GetComponent<Image>();
		component7.sprite = UISettingSliderSprites.ToggleBackground;
		component7.type = Image.Type.Simple;
		GameObject gameObject5 = CreateUiObject("Checkmark", gameObject4.transform, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
		RectTransform component8 = gameObject5.GetComponent<RectTransform>();
		component8.anchorMin = (component8.anchorMax = new Vector2(0.5f, 0.5f));
		component8.pivot = new Vector2(0.5f, 0.5f);
		component8.sizeDelta = new Vector2(SliderHeight, 11f);
		component8.anchoredPosition = Vector2.zero;
		Image component9 = gameObject5.GetComponent<Image>();
		component9.sprite = UISettingSliderSprites.ToggleCheckmark;
		component9.type = Image.Type.Simple;
		Toggle component10 = gameObject3.GetComponent<Toggle>();
		component10.targetGraphic = component7;
		component10.graphic = component9;
		component10.isOn = defaultOn;
		return component10;
	}

	/// <summary>
	/// Unlike the other builders, an existing tab is still repositioned, resized and relabelled.
	/// </summary>
	public static Toggle EnsureSubTabToggle(Transform parent, string tabName, string chinese, string english, Vector2 anchoredPos, Vector2 size)
	{
		Transform transform = parent.Find(tabName);
		if (transform != null)
		{
			return ConfigureSubTabToggle(transform, chinese, english, anchoredPos, size);
		}
		GameObject gameObject = CreateUiObject(tabName, parent, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Toggle));
		RectTransform component = gameObject.GetComponent<RectTransform>();
		component.anchorMin = (component.anchorMax = new Vector2(0.5f, 0.5f));
		component.pivot = new Vector2(0.5f, 0.5f);
		component.sizeDelta = size;
		component.anchoredPosition = anchoredPos;
		Image component2 = gameObject.GetComponent<Image>();
		component2.sprite = UISettingSliderSprites.RowBackground;
		component2.type = Image.Type.Simple;
		component2.raycastTarget = true;
		// ConfigureSubTabToggle calls this again; the second call finds the label and only
		// reapplies text and style.
		SetupSubTabLabel(gameObject.transform, chinese, english);
		return ConfigureSubTabToggle(gameObject.transform, chinese, english, anchoredPos, size);
	}

	private static void SetupSubTabLabel(Transform row, string chinese, string english)
	{
		Transform transform = row.Find("Text (TMP)");
		if (transform == null)
		{
			transform = CreateUiObject("Text (TMP)", row, typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI), typeof(LocalizedTextMeshProGui)).transform;
			RectTransform component = transform.GetComponent<RectTransform>();
			component.anchorMin = Vector2.zero;
			component.anchorMax = Vector2.one;
			component.offsetMin = (component.offsetMax = Vector2.zero);
		}
		TextMeshProUGUI component2 = transform.GetComponent<TextMeshProUGUI>();
		component2.text = chinese;
		component2.fontSize = 8f;
		component2.alignment = TextAlignmentOptions.Center;
		component2.color = new Color(0.8117648f, 0.6117647f, 0.38431376f, 1f);
		// Label ignores raycasts so clicks land on the tab's Image, the toggle's target graphic.
		component2.raycastTarget = false;
		if (UISettingSliderSprites.FontAsset != null)
		{
			component2.font = UISettingSliderSprites.FontAsset;
		}
		ApplyLocalizedStrings(transform.GetComponent<LocalizedTextMeshProGui>(), chinese, english);
	}

	/// <summary>
	/// Makes the whole row the clickable toggle, tinting its background image instead of showing a
	/// checkmark.
	/// </summary>
	private static Toggle ConfigureSubTabToggle(Transform row, string chinese, string english, Vector2 anchoredPos, Vector2 size)
	{
		if (row is RectTransform rectTransform)
		{
			rectTransform.anchorMin = (rectTransform.anchorMax = new Vector2(0.5f, 0.5f));
			rectTransform.pivot = new Vector2(0.5f, 0.5f);
			rectTransform.sizeDelta = size;
			rectTransform.anchoredPosition = anchoredPos;
		}
		SetupSubTabLabel(row, chinese, english);
		Image image = row.GetComponent<Image>();
		if (image != null)
		{
			if (image.sprite == null)
			{
				image.sprite = UISettingSliderSprites.RowBackground;
			}
			image.raycastTarget = true;
		}
		Transform transform = row.Find("Toggle");
		if (transform != null)
		{
			// A child "Toggle" from a toggle-style row is removed so it cannot take clicks meant
			// for the tab. Destroy takes effect at the end of the frame.
			UnityEngine.Object.Destroy(transform.gameObject);
		}
		Toggle toggle = row.GetComponent<Toggle>();
		if (toggle == null)
		{
			toggle = row.gameObject.AddComponent<Toggle>();
		}
		toggle.targetGraphic = image;
		toggle.graphic = null;
		toggle.transition = Selectable.Transition.ColorTint;
		ColorBlock colors = toggle.colors;
		// Tints multiply the background image's colour: faint at rest, brighter on hover, warm
		// when selected or pressed.
		colors.normalColor = new Color(1f, 1f, 1f, 0.35f);
		colors.highlightedColor = new Color(1f, 1f, 1f, 0.55f);
		colors.selectedColor = new Color(1f, 0.92f, 0.65f, 0.85f);
		colors.pressedColor = new Color(1f, 0.85f, 0.5f, 1f);
		toggle.colors = colors;
		return toggle;
	}

	/// <summary>
	/// Traditional Chinese reuses the given Chinese text and every other language the English text.
	/// </summary>
	private static void ApplyLocalizedStrings(LocalizedTextMeshProGui localized, string chinese, string english)
	{
		if (localized == null)
		{
			return;
		}
		if (localized.content == null)
		{
			localized.content = new LocalizedText();
		}
		localized.content.chinese = chinese;
		localized.content.english = english;
		localized.content.chineseTraditional = chinese;
		localized.content.japanese = english;
		localized.content.german = english;
		localized.content.french = english;
		localized.content.spanish = english;
		localized.content.portuguese = english;
		localized.content.russian = english;
		localized.content.italian = english;
		localized.content.korean = english;
	}

	private static GameObject CreateUiObject(string name, Transform parent, params Type[] components)
	{
		GameObject gameObject = new GameObject(name, components);
		// Children take the parent's layer so they stay visible to cameras whose culling mask
		// renders the parent.
		gameObject.layer = parent.gameObject.layer;
		// false keeps the local position, size and scale as set rather than compensating for the
		// parent's world transform.
		gameObject.transform.SetParent(parent, false);
		return gameObject;
	}
}
