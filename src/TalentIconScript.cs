/*
 * Fills the talent reset panel with a fixed reset cost and, for four configured currencies, the
 * refund made by summing the per-level costs of every saved talent paid in that currency. Start
 * and UpdateData fill the same labels, so UpdateData is the call that refreshes them after talents
 * change. Hovering brings the icon to the front and grows a cost popup vertically; leaving shrinks
 * and hides it.
 */
using DG.Tweening;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentIconScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject cost;
    /// <summary>
    /// True while the show tween runs, so repeated enter events cannot restart it; the exit handler
    /// kills that tween, so the exit tween's completion is what clears the flag.
    /// </summary>
    bool isAnimating = false;
    public TMP_Text resetCost;
    public TMP_Text resetRefund1;
    public TMP_Text resetRefund2;
    public TMP_Text resetRefund3;
    public TMP_Text resetRefund4;
    public CurrencyType currencyType1;
    public CurrencyType currencyType2;
    public CurrencyType currencyType3;
    public CurrencyType currencyType4;
    public GameObject resource1;
    public GameObject resource2;
    public GameObject resource3;
    public GameObject resource4;

    void Start()
    {
        //遍历看看有哪些天赋，然后计算重置预估需要的花费
        resetCost.text = "500";
        resetRefund1.text = $"{GetRefund(currencyType1)}";
        resetRefund2.text = $"{GetRefund(currencyType2)}";
        resetRefund3.text = $"{GetRefund(currencyType3)}";
        resetRefund4.text = $"{GetRefund(currencyType4)}";
    }


    void Update()
    {
        
    }

    public void UpdateData()
    {
        resetCost.text = "500";
        resetRefund1.text = $"{GetRefund(currencyType1)}";
        resetRefund2.text = $"{GetRefund(currencyType2)}";
        resetRefund3.text = $"{GetRefund(currencyType3)}";
        resetRefund4.text = $"{GetRefund(currencyType4)}";
    }

    public long GetRefund(CurrencyType currencyType)
    {
        long totalRefund = 0;

        if (AppData.saveData == null || AppData.saveData.TalentItems == null)
        {
            return totalRefund;
        }

        foreach (var kvp in AppData.saveData.TalentItems)
        {
            int talentId = kvp.Key;
            TalentSaveItem saveItem = kvp.Value;
            if (saveItem == null)
            {
                continue;
            }

            TalentEffectData talentData = TalentManager.GetTalentEffectData(talentId);
            if (talentData == null || talentData.talentEffectLevels == null)
            {
                continue;
            }

            TalentEffectLevel[] levels = talentData.talentEffectLevels;
            // Only levels actually reached are refunded, clamped to the table size: a saved level
            // of 5 with a 3-entry table refunds levels 1 to 3, and a negative level refunds
            // nothing.
            int levelsToRefund = Mathf.Clamp(saveItem.level, 0, levels.Length);

            long refundForTalent = 0;
            for (int i = 0; i < levelsToRefund; i++)
            {
                // A talent paid in another currency adds zero here, so each talent counts toward
                // one currency total only.
                if (talentData.currencyType != currencyType)
                {
                    continue;
                }

                TalentEffectLevel level = levels[i];

                // 累加当前等级的 cost
                refundForTalent += level.cost;
            }

            totalRefund += refundForTalent;
        }

        return totalRefund;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (isAnimating || cost == null) return;

        isAnimating = true;
        cost.SetActive(true);
        // Moving to the last sibling draws this icon and its popup above neighbouring icons.
        transform.SetAsLastSibling();

        cost.transform.localScale = new Vector3(1, 0, 1);

        // Scale Y goes from 0 to 1 over 0.2 s after a 0.3 s delay; SetUpdate(true) runs the tween
        // on unscaled time, so it still plays while the game is paused.
        cost.transform.DOScaleY(1f, 0.2f)
            .SetDelay(0.3f)
            .SetEase(Ease.OutBack)
            .SetUpdate(true)
            .OnComplete(() => isAnimating = false);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Any running show tween is killed first so the two tweens do not fight over the scale.
        cost.transform.DOKill();

        cost.transform.DOScaleY(0f, 0.1f)
            .SetEase(Ease.InBack)
            .SetUpdate(true)
            .OnComplete(() =>
            {
                cost.SetActive(false);
                isAnimating = false;
            });
    }
}
