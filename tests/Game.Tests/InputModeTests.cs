/*
 * Drives the test input devices and checks that the last device used sets InputModeState, the
 * icons of a UISettingInputType, the keyboard hints' alpha and the player's movement. Scene builds
 * the managers and the icon component; the first test also runs the runtime initializers first, so
 * the event system's input module is replaced.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.UI;
using Xunit;

/// <summary>Job 40: the input mode follows the device last used (polled each frame by UIManager, a screen open or not)
/// and the UI input module is set up when a scene loads.</summary>
public class InputModeTests : GameTest
{
    PlayerManager player;
    GameObject keyboardIcon, gamepadIcon;

    /// <summary>
    /// The UISettingInputType is created with false and activated only after both icon fields point
    /// at fresh objects, then one Step lets it run.
    /// </summary>
    void Scene()
    {
        player = MenuScene.Managers();
        keyboardIcon = new GameObject("KeyboardIcon");
        gamepadIcon = new GameObject("GamepadIcon");
        var icons = BattleScene.Object(null, "InputType", false, typeof(UISettingInputType)).GetComponent<UISettingInputType>();
        BattleScene.Set(icons, "keyboardIcon", keyboardIcon);
        BattleScene.Set(icons, "gamepadIcon", gamepadIcon).gameObject.SetActive(true);
        Step();
    }

    [Fact]
    public void TheStickSwitchesToGamepadModeAndAKeySwitchesBack()
    {
        var eventSystem = new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
        // Runs before Scene, with the StandaloneInputModule already on the event system; the
        // asserts below expect it replaced by an InputSystemUIInputModule whose point action is
        // set.
        EngineLoop.RunRuntimeInitializeMethods(typeof(GameInitializer).Assembly);
        Scene();
        var hints = BattleScene.UI(null, "Hints", typeof(KeyboardHints)).GetComponent<CanvasGroup>();
        Assert.Null(eventSystem.GetComponent<StandaloneInputModule>());
        Assert.NotNull(eventSystem.GetComponent<InputSystemUIInputModule>().point);

        Gamepad.current.leftStick.SetValue(new Vector2(1f, 0f));
        Step();
        Assert.True(InputModeState.IsGamepad);
        Assert.True(gamepadIcon.activeSelf && !keyboardIcon.activeSelf);
        Assert.Equal(0f, hints.alpha);
        Assert.True(player.rb.velocity.x > 0f);

        // The stick is zeroed before the key press, so the keyboard is the only device giving
        // input in this frame.
        Gamepad.current.leftStick.SetValue(Vector2.zero);
        Keyboard.current.Press(Key.A);
        Step();
        Assert.True(InputModeState.IsMouseKeyboard);
        Assert.True(keyboardIcon.activeSelf && !gamepadIcon.activeSelf);
        Assert.Equal(1f, hints.alpha);
        Assert.True(player.rb.velocity.x < 0f);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Theory]
    [InlineData("buttonSouth", true)]
    [InlineData("leftShoulder", true)]
    [InlineData("leftStick", false)]
    public void WithTheSettingsOpenAPadButtonSwitchesToGamepadModeButAStickInsideTheDeadzoneDoesNotAndAKeySwitchesBack(string control, bool gamepad)
    {
        Scene();
        UIManager.Instance.OpenUI(MenuScene.Setting().gameObject);
        Step();
        // Looks the control up by property name on the current gamepad: a button is pressed, while
        // the stick gets 0.2 on x, which is expected to stay inside the deadzone and leave the
        // keyboard mode.
        object c = typeof(Gamepad).GetProperty(control).GetValue(Gamepad.current);
        if (c is ButtonControl button) button.Press();
        else ((StickControl)c).SetValue(new Vector2(0.2f, 0f));
        Step();

        Assert.Equal(gamepad, InputModeState.IsGamepad);
        Assert.Equal(gamepad, gamepadIcon.activeSelf);

        Keyboard.current.Press(Key.A);
        Step();
        Assert.True(InputModeState.IsMouseKeyboard && keyboardIcon.activeSelf);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
