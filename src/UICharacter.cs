/*
 * Runs the character screen. On enable it shows the player bag, quick bag, temporary bag and stats
 * panel at fixed offsets, and installs click handlers that move items between the player bag and
 * the temporary bag. Quick-use props in the temporary bag are offered to the quick bag first. Each
 * successful move pairs a data call with destroying the clicked item's GameObject. On disable the
 * four panels are hidden only when every one of their instances exists, and
 * AppData.OnDragDropOutside is called in every case.
 */
using Newtonsoft.Json;
using UnityEngine;

// 角色UI类
public class UICharacter : UISingleton<UICharacter>
{
    // 是否运行临时显示
    public bool isTempShowing=false;

    // Start is called before the first frame update
    void Start()
    {
        isTempShowing = true;
    }

    private void OnEnable() {
        //显示玩家背包
        if (PlayerBagGrid.Instance)
        {
            PlayerBagGrid.Instance.ShowType = PlayerBagGridShowType.Bag;
            PlayerBagGrid.Instance.Show(new Vector2(-42, 0));
            // The handler is assigned, not added, so enabling this screen replaces any handler
            // another screen left on the player bag.
            PlayerBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                // TransferItem returns the new item placed in the temporary bag, or a falsy value
                // when it could not be placed. Only on success is the original removed and
                // destroyed, so a failed move leaves the item where it was.
                var  newitem= TempBagGrid.Instance.TransferItem(bagItem);
                if (newitem)
                {
                    //显示临时背包的那个物品
                    TempBagGrid.Instance.GoToPage(newitem.pageInBag);
                    PlayerBagGrid.Instance.RemoveItem(bagItem);
                    Destroy(bagItem.gameObject);
                }
            };
        }
      

        //显示快捷背包
        if (QuickBagGrid.Instance)
        {
            QuickBagGrid.Instance.Show(new Vector2(-60.4f,128.1f));
        }

        //显示临时背包
        if (TempBagGrid.Instance)
        {
            Debug.Log("ShowTempBagGrid");
            TempBagGrid.Instance.Show(new Vector2(180, 8));
            TempBagGrid.Instance.SetToolShow(true);
            TempBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                //如果物品是快捷道具，优先尝试转移到快捷背包
                bool isTransfer = false;
                if(bagItem.BagItemBase.ItemType== BagItemType.Prop &&((bagItem.BagItemBase as PropData).IsQuickUse))
                {
                    
                    //尝试转移道具到快捷背包
                    isTransfer=AppData.MoveItem(bagItem, TempBagGrid.Instance, QuickBagGrid.Instance,false);
                   
                }
                //如果快捷背包放不下，再转入玩家背包
                if (!isTransfer)
                {
                    //尝试从临时背包转入玩家背包
                    if (PlayerBagGrid.Instance.TransferItem(bagItem))
                    {
                        //背包转移时不仅要操作数据还要同步操作UI
                        TempBagGrid.Instance.RemoveItem(bagItem);//移除数据
                        Destroy(bagItem.gameObject);//移除UI
                    }
                }
            };
        }

        //显示角色属性UI面板
        if (UISingleton<CharaterStatsPanel>.Instance) {
            UISingleton<CharaterStatsPanel>.Instance.Show(new Vector2(-236, 0));
        }
    }

    private void OnDisable() {
        if (PlayerBagGrid.Instance && QuickBagGrid.Instance && TempBagGrid.Instance && UISingleton<CharaterStatsPanel>.Instance) {
            PlayerBagGrid.Instance.Hide(false, true);
            QuickBagGrid.Instance.Hide(false, true);
            TempBagGrid.Instance.Hide(false, true);
            UISingleton<CharaterStatsPanel>.Instance.Hide(false);
        }
        // This runs even when a panel instance is missing, because it sits outside the hide guard
        // above.
        AppData.OnDragDropOutside();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
