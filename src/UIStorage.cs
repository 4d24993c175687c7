/*
 * Runs the storage screen. It shows the player bag, quick bar, storage and the stats panel, and
 * makes a click move an item between the bag and storage, with no gold involved.
 */
using DG.Tweening;
using UnityEngine;

public class UIStorage : UISingleton<UIStorage>
{
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnEnable()
    {
        if (PlayerBagGrid.Instance)
        {
            PlayerBagGrid.Instance.ShowType = PlayerBagGridShowType.Bag;
            PlayerBagGrid.Instance.Show(new Vector2(-42f, 0f));
            PlayerBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                // TransferItem places the item in storage and returns the placed item. Only then
                // does storage turn to that item's page and the original get removed and
                // destroyed, so when storage refuses the item it stays in the bag.
                BagItem tmp = StorageBagGrid.Instance.TransferItem(bagItem);
                if (tmp)
                {
                    StorageBagGrid.Instance.GoToPage(tmp.pageInBag);
                    PlayerBagGrid.Instance.RemoveItem(bagItem);
                    Destroy(bagItem.gameObject);
                }
            };
        }

        if (QuickBagGrid.Instance)
        {
            QuickBagGrid.Instance.Show(new Vector2(-60.4f, 128.1f));
        }

        if (StorageBagGrid.Instance)
        {
            StorageBagGrid.Instance.FlipBg(false);
            StorageBagGrid.Instance.Show(new Vector2(186f, 0f));
            StorageBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                bool isTransfered = false;

                // A quick-use prop goes to the quick bar first; any item that is not moved there
                // goes into the bag through the same transfer-then-remove steps.
                if (bagItem.BagItemBase.ItemType == BagItemType.Prop && (bagItem.BagItemBase as PropData).IsQuickUse)
                {
                    isTransfered = AppData.MoveItem(bagItem, StorageBagGrid.Instance, QuickBagGrid.Instance, false, false);
                }

                if (!isTransfered)
                {
                    BagItem tmp = PlayerBagGrid.Instance.TransferItem(bagItem);
                    if (tmp)
                    {
                        StorageBagGrid.Instance.RemoveItem(bagItem);
                        Destroy(bagItem.gameObject);
                    }
                }
            };
        }

        CharaterStatsPanel.Instance.Show(new Vector2(-236f, 0f), false);
    }

    private void OnDisable()
    {
        PlayerBagGrid.Instance?.Hide(false, true, false);
        QuickBagGrid.Instance?.Hide();
        StorageBagGrid.Instance?.Hide(false, true, false);
        CharaterStatsPanel.Instance?.Hide(false);
        AppData.OnDragDropOutside();
    }
}
