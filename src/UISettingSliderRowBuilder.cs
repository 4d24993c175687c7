/*
 * Builds settings-menu rows under a parent transform: a label with a slider, a label with a
 * toggle, or a clickable sub-tab, all sharing sprites and a font from UISettingSliderSprites. Each
 * public method first looks up a child with the requested name and reuses it if present, so
 * repeated calls do not stack duplicate rows. New objects are made through CreateUiObject, and
 * each label is filled by ApplyLocalizedStrings, which writes the Chinese text to both Chinese
 * slots and the English text to every other language slot. Sub-tabs, unlike rows, are reconfigured
 * on every call, whether new or found.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal static class UISettingSliderRowBuilder
{
	/// <summary>
	/// Row size shared by slider and toggle rows; with the centered pivot, children are placed
	/// relative to the row center, which lies 183.5 from either edge.
	/// </summary>
	private const float RowWidth = 367f;

	private const float RowHeight = 17f;

	private const float SliderWidth = 149.7655f;

	private const float SliderHeight = 15f;

	/// <summary>
	/// Convenience overload giving a range of 0.5 to 2 with a starting value of 1.
	/// </summary>
	public static Slider EnsureRow(Transform parent, string rowName, string chinese, string english, Vector2 anchoredPos)
	{
		return EnsureRow(parent, rowName, chinese, english, anchoredPos, 0.5f, 2f, 1f);
	}

	/// <summary>
	/// Returns the Slider of an existing or newly built row; a found row only gets its range
	/// updated, keeping its label, position and current value, and the result is null if that row
	/// holds no Slider.
	/// </summary>
	public static Slider EnsureRow(Transform parent, string rowName, string chinese, string english, Vector2 anchoredPos, float min, float max, float defaultValue)
	{
		Transform existing = parent.Find(rowName);
		if (existing != null)
		{
			Slider existingSlider = existing.GetComponentInChildren<Slider>(true);
			if (existingSlider != null)
			{
				// Unity's Slider clamps its current value whenever min or max changes, so a stored
				// value outside the new range is pulled to the nearest end.
				existingSlider.minValue = min;
				existingSlider.maxValue = max;
			}
			return existingSlider;
		}
		GameObject row = CreateUiObject(rowName, parent, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
		RectTransform rowRect = row.GetComponent<RectTransform>();
		rowRect.anchorMin = (rowRect.anchorMax = new Vector2(0.5f, 0.5f));
		rowRect.pivot = new Vector2(0.5f, 0.5f);
		rowRect.sizeDelta = new Vector2(RowWidth, RowHeight);
		rowRect.anchoredPosition = anchoredPos;
		Image rowImage = row.GetComponent<Image>();
		rowImage.sprite = UISettingSliderSprites.RowBackground;
		rowImage.type = Image.Type.Simple;
		// The label spans x from -87.40851 - 81.0915 = -168.5 to -6.3 relative to the row center,
		// leaving 15 units of inset from the row's left edge at -183.5.
		GameObject label = CreateUiObject("Text (TMP)", row.transform, typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI), typeof(LocalizedTextMeshProGui));
		RectTransform labelRect = label.GetComponent<RectTransform>();
		labelRect.anchorMin = (labelRect.anchorMax = new Vector2(0.5f, 0.5f));
		labelRect.pivot = new Vector2(0.5f, 0.5f);
		labelRect.sizeDelta = new Vector2(162.183f, RowHeight);
		labelRect.anchoredPosition = new Vector2(-87.40851f, 0f);
		TextMeshProUGUI labelText = label.GetComponent<TextMeshProUGUI>();
		labelText.text = chinese;
		labelText.fontSize = 8f;
		labelText.alignment = TextAlignmentOptions.MidlineLeft;
		labelText.color = new Color(0.8117648f, 0.6117647f, 0.38431376f, 1f);
		// When no font asset is available, the label keeps TextMeshPro's default font.
		if (UISettingSliderSprites.FontAsset != null)
		{
			labelText.font = UISettingSliderSprites.FontAsset;
		}
		ApplyLocalizedStrings(label.GetComponent<LocalizedTextMeshProGui>(), chinese, english);
		GameObject sliderObject = CreateUiObject("Slider", row.transform, typeof(RectTransform), typeof(Slider));
		RectTransform sliderRect = sliderObject.GetComponent<RectTransform>();
		sliderRect.anchorMin = (sliderRect.anchorMax = new Vector2(0.5f, 0.5f));
		sliderRect.pivot = new Vector2(0.5f, 0.5f);
		sliderRect.sizeDelta = new Vector2(SliderWidth, SliderHeight);
		// The slider's right edge sits at 107.72267 + 74.88 ≈ 182.6, just inside the row's right
		// edge at 183.5.
		sliderRect.anchoredPosition = new Vector2(107.72267f, -0.40001678f);
		GameObject background = CreateUiObject("Background", sliderObject.transform, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
		RectTransform backgroundRect = background.GetComponent<RectTransform>();
		backgroundRect.anchorMin = new Vector2(0f, 0.25f);
		backgroundRect.anchorMax = new Vector2(0f, 0.25f);
		backgroundRect.pivot = new Vector2(0.5f, 0.5f);
		backgroundRect.sizeDelta = new Vector2(138f, 9f);
		// Anchored at the slider's left side, the center at x = 74.7 with width 138 makes the
		// track span 5.7 to 143.7 of the 149.77-wide slider.
		backgroundRect.anchoredPosition = new Vector2(74.7f, 3.8f);
		Image backgroundImage = background.GetComponent<Image>();
		backgroundImage.sprite = UISettingSliderSprites.SliderBackground;
		backgroundImage.type = Image.Type.Simple;
		GameObject fillArea = CreateUiObject("Fill Area", sliderObject.transform, typeof(RectTransform));
		RectTransform fillAreaRect = fillArea.GetComponent<RectTransform>();
		fillAreaRect.anchorMin = new Vector2(0f, 0.25f);
		fillAreaRect.anchorMax = new Vector2(1f, 0.75f);
		fillAreaRect.anchoredPosition = new Vector2(-5f, 0f);
		// Fill Area stretches across the slider, then the negative size delta makes it 20 units
		// narrower and the offset moves it 5 units left.
		fillAreaRect.sizeDelta = new Vector2(-20f, 0f);
		GameObject fill = CreateUiObject("Fill", fillArea.transform, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
		RectTransform fillRect = fill.GetComponent<RectTransform>();
		fillRect.anchorMin = Vector2.zero;
		fillRect.anchorMax = Vector2.one;
		fillRect.offsetMin = new Vector2(2.8f, 0.1f);
		fillRect.offsetMax = new Vector2(-0.79f, -3.6f);
		Image fillImage = fill.GetComponent<Image>();
		// With no sprite, the fill draws as a plain rectangle in the tint color.
		fillImage.sprite = null;
		fillImage.color = new Color(0.098039225f, 0.65882355f, 0.5176471f, 1f);
		GameObject handleSlideArea = CreateUiObject("Handle Slide Area", sliderObject.transform, typeof(RectTransform));
		RectTransform handleSlideAreaRect = handleSlideArea.GetComponent<RectTransform>();
		handleSlideAreaRect.anchorMin = Vector2.zero;
		handleSlideAreaRect.anchorMax = Vector2.one;
		handleSlideAreaRect.offsetMin = new Vector2(10f, 0f);
		// Insetting by 10 on each side keeps the handle's center within the travel range, so the
		// 8-wide handle stays inside the slider at both ends.
		handleSlideAreaRect.offsetMax = new Vector2(-10f, 0f);
		GameObject handle = CreateUiObject("Handle", handleSlideArea.transform, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
		RectTransform handleRect = handle.GetComponent<RectTransform>();
		// Only the size is set here; the Slider positions the handle's anchors from its value once
		// handleRect is assigned.
		handleRect.sizeDelta = new Vector2(8f, SliderHeight);
		Image handleImage = handle.GetComponent<Image>();
		handleImage.sprite = UISettingSliderSprites.SliderHandle;
		handleImage.type = Image.Type.Simple;
		Slider slider = sliderObject.GetComponent<Slider>();
		slider.fillRect = fillRect;
		slider.handleRect = handleRect;
		slider.targetGraphic = handleImage;
		slider.direction = Slider.Direction.LeftToRight;
		slider.minValue = min;
		slider.maxValue = max;
		// The value is assigned after min and max; set earlier, against the default 0 to 1 range,
		// a start value of 1.5 would be clamped to 1.
		slider.value = defaultValue;
		return slider;
	}

	/// <summary>
	/// A found row is returned as it is, with its isOn state untouched; the result is null if it
	/// holds no Toggle.
	/// </summary>
	public static Toggle EnsureToggleRow(Transform parent, string rowName, string chinese, string english, Vector2 anchoredPos, bool defaultOn = true)
	{
		Transform existing = parent.Find(rowName);
		if (existing != null)
		{
			return existing.GetComponentInChildren<Toggle>(true);
		}
		GameObject row = CreateUiObject(rowName, parent, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
		RectTransform rowRect = row.GetComponent<RectTransform>();
		rowRect.anchorMin = (rowRect.anchorMax = new Vector2(0.5f, 0.5f));
		rowRect.pivot = new Vector2(0.5f, 0.5f);
		rowRect.sizeDelta = new Vector2(RowWidth, RowHeight);
		rowRect.anchoredPosition = anchoredPos;
		Image rowImage = row.GetComponent<Image>();
		rowImage.sprite = UISettingSliderSprites.RowBackground;
		rowImage.type = Image.Type.Simple;
		GameObject label = CreateUiObject("Text (TMP)", row.transform, typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI), typeof(LocalizedTextMeshProGui));
		RectTransform labelRect = label.GetComponent<RectTransform>();
		labelRect.anchorMin = (labelRect.anchorMax = new Vector2(0.5f, 0.5f));
		labelRect.pivot = new Vector2(0.5f, 0.5f);
		labelRect.sizeDelta = new Vector2(161.02f, RowHeight);
		// This label spans about -161.02 to 0 relative to the row center, leaving the right half
		// of the row for the switch.
		labelRect.anchoredPosition = new Vector2(-80.509f, 0f);
		TextMeshProUGUI labelText = label.GetComponent<TextMeshProUGUI>();
		labelText.text = chinese;
		labelText.fontSize = 8f;
		labelText.alignment = TextAlignmentOptions.MidlineLeft;
		labelText.color = new Color(0.8117648f, 0.6117647f, 0.38431376f, 1f);
		if (UISettingSliderSprites.FontAsset != null)
		{
			labelText.font = UISettingSliderSprites.FontAsset;
		}
		ApplyLocalizedStrings(label.GetComponent<LocalizedTextMeshProGui>(), chinese, english);
		GameObject toggleObject = CreateUiObject("Toggle", row.transform, typeof(RectTransform), typeof(Toggle));
		RectTransform toggleRect = toggleObject.GetComponent<RectTransform>();
		toggleRect.anchorMin = (toggleRect.anchorMax = new Vector2(0.5f, 0.5f));
		toggleRect.pivot = new Vector2(0.5f, 0.5f);
		toggleRect.sizeDelta = new Vector2(160f, 20f);
		toggleRect.anchoredPosition = Vector2.zero;
		GameObject background = CreateUiObject("Background", toggleObject.transform, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
		RectTransform backgroundRect = background.GetComponent<RectTransform>();
		backgroundRect.anchorMin = new Vector2(0f, 1f);
		backgroundRect.anchorMax = new Vector2(0f, 1f);
		backgroundRect.pivot = new Vector2(0.5f, 0.5f);
		backgroundRect.sizeDelta = new Vector2(27f, 18f);
		// The Toggle object's left edge is at -80 in row coordinates, so the background's center
		// lands at -80 + 183.6 = 103.6; 10 down from the top of a 20-high box centers it
		// vertically.
		backgroundRect.anchoredPosition = new Vector2(183.6f, -10f);
		Image backgroundImage = background.GetComponent<Image>();
		backgroundImage.sprite = UISettingSliderSprites.ToggleBackground;
		backgroundImage.type = Image.Type.Simple;
		GameObject checkmark = CreateUiObject("Checkmark", background.transform, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
		RectTransform checkmarkRect = checkmark.GetComponent<RectTransform>();
		checkmarkRect.anchorMin = (checkmarkRect.anchorMax = new Vector2(0.5f, 0.5f));
		checkmarkRect.pivot = new Vector2(0.5f, 0.5f);
		// The checkmark is 15 by 11, inside the 27 by 18 background.
		checkmarkRect.sizeDelta = new Vector2(SliderHeight, 11f);
		checkmarkRect.anchoredPosition = Vector2.zero;
		Image checkmarkImage = checkmark.GetComponent<Image>();
		checkmarkImage.sprite = UISettingSliderSprites.ToggleCheckmark;
		checkmarkImage.type = Image.Type.Simple;
		Toggle toggle = toggleObject.GetComponent<Toggle>();
		toggle.targetGraphic = backgroundImage;
		toggle.graphic = checkmarkImage;
		toggle.isOn = defaultOn;
		return toggle;
	}

	/// <summary>
	/// Both branches end in ConfigureSubTabToggle, so an existing tab gets the requested position,
	/// size and text on every call.
	/// </summary>
	public static Toggle EnsureSubTabToggle(Transform parent, string tabName, string chinese, string english, Vector2 anchoredPos, Vector2 size)
	{
		Transform existing = parent.Find(tabName);
		if (existing != null)
		{
			return ConfigureSubTabToggle(existing, chinese, english, anchoredPos, size);
		}
		GameObject tab = CreateUiObject(tabName, parent, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Toggle));
		RectTransform tabRect = tab.GetComponent<RectTransform>();
		tabRect.anchorMin = (tabRect.anchorMax = new Vector2(0.5f, 0.5f));
		tabRect.pivot = new Vector2(0.5f, 0.5f);
		tabRect.sizeDelta = size;
		tabRect.anchoredPosition = anchoredPos;
		Image tabImage = tab.GetComponent<Image>();
		tabImage.sprite = UISettingSliderSprites.RowBackground;
		tabImage.type = Image.Type.Simple;
		tabImage.raycastTarget = true;
		SetupSubTabLabel(tab.transform, chinese, english);
		return ConfigureSubTabToggle(tab.transform, chinese, english, anchoredPos, size);
	}

	/// <summary>
	/// An existing label child is reused with its layout kept; only a newly made label is stretched
	/// to fill the tab.
	/// </summary>
	private static void SetupSubTabLabel(Transform row, string chinese, string english)
	{
		Transform label = row.Find("Text (TMP)");
		if (label == null)
		{
			label = CreateUiObject("Text (TMP)", row, typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI), typeof(LocalizedTextMeshProGui)).transform;
			RectTransform labelRect = label.GetComponent<RectTransform>();
			labelRect.anchorMin = Vector2.zero;
			labelRect.anchorMax = Vector2.one;
			labelRect.offsetMin = (labelRect.offsetMax = Vector2.zero);
		}
		TextMeshProUGUI labelText = label.GetComponent<TextMeshProUGUI>();
		labelText.text = chinese;
		labelText.fontSize = 8f;
		labelText.alignment = TextAlignmentOptions.Center;
		labelText.color = new Color(0.8117648f, 0.6117647f, 0.38431376f, 1f);
		// The label ignores raycasts so clicks fall through to the tab's Image, which is the
		// toggle's target graphic.
		labelText.raycastTarget = false;
		if (UISettingSliderSprites.FontAsset != null)
		{
			labelText.font = UISettingSliderSprites.FontAsset;
		}
		ApplyLocalizedStrings(label.GetComponent<LocalizedTextMeshProGui>(), chinese, english);
	}

	/// <summary>
	/// Turns the row object itself into the Toggle: the image becomes the tint target and there is
	/// no checkmark graphic.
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
		Transform childToggle = row.Find("Toggle");
		if (childToggle != null)
		{
			// A child named "Toggle", as EnsureToggleRow builds, is removed so the row itself
			// takes the clicks; Unity's Destroy takes effect at the end of the frame.
			UnityEngine.Object.Destroy(childToggle.gameObject);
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
		// The tint multiplies the image color, so the tab shows at 35% alpha at rest, 55% when
		// hovered, warm at 85% when selected and fully opaque when pressed.
		colors.normalColor = new Color(1f, 1f, 1f, 0.35f);
		colors.highlightedColor = new Color(1f, 1f, 1f, 0.55f);
		colors.selectedColor = new Color(1f, 0.92f, 0.65f, 0.85f);
		colors.pressedColor = new Color(1f, 0.85f, 0.5f, 1f);
		toggle.colors = colors;
		return toggle;
	}

	private static void ApplyLocalizedStrings(LocalizedTextMeshProGui localized, string chinese, string english)
	{
		// Labels without the localization component keep only the plain text set earlier.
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
		// The components are added as the object is created, so callers can read them with
		// GetComponent right away.
		GameObject gameObject = new GameObject(name, components);
		// Copies the parent's layer so the new element is handled under the same layer as the rest
		// of the menu.
		gameObject.layer = parent.gameObject.layer;
		// Passing false keeps the new object's local values instead of preserving world position,
		// so anchors and positions set next are relative to the parent.
		gameObject.transform.SetParent(parent, false);
		return gameObject;
	}
}
