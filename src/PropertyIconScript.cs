/*
 * Drives an ability-reset button and shows the reset price and refund. OnClickReset charges the
 * price, refunds what all ability levels cost, zeroes the levels, then refreshes the UI and saves.
 * GetRefundTotals is the shared cost calculation, read from the saved advancement records.
 * Hovering pops the cost panel up and hides it again with unscaled-time tweens.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;
using System;
public class PropertyIconScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject cost;
    bool isAnimating;
    public TMP_Text resetCost;
    public TMP_Text resetRefund;
    public TMP_Text resetRefundGold;

    // Start is called before the first frame update
    void Start()
    {
        resetCost.text = "500";
        UpdateData();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void UpdateData()
    {
        resetCost.text = "500";
        long totalDust, totalGold;
        GetRefundTotals(out totalDust, out totalGold);
        if (resetRefund != null) resetRefund.text = totalDust.ToString();
        if (resetRefundGold != null) resetRefundGold.text = totalGold.ToString();
    }

    public void OnClickReset()
    {
        // 扣除500魔晶
        if (!AppData.UsePlayerGold(500, true))
        {
            var promptData = Singleton<DataSource>.Instance.promptsDatabase.GetData("重置能力");
            InfoPromptManager.Instance.Show(promptData.Content, 2f);
            return;
        }

        // 计算总返还（灵魂尘埃与魔晶）
        long totalDust, totalGold;
        // Must run before the levels are zeroed, because afterwards GetRefundTotals returns zero.
        GetRefundTotals(out totalDust, out totalGold);

        // 清零所有能力
        var records = CharactersAdvManager.GetSaveDatas();
        if (records != null)
        {
            for (int i = 0; i < records.Count; i++)
            {
                if (records[i] != null)
                {
                    records[i].level = 0;
                }
            }
        }

        // 返还两种货币
        if (totalDust > 0) AppData.AddPlayerSoulDust(totalDust, true);
        // The node Cost2 total is paid back through AddPlayerCrystal.
        if (totalGold > 0) AppData.AddPlayerCrystal(totalGold, true);

        // 刷新UI
        if (UISingleton<UIProperty>.Instance != null) UISingleton<UIProperty>.Instance.ReloadAllPropertyItemsFromSave();
        UpdateData();
        AppData.SaveData();
        // Dash charges return to AppData.initDashTimes after the reset.
        Singleton<PlayerManager>.Instance.PlayerDash.SetMaxCharges(AppData.initDashTimes, true);
    }

    public long GetRefund()
    {
        long totalDust, totalGold;
        GetRefundTotals(out totalDust, out totalGold);
        // Adds both currencies into a single number.
        return totalDust + totalGold;
    }

    /// <summary>
    /// 计算总花费，返回为两种货币：totalDust, totalGold
    /// </summary>
    private void GetRefundTotals(out long totalDust, out long totalGold)
    {
        totalDust = 0;
        totalGold = 0;
        var records = CharactersAdvManager.GetSaveDatas();
        if (records == null) return;
        for (int i = 0; i < records.Count; i++)
        {
            var r = records[i];
            if (r == null || r.level <= 0) continue;
            var data = CharactersAdvManager.GetConifgData(r.affixesType);
            if (data == null) continue;
            int lvl = Mathf.Max(0, r.level);
            // Levels not divisible by 6 cost BaseNodeCost dust, while every sixth level uses
            // AdvNodes[j / 6 − 1] for both costs. Level 13 therefore gives 11 base costs plus
            // nodes 0 and 1 for levels 6 and 12; a missing node adds nothing.
            for (int j = 1; j <= lvl; j++)
            {
                bool isWhole = (j % 6 == 0);
                if (!isWhole)
                {
                    totalDust += Mathf.RoundToInt(data.BaseNodeCost); // 灵魂尘
                    continue;
                }
                int wholeIdx = j / 6 - 1;
                if (data.AdvNodes != null && wholeIdx >= 0 && wholeIdx < data.AdvNodes.Count)
                {
                    var node = data.AdvNodes[wholeIdx];
                    totalDust += Mathf.RoundToInt(node.Cost1);   // 灵魂尘
                    totalGold += Mathf.RoundToInt(node.Cost2);   // 魔晶
                }
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Entering again while the pop-up is still growing does nothing.
        if (isAnimating || cost == null) return;
        isAnimating = true;
        cost.SetActive(true);
        // Moves this icon last among its siblings so its panel draws above the neighbouring icons.
        transform.SetAsLastSibling();
        cost.transform.localScale = new Vector3(1, 0, 1);
        // SetUpdate(true) runs the tween on unscaled time, so the pop-up still animates when
        // Time.timeScale is 0.
        cost.transform.DOScaleY(1f, 0.2f).SetEase(Ease.OutBack).SetDelay(0.3f).SetUpdate(true).OnComplete(() => { isAnimating = false; });
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Kills the pending grow tween, including one still in its 0.3 s delay, before shrinking.
        cost.transform.DOKill();
        cost.transform.DOScaleY(0f, 0.1f).SetEase(Ease.InSine).SetUpdate(true).OnComplete(() =>
        {
            cost.SetActive(false);
            isAnimating = false;
        });
    }
}
