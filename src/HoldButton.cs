using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Button that repeats while held. A short press is an ordinary click (onClick); holding it past
/// holdDelay raises onHold, then again every holdInterval until the pointer is released or leaves
/// the button. Once a hold has fired, the release does not add a click on top.
/// </summary>
public class HoldButton : Button, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    [Header("按住多久后开始连续触发")]
    public float holdDelay = 0.4f;

    [Header("连续触发间隔")]
    public float holdInterval = 0.1f;

    /// <summary>Raised on each repeat while the button is held.</summary>
    public Action onHold;

    private Coroutine holdRoutine;
    private bool isHeld;
    private bool hasHeldFired;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!interactable)
        {
            return;
        }
        StopHold();
        isHeld = true;
        hasHeldFired = false;
        holdRoutine = StartCoroutine(HoldRoutine());
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        StopHold();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        StopHold();
    }

    /// <summary>
    /// The click that ends a hold is swallowed, so a long press counts only its repeats.
    /// </summary>
    public override void OnPointerClick(PointerEventData eventData)
    {
        if (hasHeldFired)
        {
            hasHeldFired = false;
            return;
        }
        base.OnPointerClick(eventData);
    }

    /// <summary>
    /// Realtime waits keep the repeat going while the game is paused with timeScale 0.
    /// </summary>
    private IEnumerator HoldRoutine()
    {
        yield return new WaitForSecondsRealtime(holdDelay);
        while (isHeld && interactable)
        {
            hasHeldFired = true;
            onHold?.Invoke();
            yield return new WaitForSecondsRealtime(holdInterval);
        }
        holdRoutine = null;
    }

    private void StopHold()
    {
        isHeld = false;
        if (holdRoutine != null)
        {
            StopCoroutine(holdRoutine);
            holdRoutine = null;
        }
    }
}
