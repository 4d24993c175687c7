using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Expand / collapse arrow of the character stats panel. The panel hands it the handler to run on
/// click and turns it off while the panel is in the state the arrow would lead to.
/// </summary>
public class CharaterStatsArrow : MonoBehaviour, IPointerClickHandler
{
    /// <summary>Run on a click while the arrow is interactable.</summary>
    public Action onClickHandle;

    private bool interactable = true;

    public void SetInteractable(bool value)
    {
        interactable = value;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!interactable)
        {
            return;
        }
        onClickHandle?.Invoke();
    }
}
