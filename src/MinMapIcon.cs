/*
 * Holds a minimap marker's type and the GameObject it tracks, and shows its sprite.
 */
using UnityEngine;
using UnityEngine.UI;


public class MinMapIcon : MonoBehaviour
{
    [SerializeField]
    private Image icon;
    private Sprite iconSprite;
    private MinMapIconType minMapIconType;
    public GameObject target;

    public void SetMinMapIconType(MinMapIconType type,GameObject target)
    {
        minMapIconType = type;
        this.target = target;     
    }

    public MinMapIconType GetMapIconType() => minMapIconType;

    public void SetSprite(Sprite iconSprite)
    {
        // Returning early on the same sprite skips reassigning it and resizing the Image to the
        // sprite's native size.
        if (this.iconSprite == iconSprite)
            return;
        this.iconSprite = iconSprite;
        icon.sprite = iconSprite;
        icon.SetNativeSize();
    }
}
