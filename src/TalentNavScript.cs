/*
 * Shows the player's gold and four soul currencies from save data and refreshes them whenever any
 * of those amounts change. Subscriptions are added in OnEnable and removed in OnDisable with the
 * same method, so a disabled bar receives no updates and re-enabling it refreshes at once.
 */
using DG.Tweening;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TalentNavScript : MonoBehaviour
{
    public TMP_Text gold;
    public TMP_Text soulThread;
    public TMP_Text soulIngot;
    public TMP_Text soulDust;
    public TMP_Text Crystal;

    void Start()
    {
        UpdateData();
    }

    void OnEnable()
    {
        EventBus.AddGoldChangeEvent(UpdateData);
        EventBus.AddSoulThreadChangeEvent(UpdateData);
        EventBus.AddSoulIngotChangeEvent(UpdateData);
        EventBus.AddSoulDustChangeEvent(UpdateData);
        EventBus.AddCrystalChangeEvent(UpdateData);
        UpdateData();
    }

    void OnDisable()
    {
        EventBus.RemoveGoldChangeEvent(UpdateData);
        EventBus.RemoveSoulThreadChangeEvent(UpdateData);
        EventBus.RemoveSoulIngotChangeEvent(UpdateData);
        EventBus.RemoveSoulDustChangeEvent(UpdateData);
        EventBus.RemoveCrystalChangeEvent(UpdateData);
    }

    void Update()
    {
        
    }

    public void UpdateData()
    {
        // Before save data exists nothing is written, and the labels keep their previous text.
        if (AppData.saveData == null)
        {
            return;
        }
        //有的地图采集不到
        if (gold != null)
        {
            // Each label is optional and is skipped when unassigned.
            gold.text = AppData.saveData.playerGold.ToString();
        }
        if (soulThread != null)
        {
            soulThread.text = AppData.saveData.SoulThread.ToString();
        }
        if (soulIngot != null)
        {
            soulIngot.text = AppData.saveData.SoulIngot.ToString();
        }
        if (soulDust != null)
        {
            soulDust.text = AppData.saveData.SoulDust.ToString();
        }
        if (Crystal != null)
        {
            Crystal.text = AppData.saveData.Crystal.ToString();
        }
    }
}
