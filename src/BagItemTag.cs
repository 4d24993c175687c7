/*
 * Manages the shop badges on one bag item: discount, free and lock tag objects that are spawned
 * under the shop buy grid and pinned to one of the item's grid cells. The Set methods create a
 * tag, set its matching flag and place it. The drag hooks hide the tags while the item is dragged
 * inside the shop grid and re-place them after the drop. ClearTag destroys whichever tags exist.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class BagItemTag : MonoBehaviour
{
    public bool isDiscount = false;
    public bool isShopLock = false;
    public bool isShopFree = false;
    public GameObject tagFree;
    public GameObject tagDiscount;
    public GameObject tagLock;
    public float discountValue = 0;
    /// <summary>
    /// Cached in Awake; every position method below reads its occupied slots and positionInBag, so
    /// they need Awake to have run first.
    /// </summary>
    BagItem bagItem;
    void Awake()
    {
        bagItem = gameObject.GetComponent<BagItem>();
    }
    /// <summary>
    /// Ignores Star slots, then takes the slot with the smallest y, breaking ties by the largest x,
    /// and offsets it by the item's bag position; slots (0,0),(1,0),(0,1) pick (1,0).
    /// </summary>
    public Vector2Int GetRightUpPos()
    {
        var topRight = bagItem.occupiedSlots
            .Where(slot => slot.type != ItemSlotInfoType.Star)
            .OrderBy(slot => slot.pos.y)
            .ThenByDescending(slot => slot.pos.x)
            .FirstOrDefault();
        return new Vector2Int(bagItem.positionInBag.x + topRight.pos.x, bagItem.positionInBag.y + topRight.pos.y);
    }
    /// <summary>
    /// Averages all occupied slot offsets, Star slots included, and the int cast truncates, so x
    /// offsets 0 and 1 average 0.5 and become 0.
    /// </summary>
    public Vector2Int GetCenterPos()
    {
        if (bagItem.occupiedSlots == null || bagItem.occupiedSlots.Count == 0)
        {
            return bagItem.positionInBag;
        }
        int avgX = (int)bagItem.occupiedSlots.Average(s => s.pos.x);
        int avgY = (int)bagItem.occupiedSlots.Average(s => s.pos.y);
        return new Vector2Int(bagItem.positionInBag.x + avgX, bagItem.positionInBag.y + avgY);
    }
    void UpdateTagPos(GameObject tag, bool isCenter = false)
    {
        // SetLock(false) passes a null tag here after destroying it, and this return makes that
        // call do nothing.
        if (tag == null) return;
        float offset = 0.01f;
        if (isCenter)
        {
            var pos = GetCenterPos();
            // Looks the cell up in layer 0 of the shop grid, so the computed position must be a
            // key there; the tag sits 0.08 units right of and below the cell.
            tag.transform.position = ShopBuyBagGrid.Instance.slots[0][pos].transform.position + new Vector3(offset * 8, -offset * 8, 0);
        }
        else
        {
            var pos = GetRightUpPos();
            tag.transform.position = ShopBuyBagGrid.Instance.slots[0][pos].transform.position + new Vector3(offset * 8, -offset * 8, 0);
        }
    }
    public void SetDiscount(float value)
    {
        tagDiscount = Instantiate(ShopBuyBagGrid.Instance.tagDiscountPrefab, ShopBuyBagGrid.Instance.transform);
        tagDiscount.transform.Find("Content").GetComponent<TextMeshProUGUI>().text = "-" + AppData.ToPercentString(value);
        // Stores the remaining price multiplier, so a value of 0.2 gives a badge of minus 20
        // percent and a discountValue of 0.8.
        discountValue = 1 - value;
        isDiscount = true;
        UpdateTagPos(tagDiscount);
    }
    public void SetFree()
    {
        tagFree = Instantiate(ShopBuyBagGrid.Instance.tagFreePrefab, ShopBuyBagGrid.Instance.transform);
        isShopFree = true;
        UpdateTagPos(tagFree);
    }
    /// <summary>
    /// Passing true creates a new lock tag each time and does not check for one that already
    /// exists.
    /// </summary>
    public void SetLock(bool value)
    {
        if (value)
        {
            tagLock = Instantiate(ShopBuyBagGrid.Instance.tagLockPrefab, ShopBuyBagGrid.Instance.transform);
        }
        else
        {
            Destroy(tagLock);
            tagLock = null;
        }
        isShopLock = value;
        // The lock badge uses the item's centre cell, while the free and discount badges use the
        // top-right cell.
        UpdateTagPos(tagLock, true);
    }
    public void OnBeginDrag()
    {
        if (bagItem.curBagGrid == ShopBuyBagGrid.Instance)
        {
            if (tagFree != null) tagFree?.SetActive(false);
            if (tagDiscount != null) tagDiscount?.SetActive(false);
            if (tagLock != null) tagLock?.SetActive(false);
        }
    }
    public void OnEndDrag()
    {
        if (bagItem.curBagGrid == ShopBuyBagGrid.Instance)
        {
            StartCoroutine(DelyUpdatePos());
        }
    }
    /// <summary>
    /// Waits 0.1 seconds of real time, unaffected by timeScale, before showing the tags again and
    /// reading the item's current cells.
    /// </summary>
    IEnumerator DelyUpdatePos()
    {
        yield return new WaitForSecondsRealtime(0.1f);
        if (tagFree != null) tagFree?.SetActive(true);
        if (tagDiscount != null) tagDiscount?.SetActive(true);
        if (tagLock != null) tagLock?.SetActive(true);
        UpdateTagPos(tagFree);
        UpdateTagPos(tagDiscount);
        UpdateTagPos(tagLock, true);
    }
    /// <summary>
    /// Each tag is set to null after Destroy so that later null checks and the drag hooks skip it.
    /// </summary>
    public void ClearTag()
    {
        if (tagFree != null)
        {
            Destroy(tagFree);
            tagFree = null;
        }
        if (tagDiscount != null)
        {
            Destroy(tagDiscount);
            tagDiscount = null;
        }
        if (tagLock != null)
        {
            Destroy(tagLock);
            tagLock = null;
        }
    }
}
