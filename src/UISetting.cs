/*
 * Runs a five-tab settings panel that copies saved preferences into Unity UI widgets and writes
 * the user's edits back. On each enable it finds any unassigned controller widgets by row name and
 * rewires their listeners. It then loads values from AudioSave.Data and AppData.saveData while
 * isInit is false, so the change handlers ignore those assignments. Once isInit is true, each
 * handler passes its widget's value to AudioSave or AppData, and OnDisable saves AppData. Tabs
 * change through gamepad left/right or direct calls; each change toggles the matching content box
 * and highlights, raises OnTabChanged and tweens the horizontal scroll position.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISetting : UISingleton<UISetting>
{
	[SerializeField]
	private GameObject genricBox;

	[SerializeField]
	private GameObject videoBox;

	[SerializeField]
	private GameObject audioBox;

	[SerializeField]
	private GameObject otherBox;

	[SerializeField]
	private GameObject controllerBox;

	[SerializeField]
	private GameObject genricSelected;

	[SerializeField]
	private GameObject videoSelected;

	[SerializeField]
	private GameObject audioSelected;

	[SerializeField]
	private GameObject otherSelected;

	[SerializeField]
	private GameObject controllerSelected;

	[SerializeField]
	private Slider mainVolume;

	[SerializeField]
	private Slider bgVolume;

	[SerializeField]
	private Slider effectVolume;

	[SerializeField]
	private Slider moveStickSensitivitySlider;

	[SerializeField]
	private Slider uiCursorSensitivitySlider;

	[SerializeField]
	private Slider stickDeadzoneSlider;

	[SerializeField]
	private Toggle gamepadRumbleToggle;

	[SerializeField]
	private Slider gamepadRumbleIntensitySlider;

	[SerializeField]
	private Toggle bagItemAutoSnapToggle;

	[SerializeField]
	private Toggle bagItemSnapRightStickToggle;

	[SerializeField]
	private Toggle muted;

	[SerializeField]
	private Toggle pixelFont;

	[SerializeField]
	private TMP_Dropdown language;

	[SerializeField]
	private TMP_Dropdown fullscreenMode;

	[SerializeField]
	private TMP_Dropdown screenMode;

	[SerializeField]
	private Toggle showDamage;

	[SerializeField]
	private Toggle autoAttack;

	[SerializeField]
	private Toggle openPromt;

	[SerializeField]
	private Slider weaponOpaticSlider;

	[SerializeField]
	private Slider magicOpaticSlider;

	[SerializeField]
	private Image SelectedGenric;

	[SerializeField]
	private Image SelectedVideo;

	[SerializeField]
	private Image SelectedAudio;

	[SerializeField]
	private Image SelectedOther;

	[SerializeField]
	private Image SelectedController;

	[SerializeField]
	private ScrollRect scrollRect;

	/// <summary>
	/// Resolutions behind the screenMode dropdown, in the same order as its options, so a dropdown
	/// index maps directly to an entry here; UpdateScreenModeOptions rebuilds it.
	/// </summary>
	private readonly List<Resolution> availableResolutions = new List<Resolution>();

	/// <summary>
	/// Number of tabs; SetTable handles indices 0 to 4, and ScrollToTab divides by TabCount - 1 to
	/// spread them across the scroll range.
	/// </summary>
	private const int TabCount = 5;

	/// <summary>
	/// False while OnEnable pushes saved values into widgets and after OnDisable; every change
	/// handler returns early while it is false, so loading does not write values back or trigger
	/// saves.
	/// </summary>
	private bool isInit;

	/// <summary>
	/// Current tab, kept across disable and enable so reopening the panel scrolls back to the last
	/// tab shown.
	/// </summary>
	private int tabIndex;

	/// <summary>
	/// Bounds for the resolutions offered in the dropdown; a mode smaller than 1280x720 or larger
	/// than 3840x2160 in either dimension is dropped.
	/// </summary>
	private const int MinResolutionWidth = 1280;

	private const int MinResolutionHeight = 720;

	private const int MaxResolutionWidth = 3840;

	private const int MaxResolutionHeight = 2160;

	public int CurrentTabIndex => tabIndex;

	/// <summary>
	/// Gives code in the same assembly access to the controller tab's content object.
	/// </summary>
	internal GameObject ControllerContentBox => controllerBox;

	/// <summary>
	/// Raised by SetTable with the new tab index, after visibility has been switched.
	/// </summary>
	public event Action<int> OnTabChanged;

	private void OnEnable()
	{
		// Cleared first so that every handler ignores the value assignments below, which fire the
		// widgets' onValueChanged events.
		isInit = false;
		// Binding must run before wiring and loading, because both skip controller widgets that
		// are still null.
		BindControllerSettings();
		WireControllerSettingsListeners();
		WireOpacitySettingsListeners();
		mainVolume.value = AudioSave.Data.masterVolume;
		bgVolume.value = AudioSave.Data.musicVolume;
		effectVolume.value = AudioSave.Data.sfxVolume;
		// Index 0 is the borderless fullscreen window; every other Unity mode, including exclusive
		// fullscreen and maximized window, shows as 1.
		fullscreenMode.value = ((Screen.fullScreenMode == FullScreenMode.FullScreenWindow) ? 0 : 1);
		// Labels are looked up in the prompts database on each enable.
		UpdateFullscreenModeOptions();
		// The resolution list must be rebuilt before GetScreenMode runs, because that method
		// searches availableResolutions for the current screen size.
		UpdateScreenModeOptions();
		screenMode.value = GetScreenMode();
		language.value = GetLanguageDropdownValue();
		muted.isOn = AudioSave.Data.isMuted;
		pixelFont.isOn = AudioSave.Data.isPixelFont;
		showDamage.isOn = AudioSave.Data.isShowDamage;
		openPromt.isOn = AudioSave.Data.openKeyPrompt;
		// The toggle is the inverse of the saved flag: on means attacks do not follow the mouse
		// direction.
		autoAttack.isOn = !AudioSave.Data.isAttackMouseDirection;
		if (moveStickSensitivitySlider != null)
		{
			moveStickSensitivitySlider.value = AudioSave.Data.moveStickSensitivity;
		}
		if (uiCursorSensitivitySlider != null)
		{
			uiCursorSensitivitySlider.value = AudioSave.Data.uiCursorSensitivity;
		}
		if (stickDeadzoneSlider != null)
		{
			stickDeadzoneSlider.value = AudioSave.Data.stickDeadzone;
		}
		if (gamepadRumbleToggle != null)
		{
			gamepadRumbleToggle.isOn = AudioSave.Data.enableGamepadRumble;
		}
		if (gamepadRumbleIntensitySlider != null)
		{
			gamepadRumbleIntensitySlider.value = AudioSave.Data.gamepadRumbleIntensity;
		}
		if (bagItemAutoSnapToggle != null)
		{
			bagItemAutoSnapToggle.isOn = AudioSave.Data.enableBagItemSnap;
		}
		if (bagItemSnapRightStickToggle != null)
		{
			bagItemSnapRightStickToggle.isOn = AudioSave.Data.bagItemSnapUseRightStick;
		}
		if (weaponOpaticSlider != null)
		{
			weaponOpaticSlider.value = AppData.saveData.weaponOpatic;
		}
		if (magicOpaticSlider != null)
		{
			magicOpaticSlider.value = AppData.saveData.magicOpatic;
		}
		// From here on the handlers react, so any later widget change is written back.
		isInit = true;
		// Restores the scroll position for the remembered tab; it does not call SetTable, so the
		// content boxes keep their current active state.
		ScrollToTab(tabIndex);
	}

	/// <summary>
	/// Fills controller widget fields left empty in the inspector. It looks up a named row under
	/// controllerBox and takes the first Slider or Toggle on or beneath it, inactive ones included.
	/// Fields already assigned are kept, and a missing row leaves the field null, which later code
	/// checks for. Does nothing when controllerBox is unset.
	/// </summary>
	private void BindControllerSettings()
	{
		if (!(controllerBox == null))
		{
			if (moveStickSensitivitySlider == null)
			{
				Transform row = UISettingControllerBox.FindSettingRow(controllerBox.transform, "MoveStickSensitivity");
				if (row != null)
				{
					moveStickSensitivitySlider = row.GetComponentInChildren<Slider>(includeInactive: true);
				}
			}
			if (uiCursorSensitivitySlider == null)
			{
				Transform row = UISettingControllerBox.FindSettingRow(controllerBox.transform, "UiCursorSensitivity");
				if (row != null)
				{
					uiCursorSensitivitySlider = row.GetComponentInChildren<Slider>(includeInactive: true);
				}
			}
			if (stickDeadzoneSlider == null)
			{
				Transform row = UISettingControllerBox.FindSettingRow(controllerBox.transform, "StickDeadzone");
				if (row != null)
				{
					stickDeadzoneSlider = row.GetComponentInChildren<Slider>(includeInactive: true);
				}
			}
			if (gamepadRumbleToggle == null)
			{
				Transform row = UISettingControllerBox.FindSettingRow(controllerBox.transform, "GamepadRumble");
				if (row != null)
				{
					gamepadRumbleToggle = row.GetComponentInChildren<Toggle>(includeInactive: true);
				}
			}
			if (gamepadRumbleIntensitySlider == null)
			{
				Transform row = UISettingControllerBox.FindSettingRow(controllerBox.transform, "GamepadRumbleIntensity");
				if (row != null)
				{
					gamepadRumbleIntensitySlider = row.GetComponentInChildren<Slider>(includeInactive: true);
				}
			}
			if (bagItemAutoSnapToggle == null)
			{
				Transform row = UISettingControllerBox.FindSettingRow(controllerBox.transform, "BagItemAutoSnap");
				if (row != null)
				{
					bagItemAutoSnapToggle = row.GetComponentInChildren<Toggle>(includeInactive: true);
				}
			}
			if (bagItemSnapRightStickToggle == null)
			{
				Transform row = UISettingControllerBox.FindSettingRow(controllerBox.transform, "BagItemSnapRightStick");
				if (row != null)
				{
					bagItemSnapRightStickToggle = row.GetComponentInChildren<Toggle>(includeInactive: true);
				}
			}
		}
	}

	/// <summary>
	/// Each enable removes the runtime listeners added last time before adding new ones, so
	/// repeated enables never stack duplicate handlers. The slider callbacks discard the float, and
	/// the handlers read the widget directly.
	/// </summary>
	private void WireControllerSettingsListeners()
	{
		if (moveStickSensitivitySlider != null)
		{
			moveStickSensitivitySlider.onValueChanged.RemoveAllListeners();
			moveStickSensitivitySlider.onValueChanged.AddListener(delegate
			{
				OnMoveStickSensitivityChange();
			});
		}
		if (uiCursorSensitivitySlider != null)
		{
			uiCursorSensitivitySlider.onValueChanged.RemoveAllListeners();
			uiCursorSensitivitySlider.onValueChanged.AddListener(delegate
			{
				OnUiCursorSensitivityChange();
			});
		}
		if (stickDeadzoneSlider != null)
		{
			stickDeadzoneSlider.onValueChanged.RemoveAllListeners();
			stickDeadzoneSlider.onValueChanged.AddListener(delegate
			{
				OnStickDeadzoneChange();
			});
		}
		if (gamepadRumbleToggle != null)
		{
			gamepadRumbleToggle.onValueChanged.RemoveAllListeners();
			// The rumble toggle and both snap toggles pass their bool straight in, but the
			// handlers ignore it and read the widgets again.
			gamepadRumbleToggle.onValueChanged.AddListener(OnGamepadRumbleChange);
		}
		if (gamepadRumbleIntensitySlider != null)
		{
			gamepadRumbleIntensitySlider.onValueChanged.RemoveAllListeners();
			gamepadRumbleIntensitySlider.onValueChanged.AddListener(delegate
			{
				OnGamepadRumbleIntensityChange();
			});
		}
		if (bagItemAutoSnapToggle != null)
		{
			bagItemAutoSnapToggle.onValueChanged.RemoveAllListeners();
			// Both snap toggles share one handler, which sends the pair of current values
			// together.
			bagItemAutoSnapToggle.onValueChanged.AddListener(OnBagItemSnapSettingsChange);
		}
		if (bagItemSnapRightStickToggle != null)
		{
			bagItemSnapRightStickToggle.onValueChanged.RemoveAllListeners();
			bagItemSnapRightStickToggle.onValueChanged.AddListener(OnBagItemSnapSettingsChange);
		}
	}

	private void WireOpacitySettingsListeners()
	{
		if (weaponOpaticSlider != null)
		{
			weaponOpaticSlider.onValueChanged.RemoveAllListeners();
			weaponOpaticSlider.onValueChanged.AddListener(delegate
			{
				OnWeaponOpaticChange();
			});
		}
		if (magicOpaticSlider != null)
		{
			magicOpaticSlider.onValueChanged.RemoveAllListeners();
			magicOpaticSlider.onValueChanged.AddListener(delegate
			{
				OnMagicOpaticChange();
			});
		}
	}

	/// <summary>
	/// Gamepad left/right steps through tabs on every frame the panel is active; left wins if both
	/// report pressed.
	/// </summary>
	private void Update()
	{
		if (GameInput.UILeftPressed())
		{
			PreviousTab();
		}
		else if (GameInput.UIRightPressed())
		{
			NextTab();
		}
	}

	public void NextTab()
	{
		// Wraps from the last tab (4) back to 0; PreviousTab wraps from 0 to 4.
		tabIndex = ((tabIndex < 4) ? (tabIndex + 1) : 0);
		SetTable(tabIndex);
	}

	public void PreviousTab()
	{
		tabIndex = ((tabIndex > 0) ? (tabIndex - 1) : 4);
		SetTable(tabIndex);
	}

	private void ScrollToTab(int index)
	{
		if (!(scrollRect == null))
		{
			// Spreads the tabs evenly over the 0..1 horizontal range: with five tabs, index 2
			// gives 2 / 4 = 0.5 and index 4 gives 1.
			float value = (float)index / (float)(TabCount - 1);
			// A 0.2 second DOTween tween; SetUpdate(true) makes it run independently of
			// Time.timeScale, so it still animates while the game is paused.
			scrollRect.DOHorizontalNormalizedPos(value, 0.2f).SetUpdate(isIndependentUpdate: true);
		}
	}

	public void Close()
	{
		// Closing goes through UIManager, which closes its top UI.
		UISingleton<UIManager>.Instance.CloseTopUI();
	}

	private void OnDisable()
	{
		// Saves AppData, which holds the weapon and magic opacity values, only if OnEnable
		// completed; the AudioSave-backed settings go to AudioSave as they change.
		if (isInit)
		{
			AppData.SaveData();
		}
		Debug.Log("OnDisable");
		isInit = false;
	}

	public void OnSliderMainChange()
	{
		if (isInit)
		{
			// Sends all three slider values at once, so whichever volume slider triggers this, the
			// full set is written.
			AudioSave.SetVolume(mainVolume.value, bgVolume.value, effectVolume.value);
		}
	}

	public void OnWeaponOpaticChange()
	{
		if (!(!isInit || weaponOpaticSlider == null))
		{
			AppData.saveData.weaponOpatic = weaponOpaticSlider.value;
			// Applies the new opacity to the live character straight away; the null-conditional
			// chain skips this when any link is null.
			PlayerWeaponAttackBase playerWeaponAttackBase = Singleton<PlayerManager>.Instance?.Character?.playerWeaponAttackBase;
			if (playerWeaponAttackBase != null)
			{
				playerWeaponAttackBase.UpdateWeaponOpacity();
			}
		}
	}

	public void OnMagicOpaticChange()
	{
		if (!(!isInit || magicOpaticSlider == null))
		{
			// Only stored in save data, with nothing refreshed here; it reaches disk when
			// OnDisable saves AppData.
			AppData.saveData.magicOpatic = magicOpaticSlider.value;
		}
	}

	public void OnMoveStickSensitivityChange()
	{
		if (!isInit || moveStickSensitivitySlider == null)
		{
			return;
		}
		// AudioSave takes both sensitivities together, so the other value comes from its slider
		// or, if that slider was never bound, from the saved value.
		float uiCursorSensitivity = ((uiCursorSensitivitySlider != null) ? uiCursorSensitivitySlider.value : AudioSave.Data.uiCursorSensitivity);
		AudioSave.SetGamepadSensitivity(moveStickSensitivitySlider.value, uiCursorSensitivity);
	}

	public void OnUiCursorSensitivityChange()
	{
		if (isInit && !(uiCursorSensitivitySlider == null))
		{
			float moveStickSensitivity = ((moveStickSensitivitySlider != null) ? moveStickSensitivitySlider.value : AudioSave.Data.moveStickSensitivity);
			AudioSave.SetGamepadSensitivity(moveStickSensitivity, uiCursorSensitivitySlider.value);
		}
	}

	public void OnStickDeadzoneChange()
	{
		if (!(!isInit || stickDeadzoneSlider == null))
		{
			AudioSave.SetStickDeadzone(stickDeadzoneSlider.value);
		}
	}

	public void OnGamepadRumbleChange(bool val)
	{
		if (isInit && !(gamepadRumbleToggle == null))
		{
			// Pairs the toggle state with the intensity; when the intensity slider is missing, the
			// saved intensity is reused.
			float intensity = ((gamepadRumbleIntensitySlider != null) ? gamepadRumbleIntensitySlider.value : AudioSave.Data.gamepadRumbleIntensity);
			AudioSave.SetGamepadRumble(gamepadRumbleToggle.isOn, intensity);
		}
	}

	public void OnGamepadRumbleIntensityChange()
	{
		if (isInit && !(gamepadRumbleIntensitySlider == null))
		{
			// The same pairing in reverse: the saved enabled flag stands in when the toggle is
			// missing.
			bool enabled = ((gamepadRumbleToggle != null) ? gamepadRumbleToggle.isOn : AudioSave.Data.enableGamepadRumble);
			AudioSave.SetGamepadRumble(enabled, gamepadRumbleIntensitySlider.value);
		}
	}

	public void OnBagItemSnapSettingsChange(bool a)
	{
		if (isInit)
		{
			// A missing toggle falls back to its saved value, so changing one snap setting never
			// resets the other.
			bool enable = ((bagItemAutoSnapToggle != null) ? bagItemAutoSnapToggle.isOn : AudioSave.Data.enableBagItemSnap);
			bool useRightStick = ((bagItemSnapRightStickToggle != null) ? bagItemSnapRightStickToggle.isOn : AudioSave.Data.bagItemSnapUseRightStick);
			AudioSave.SetBagItemSnap(enable, useRightStick);
		}
	}

	public void OnScreenModeChange(int val)
	{
		if (isInit && !(screenMode == null))
		{
			// Reads the dropdown's own value rather than the argument; the bounds check skips an
			// index with no matching resolution.
			int value = screenMode.value;
			if (value >= 0 && value < availableResolutions.Count)
			{
				Resolution resolution = availableResolutions[value];
				SetResolution(resolution.width, resolution.height);
			}
		}
	}

	/// <summary>
	/// Rebuilds the resolution dropdown from Screen.resolutions. Entries outside the min/max bounds
	/// are dropped, and the HashSet keeps only the first entry for each width/height pair, so modes
	/// that differ only in refresh rate appear once.
	/// </summary>
	private void UpdateScreenModeOptions()
	{
		if (screenMode == null)
		{
			return;
		}
		availableResolutions.Clear();
		HashSet<(int, int)> hashSet = new HashSet<(int, int)>();
		Resolution[] resolutions = Screen.resolutions;
		foreach (Resolution resolution in resolutions)
		{
			if (resolution.width >= MinResolutionWidth && resolution.height >= MinResolutionHeight && resolution.width <= MaxResolutionWidth && resolution.height <= MaxResolutionHeight && hashSet.Add((resolution.width, resolution.height)))
			{
				availableResolutions.Add(resolution);
			}
		}
		// If no mode qualifies, offers only 3840x2160 and 1280x720 so the list is never empty.
		if (availableResolutions.Count == 0)
		{
			availableResolutions.Add(new Resolution
			{
				width = MaxResolutionWidth,
				height = MaxResolutionHeight
			});
			availableResolutions.Add(new Resolution
			{
				width = MinResolutionWidth,
				height = MinResolutionHeight
			});
		}
		// Sorts by largest pixel area first and breaks ties by greater width: 1920x1080 (2,073,600
		// pixels) comes before 1600x900 (1,440,000), so index 0 is the largest mode.
		availableResolutions.Sort((Resolution a, Resolution b) => (b.width * b.height).CompareTo(a.width * a.height) switch
		{
			0 => b.width.CompareTo(a.width), 
			var num => num, 
		});
		List<TMP_Dropdown.OptionData> list = new List<TMP_Dropdown.OptionData>(availableResolutions.Count);
		for (int j = 0; j < availableResolutions.Count; j++)
		{
			Resolution resolution2 = availableResolutions[j];
			list.Add(new TMP_Dropdown.OptionData($"{resolution2.width} x {resolution2.height}"));
		}
		// OnEnable sets screenMode.value from GetScreenMode after this rebuild.
		screenMode.ClearOptions();
		screenMode.AddOptions(list);
		screenMode.RefreshShownValue();
	}

	/// <summary>
	/// Maps the current language to its dropdown index; the order must match the switch in
	/// OnLanguageChange, and any language not listed shows as English (1).
	/// </summary>
	public int GetLanguageDropdownValue()
	{
		return LanguageManager.GetLanguage() switch
		{
			LanguageManager.Language.Chinese => 0, 
			LanguageManager.Language.English => 1, 
			LanguageManager.Language.Spanish => 2, 
			LanguageManager.Language.German => 3, 
			LanguageManager.Language.French => 4, 
			LanguageManager.Language.Italian => 5, 
			LanguageManager.Language.Portuguese => 6, 
			LanguageManager.Language.Russian => 7, 
			LanguageManager.Language.Japanese => 8, 
			LanguageManager.Language.Korean => 9, 
			LanguageManager.Language.ChineseTraditional => 10, 
			_ => 1, 
		};
	}

	public int GetScreenMode()
	{
		// Returns the index of the entry that matches the current screen size exactly, or 0, the
		// largest listed resolution, when none matches.
		for (int i = 0; i < availableResolutions.Count; i++)
		{
			Resolution resolution = availableResolutions[i];
			if (resolution.width == Screen.width && resolution.height == Screen.height)
			{
				return i;
			}
		}
		return 0;
	}

	public void SetResolution(int width, int height)
	{
		// Changes only the size; the current fullscreen mode is passed back unchanged.
		Screen.SetResolution(width, height, Screen.fullScreenMode);
	}

	public void OnFullScreenModeChange(int val)
	{
		if (isInit)
		{
			// Index 0 selects the borderless fullscreen window and 1 selects windowed; other
			// values change nothing.
			if (fullscreenMode.value == 0)
			{
				Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
			}
			else if (fullscreenMode.value == 1)
			{
				Screen.fullScreenMode = FullScreenMode.Windowed;
			}
		}
	}

	public void OnLanguageChange(int val)
	{
		if (isInit)
		{
			// The index order mirrors GetLanguageDropdownValue; a value outside 0 to 10 leaves the
			// language unchanged, though the labels below are still refreshed.
			switch (language.value)
			{
			case 0:
				LanguageManager.SetLanguage(LanguageManager.Language.Chinese);
				break;
			case 1:
				LanguageManager.SetLanguage(LanguageManager.Language.English);
				break;
			case 2:
				LanguageManager.SetLanguage(LanguageManager.Language.Spanish);
				break;
			case 3:
				LanguageManager.SetLanguage(LanguageManager.Language.German);
				break;
			case 4:
				LanguageManager.SetLanguage(LanguageManager.Language.French);
				break;
			case 5:
				LanguageManager.SetLanguage(LanguageManager.Language.Italian);
				break;
			case 6:
				LanguageManager.SetLanguage(LanguageManager.Language.Portuguese);
				break;
			case 7:
				LanguageManager.SetLanguage(LanguageManager.Language.Russian);
				break;
			case 8:
				LanguageManager.SetLanguage(LanguageManager.Language.Japanese);
				break;
			case 9:
				LanguageManager.SetLanguage(LanguageManager.Language.Korean);
				break;
			case 10:
				LanguageManager.SetLanguage(LanguageManager.Language.ChineseTraditional);
				break;
			}
			// The fullscreen option labels are looked up again after the language switch.
			UpdateFullscreenModeOptions();
		}
	}

	/// <summary>
	/// Makes sure the dropdown has at least two options, then sets their text from the prompts
	/// database and uses the lookup key itself when no entry is found.
	/// </summary>
	private void UpdateFullscreenModeOptions()
	{
		if (fullscreenMode == null)
		{
			return;
		}
		if (fullscreenMode.options == null || fullscreenMode.options.Count < 2)
		{
			fullscreenMode.options = new List<TMP_Dropdown.OptionData>
			{
				new TMP_Dropdown.OptionData(""),
				new TMP_Dropdown.OptionData("")
			};
		}
		PromptData data = Singleton<DataSource>.Instance.promptsDatabase.GetData("全屏模式");
		PromptData data2 = Singleton<DataSource>.Instance.promptsDatabase.GetData("窗口模式");
		fullscreenMode.options[0].text = ((data != null) ? data.Content : "全屏模式");
		fullscreenMode.options[1].text = ((data2 != null) ? data2.Content : "窗口模式");
		fullscreenMode.RefreshShownValue();
	}

	public void OnAutoAttackChange(bool val)
	{
		if (isInit)
		{
			if (autoAttack.isOn)
			{
				// Inverted: the toggle being on clears isAttackMouseDirection.
				AudioSave.Data.isAttackMouseDirection = false;
			}
			else
			{
				AudioSave.Data.isAttackMouseDirection = true;
			}
			AudioSave.Save();
		}
	}

	public void OnPromtChange(bool val)
	{
		if (isInit)
		{
			if (openPromt.isOn)
			{
				AudioSave.Data.openKeyPrompt = true;
			}
			else
			{
				AudioSave.Data.openKeyPrompt = false;
			}
			AudioSave.Save();
		}
	}

	public void OnDamageChange(bool val)
	{
		if (isInit)
		{
			if (showDamage.isOn)
			{
				AudioSave.Data.isShowDamage = true;
			}
			else
			{
				AudioSave.Data.isShowDamage = false;
			}
			AudioSave.Save();
		}
	}

	public void OnPixelFontChange(bool val)
	{
		if (isInit)
		{
			if (pixelFont.isOn)
			{
				AudioSave.Data.isPixelFont = true;
			}
			else
			{
				AudioSave.Data.isPixelFont = false;
			}
			AudioSave.Save();
			// After saving, also raises EventBus.FontChanged.
			EventBus.FontChanged();
		}
	}

	public void OnMutedChange(bool val)
	{
		if (isInit)
		{
			if (muted.isOn)
			{
				AudioSave.SetMute(mute: true);
			}
			else
			{
				AudioSave.SetMute(mute: false);
			}
			AudioSave.Save();
		}
	}

	/// <summary>
	/// Flips the saved pixel-font flag and saves, without checking isInit, updating the pixelFont
	/// toggle or raising EventBus.FontChanged.
	/// </summary>
	public void SetPixelFont()
	{
		AudioSave.Data.isPixelFont = !AudioSave.Data.isPixelFont;
		AudioSave.Save();
	}

	/// <summary>
	/// Shows one content box, its selected marker and its highlight image for the given index, and
	/// hides the other four of each. An index outside 0 to 4 leaves visibility untouched but is
	/// still stored, reported through OnTabChanged and scrolled to. All fifteen box, marker and
	/// image references must be assigned.
	/// </summary>
	public void SetTable(int index)
	{
		tabIndex = index;
		if (index == 0)
		{
			genricBox.SetActive(value: true);
			videoBox.SetActive(value: false);
			audioBox.SetActive(value: false);
			otherBox.SetActive(value: false);
			controllerBox.SetActive(value: false);
			genricSelected.SetActive(value: true);
			videoSelected.SetActive(value: false);
			audioSelected.SetActive(value: false);
			otherSelected.SetActive(value: false);
			controllerSelected.SetActive(value: false);
			SelectedGenric.gameObject.SetActive(value: true);
			SelectedVideo.gameObject.SetActive(value: false);
			SelectedAudio.gameObject.SetActive(value: false);
			SelectedOther.gameObject.SetActive(value: false);
			SelectedController.gameObject.SetActive(value: false);
		}
		else if (index == 1)
		{
			genricBox.SetActive(value: false);
			videoBox.SetActive(value: true);
			audioBox.SetActive(value: false);
			otherBox.SetActive(value: false);
			controllerBox.SetActive(value: false);
			genricSelected.SetActive(value: false);
			videoSelected.SetActive(value: true);
			audioSelected.SetActive(value: false);
			otherSelected.SetActive(value: false);
			controllerSelected.SetActive(value: false);
			SelectedGenric.gameObject.SetActive(value: false);
			SelectedVideo.gameObject.SetActive(value: true);
			SelectedAudio.gameObject.SetActive(value: false);
			SelectedOther.gameObject.SetActive(value: false);
			SelectedController.gameObject.SetActive(value: false);
		}
		else if (index == 2)
		{
			genricBox.SetActive(value: false);
			videoBox.SetActive(value: false);
			audioBox.SetActive(value: true);
			otherBox.SetActive(value: false);
			controllerBox.SetActive(value: false);
			genricSelected.SetActive(value: false);
			videoSelected.SetActive(value: false);
			audioSelected.SetActive(value: true);
			otherSelected.SetActive(value: false);
			controllerSelected.SetActive(value: false);
			SelectedGenric.gameObject.SetActive(value: false);
			SelectedVideo.gameObject.SetActive(value: false);
			SelectedAudio.gameObject.SetActive(value: true);
			SelectedOther.gameObject.SetActive(value: false);
			SelectedController.gameObject.SetActive(value: false);
		}
		else if (index == 3)
		{
			genricBox.SetActive(value: false);
			videoBox.SetActive(value: false);
			audioBox.SetActive(value: false);
			otherBox.SetActive(value: true);
			controllerBox.SetActive(value: false);
			genricSelected.SetActive(value: false);
			videoSelected.SetActive(value: false);
			audioSelected.SetActive(value: false);
			otherSelected.SetActive(value: true);
			controllerSelected.SetActive(value: false);
			SelectedGenric.gameObject.SetActive(value: false);
			SelectedVideo.gameObject.SetActive(value: false);
			SelectedAudio.gameObject.SetActive(value: false);
			SelectedOther.gameObject.SetActive(value: true);
			SelectedController.gameObject.SetActive(value: false);
		}
		else if (index == 4)
		{
			genricBox.SetActive(value: false);
			videoBox.SetActive(value: false);
			audioBox.SetActive(value: false);
			otherBox.SetActive(value: false);
			controllerBox.SetActive(value: true);
			genricSelected.SetActive(value: false);
			videoSelected.SetActive(value: false);
			audioSelected.SetActive(value: false);
			otherSelected.SetActive(value: false);
			controllerSelected.SetActive(value: true);
			SelectedGenric.gameObject.SetActive(value: false);
			SelectedVideo.gameObject.SetActive(value: false);
			SelectedAudio.gameObject.SetActive(value: false);
			SelectedOther.gameObject.SetActive(value: false);
			SelectedController.gameObject.SetActive(value: true);
		}
		// Raised after visibility changes, so listeners see the new tab already shown.
		this.OnTabChanged?.Invoke(tabIndex);
		ScrollToTab(index);
	}
}
