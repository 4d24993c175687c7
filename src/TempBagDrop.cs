/*
 * Lets a dragged bag item be dropped: a hover image shows while an item is over it, and OnDrop
 * hides the image and hands the item to its own DropItem.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TempBagDrop : MonoBehaviour, IPointerExitHandler
{
    [SerializeField] private GameObject onImg;

    void Start()
    {

    }

    void Update()
    {

    }

    public void OnItemIn()
    {
        onImg.SetActive(true);
    }

    public void OnItemExit()
    {
        onImg.SetActive(false);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnItemExit();
    }

    public void OnDrop(BagItem item)
    {
        OnItemExit();
        item.DropItem();
    }
}
