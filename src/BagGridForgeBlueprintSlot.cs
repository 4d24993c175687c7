/*
 * Shows a hint tooltip, with title and text taken from the prompts database, while the pointer is
 * over this slot and the slot holds no item; the tooltip hides when the pointer leaves or the slot
 * is disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BagGridForgeBlueprintSlot: MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public PannelUpgradeDesc pannelUpgradeDesc;
   
    void Start()
    {
    }

    void Update()
    {
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Needs a BagGridSlot on the same GameObject; an occupied slot shows no hint.
        if (gameObject.GetComponent<BagGridSlot>().item)
        {
            return;
        }

        string tipTitle = Singleton<DataSource>.Instance.promptsDatabase.GetData("武器图纸槽").Content;
        string tipDesc = Singleton<DataSource>.Instance.promptsDatabase.GetData("可放入武器图纸").Content;
        pannelUpgradeDesc.Show(gameObject.GetComponent<RectTransform>(),
            tipTitle, tipDesc);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        pannelUpgradeDesc.HideAni();
    }

    /// <summary>
    /// Hiding on disable keeps the tooltip from lingering when the slot is switched off under the
    /// pointer.
    /// </summary>
    private void OnDisable()
    {
        pannelUpgradeDesc.HideAni();
    }
}
