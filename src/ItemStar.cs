using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The marker drawn on one star cell (Star or Both) of a bag item; BagItem creates one per star cell
/// and stores it in that cell's ItemSlotInfo.itemStar. PlayerBagGrid lights it while the star's
/// condition holds (AppData.IsStarActive) and dims it otherwise.
/// </summary>
public class ItemStar : MonoBehaviour
{
    [Header("激活图片")]
    [SerializeField] private Sprite enableSprite;
    [Header("未激活图片")]
    [SerializeField] private Sprite disableSprite;

    /// <summary>
    /// A dim star keeps its shape visible at this alpha, so the player still sees where it points.
    /// </summary>
    private const float DisableAlpha = 0.4f;

    public bool isEnable;

    private void Awake()
    {
        SetEnable(isEnable);
    }

    /// <summary>
    /// Swaps to the lit or dim sprite when the prefab has them; the alpha also changes, so a star
    /// without sprites still reads as lit or dim.
    /// </summary>
    public void SetEnable(bool value)
    {
        isEnable = value;
        Image image = GetComponent<Image>();
        Sprite sprite = value ? enableSprite : disableSprite;
        if (sprite != null)
        {
            image.sprite = sprite;
        }
        Color color = image.color;
        color.a = value ? 1f : DisableAlpha;
        image.color = color;
    }

    /// <summary>
    /// One scale punch. It runs on unscaled time, because the bag is mostly open while the game is
    /// paused, and a new flash restarts from scale 1 instead of stacking on a running one.
    /// </summary>
    public void Flash()
    {
        transform.DOKill();
        transform.localScale = Vector3.one;
        transform.DOPunchScale(Vector3.one * 0.5f, 0.4f, 6, 0.5f).SetUpdate(true).SetLink(gameObject);
    }
}
