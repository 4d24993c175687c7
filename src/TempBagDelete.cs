/*
 * Lets a dragged bag item be deleted: a hover image shows while an item is over it, and OnDelete
 * removes the item from its OriginalGrid and destroys its object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TempBagDelete : MonoBehaviour, IPointerExitHandler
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

    public void OnDelete(BagItem item)
    {
        OnItemExit();
        item.OriginalGrid.RemoveItem(item);
        Destroy(item.gameObject);
    }
}
