/*
 * Displays one obtained item: SetIcon takes its sprite from AppData and resizes the Image to fit
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
public class ObtainedItem : MonoBehaviour
{
    [SerializeField]
    private Image icon;
    public void SetIcon(BagItemBase bagItemBase)
    {
        icon.sprite = AppData.GetItemSprite(bagItemBase);
        icon.SetNativeSize();
    }
    void Start()
    {
    }
    void Update()
    {

    }
}
