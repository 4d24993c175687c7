using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Tab-style switch used by the village screens (buy/sell, bag/storage, forge/smelt/reforge).
/// The owning screen marks the chosen tab with SetHighlight; SetSelected shows the gamepad
/// selection frame. A locked tab shows its lock and sends a click to onLockClick instead of
/// onClick, so the screen can explain how to unlock it. Gamepad presses arrive as the same pointer
/// click through ExecuteEvents.
/// </summary>
public class ChoicesButton : MonoBehaviour, IPointerClickHandler
{
    [Header("底图")]
    [SerializeField] private Image bg;
    [SerializeField] private Sprite normalSprite;
    [SerializeField] private Sprite highlightSprite;

    [Header("锁定图标")]
    [SerializeField] private GameObject lockObj;

    [Header("手柄选中框")]
    [SerializeField] private GameObject selectedObj;

    [Header("点击")]
    public UnityEvent onClick = new UnityEvent();
    [Header("锁定时点击")]
    public UnityEvent onLockClick = new UnityEvent();

    private bool isLocked;

    public bool IsLocked => isLocked;

    /// <summary>
    /// Swaps the background to the chosen or the normal sprite; a missing sprite leaves the
    /// background as it is.
    /// </summary>
    public void SetHighlight(bool value)
    {
        if (bg == null)
        {
            return;
        }
        Sprite sprite = value ? highlightSprite : normalSprite;
        if (sprite != null)
        {
            bg.sprite = sprite;
        }
    }

    public void SetLock(bool value)
    {
        isLocked = value;
        if (lockObj != null)
        {
            lockObj.SetActive(value);
        }
    }

    public void SetSelected(bool value)
    {
        if (selectedObj != null)
        {
            selectedObj.SetActive(value);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (isLocked)
        {
            onLockClick.Invoke();
            return;
        }
        onClick.Invoke();
    }
}
