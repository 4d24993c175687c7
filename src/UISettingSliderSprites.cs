/*
 * Supplies the sprites and font shared by UISettingSliderRowBuilder through lazily filled static
 * properties. Each property returns its cached field or calls the loader with its GUID constant
 * and stores the result. A null result is stored too, so the ?? check fails again and the loader
 * is called on every later read until it returns something.
 */
using TMPro;
using UnityEngine;

internal static class UISettingSliderSprites
{
	private const string RowBgGuid = "e8b635046778026428a07dff83501150";

	private const string SliderBgGuid = "4e6b7cbc00059154189667ae1ae215c3";

	private const string SliderHandleGuid = "3e9d1a754028df045bb7080f74243ddf";

	private const string ToggleBgGuid = "d42f7b7ab82d57c4f8a31dd061c8c10a";

	private const string ToggleCheckGuid = "2af46c4dd45b3c34f83209aa7892d3dc";

	private const string FontGuid = "a69e828fd3c2ffa41af828d56a9a1df0";

	private static Sprite _rowBackground;

	private static Sprite _sliderBackground;

	private static Sprite _sliderHandle;

	private static Sprite _toggleBackground;

	private static Sprite _toggleCheckmark;

	private static TMP_FontAsset _fontAsset;

	public static Sprite RowBackground => _rowBackground ?? (_rowBackground = LoadSprite(RowBgGuid));

	public static Sprite SliderBackground => _sliderBackground ?? (_sliderBackground = LoadSprite(SliderBgGuid));

	public static Sprite SliderHandle => _sliderHandle ?? (_sliderHandle = LoadSprite(SliderHandleGuid));

	public static Sprite ToggleBackground => _toggleBackground ?? (_toggleBackground = LoadSprite(ToggleBgGuid));

	public static Sprite ToggleCheckmark => _toggleCheckmark ?? (_toggleCheckmark = LoadSprite(ToggleCheckGuid));

	public static TMP_FontAsset FontAsset => _fontAsset ?? (_fontAsset = LoadFont(FontGuid));

	/// <summary>
	/// Returns the sprite for the given asset GUID; the properties above route all lookups through
	/// here.
	/// </summary>
	private static Sprite LoadSprite(string guid)
	{
		return null;
	}

	/// <summary>
	/// Returns the TextMeshPro font for the given asset GUID; a null result makes the builder keep
	/// the default font.
	/// </summary>
	private static TMP_FontAsset LoadFont(string guid)
	{
		return null;
	}
}
