/*
 * A single cell of an item grid UI that tracks its grid position, its open state and the BagItem
 * placed on it. It toggles child masks to show unopened, placeable, blocked, occupied and
 * waiting-to-open states. Awake leaves every cell unopened, so a cell stays closed until SetOpen
 * is called. Clicking the open mask stores the cell in the save, opens it and consumes one
 * matching tailor item. DOTween drives a looping pulse on the open mask and an optional bounce on
 * the item background, both running on unscaled time.
 */
using DG.Tweening;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

public class BagGridSlot : MonoBehaviour
{
    public Vector2Int gridPos;
    public bool isOpen;
    public Vector2Int slotSize;
    public BagItem item;

    [Header("是否开启占用动画")]
    [SerializeField] private bool isOccupiedAnimation;
    [SerializeField] private GameObject itemBg;
    [SerializeField] private GameObject unopenMask;
    [SerializeField] private GameObject canPlaceMask;
    [SerializeField] private GameObject unReplaceMask;
    [SerializeField] private GameObject occupiedMask;
    [SerializeField] private GameObject openMask;
    [Header("可放置的道具类型")]
    public BagItemType allowedItemType = BagItemType.None;
    public bool occupied => item != null; // 槽位是否被占用


    /// <summary>
    /// GetComponent runs on every access. SetSize uses this to reach the RectTransform on this same
    /// object.
    /// </summary>
    private Image bgImage => GetComponent<Image>();



    private void Awake()
    {    
        SetUnHighlight();
        SetUnOpen();
    }

    /// <summary>
    /// Clears the blocked mask each time the cell is re-enabled, so that state does not persist
    /// across hiding.
    /// </summary>
    private void OnEnable()
    {
        SetUnReplace(false);
    }

 

    // Start is called before the first frame update
    void Start()
    {

    }

    public GameObject GetItemBg()
    {
        return itemBg; 
    }

    Tween openMaskTween;
    /// <summary>
    /// A running pulse is killed first so repeated calls do not stack tweens on one Image. The loop
    /// swings the color between its current value and light grey indefinitely, and keeps running
    /// when Time.timeScale is zero.
    /// </summary>
    public void StartWaitOpenAnimation()
    {
        if (openMaskTween != null && openMaskTween.IsActive())
        {
            openMaskTween.Kill();
        }

        openMaskTween = openMask.GetComponent<Image>().DOColor(new Color(0.8f, 0.8f, 0.8f, 1f), 0.3f)
            .SetLoops(-1, LoopType.Yoyo)
            .SetEase(DG.Tweening.Ease.Linear).SetUpdate(true);
    }

    public void StopWaitOpenAnimation()
    {
        if (openMaskTween != null && openMaskTween.IsActive())
        {
            openMaskTween.Kill();
        }
        // The color is reset because a killed tween leaves the Image at its mid-loop value.
        openMask.GetComponent<Image>().color = Color.white;
    }

    private void Update()
    {
    }

    public void SetWaitOpen()
    {
        openMask.SetActive(true);
        StartWaitOpenAnimation();
    }

    public void SetUnWaitOpen()
    {
        openMask.SetActive(false);
        StopWaitOpenAnimation();
    }

    /// <summary>
    /// The grid's wait-open state is cleared first, then the cell is recorded and saved before its
    /// mask is hidden.
    /// </summary>
    public void OnOpenMaskClick()
    {
        PlayerBagGrid.Instance.SetUnWaitOpen();    
        AppData.saveData.BagOpenSlot.Add(gridPos);
        AppData.SaveData();  
        SetOpen();
        // The ToList copy lets RemoveItem change the tailor list while this loop walks it, and the
        // break removes at most one item.
        var tempItems = TailorBagGrid.Instance.itemDatas[0].ToList();
        foreach (var item in tempItems)
        {
           //移除缝补道具
            if (item.BagItemBase.GetId() == "1000")
            {
                TailorBagGrid.Instance.RemoveItem(item);
                Destroy(item.gameObject);
                break;
            }
        }
    }


    /// <summary>
    /// The integer size is used directly as sizeDelta in UI units.
    /// </summary>
    public void SetSize(Vector2Int size)
    {
        slotSize = size;
        bgImage.GetComponent<RectTransform>().sizeDelta = size;
    }

    // 设置占用状态
    public void SetOccupied(BagItem newItem)
    {
        item = newItem;
        itemBg.SetActive(true);    
        if (isOccupiedAnimation)
        {
            // For example, the background starts at 85 by 98 and grows once to 85 by 104 over 0.6
            // s. The follow-up tween then loops between 104 and 100 in height.
            var initSize = new Vector2(85f, 98f);
            itemBg.GetComponent<RectTransform>().sizeDelta = initSize;
            itemBg.GetComponent<RectTransform>().DOSizeDelta(new Vector2(initSize.x, initSize.y + 6), 0.6f, false)
        .SetLoops(1, LoopType.Yoyo) // 执行一次
        .SetUpdate(true)             // 忽略Time.timeScale影响
        .OnComplete(() => {
            itemBg.GetComponent<RectTransform>().DOSizeDelta(new Vector2(initSize.x, initSize.y + 2), 0.6f, false)
                .SetUpdate(true)      // 二次动画同样需要设置
                .SetLoops(-1, LoopType.Yoyo); // 无限往返循环
        });
        }

        canPlaceMask.SetActive(false);
        occupiedMask.SetActive(false);

    }

    // 设置未占用状态
    public void SetUnOccupied()
    {
        item = null;
        itemBg.SetActive(false);
        if (isOccupiedAnimation)
        {
            // Both bounce tweens target this RectTransform, so killing by target stops the first
            // tween and the looping one.
            DOTween.Kill(itemBg.GetComponent<RectTransform>());
        }

        canPlaceMask.SetActive(false);
        occupiedMask.SetActive(false);
    }

    // 设置开启状态
    public void SetOpen()
    {
        isOpen = true;
        unopenMask.SetActive(false);
    }

    // 设置未开启状态
    public void SetUnOpen()
    {
        isOpen = false;
        unopenMask.SetActive(true);
    }



    public void SetUnReplace(bool value)
    {
        unReplaceMask.SetActive(value);
    }



    /// <summary>
    /// Unlike SetUnHighlight, this leaves the unopened mask untouched.
    /// </summary>
    public void RestoreNoramalState()
    {
        canPlaceMask.SetActive(false);
        occupiedMask.SetActive(false);
    }





    // 设置不可高亮状态
    public void SetUnHighlight()
    {
        //因为sethiglight经常被调用，避免其将未开启的遮罩层关闭，所以此处这么处理，让未开启的一直保持未开启状态
        if (isOpen)
        {
            unopenMask.SetActive(false);
        }
        else
        {
            unopenMask.SetActive(true);
        }
        canPlaceMask.SetActive(false);
        occupiedMask.SetActive(false);
    }

    // 设置高亮状态
    public void SetHighlight(bool canPlace = true)
    {
        // Neither branch hides the other mask, so a highlight is cleared through SetUnHighlight or
        // RestoreNoramalState before switching.
        if (canPlace)
        {
            canPlaceMask.SetActive(true);
            return;
        }

        occupiedMask.SetActive(true);
    }
}
