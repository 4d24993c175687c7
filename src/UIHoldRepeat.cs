/*
 * Makes a button repeat its action while held. Bind adds the component to the button or reuses an
 * existing one, and replaces the button's onClick with an empty event so that only pointer events
 * drive the action. Pointer down fires the action once. A coroutine then waits holdDelay of real
 * time and repeats the action every holdInterval until the pointer is released or leaves the
 * button, the button stops being interactable, or the component is disabled.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIHoldRepeat : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler {
    private Button _button;
    private Action _action;
    private Coroutine _routine;
    private bool _held;
    [SerializeField] private float holdDelay = 0.35f;
    [SerializeField] private float holdInterval = 0.08f;

    /// <summary>
    /// Returns null without binding when either argument is null; a second call on the same button
    /// rebinds the existing component instead of adding another.
    /// </summary>
    public static UIHoldRepeat Bind(Button button, Action action, float holdDelay = 0.35f, float holdInterval = 0.08f) {
        if (button == null || action == null) {
            return null;
        }

        UIHoldRepeat holdRepeat = button.GetComponent<UIHoldRepeat>();
        if (holdRepeat == null) {
            holdRepeat = button.gameObject.AddComponent<UIHoldRepeat>();
        }

        holdRepeat.Setup(button, action, holdDelay, holdInterval);
        return holdRepeat;
    }

    private void Setup(Button button, Action action, float delay, float interval) {
        _button = button;
        _action = action;
        holdDelay = delay;
        holdInterval = interval;
        // Drops every listener already on onClick, including ones set in the inspector, so a tap
        // runs the action once through OnPointerDown and not again through the click event.
        button.onClick = new Button.ButtonClickedEvent();
    }

    public void OnPointerDown(PointerEventData eventData) {
        if (_button != null && !_button.interactable) {
            return;
        }

        // Stops any earlier hold first, so two repeat coroutines never run together.
        StopHold();
        _held = true;
        _action?.Invoke();
        _routine = StartCoroutine(HoldRoutine());
    }

    public void OnPointerUp(PointerEventData eventData) {
        StopHold();
    }

    public void OnPointerExit(PointerEventData eventData) {
        StopHold();
    }

    private IEnumerator HoldRoutine() {
        // Realtime waits keep repeating while timeScale is zero. With the defaults, a one-second
        // hold fires at 0, 0.35, 0.43, 0.51 and so on, about 10 times in all.
        yield return new WaitForSecondsRealtime(holdDelay);

        while (_held) {
            if (_button != null && !_button.interactable) {
                break;
            }

            _action?.Invoke();
            yield return new WaitForSecondsRealtime(holdInterval);
        }

        _routine = null;
    }

    private void StopHold() {
        _held = false;
        if (_routine == null) {
            return;
        }

        StopCoroutine(_routine);
        _routine = null;
    }

    private void OnDisable() {
        StopHold();
    }
}
