/*
 * Shows progress toward overlimit forging as a fill bar with percentage text and an arrow at the
 * fill level. The panel is shown or hidden only on enable, depending on whether the talent
 * threshold is above zero. Update recomputes progress every frame but only touches the UI when the
 * value changes.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ForgeOverLimit : MonoBehaviour
{
    [SerializeField] Image imgProgress;
    [SerializeField] GameObject root;
    [SerializeField] TextMeshProUGUI txtProgress;
    [SerializeField] Transform arrow;
    float lastProgress = -1;

    void Start()
    {
    }

    void OnEnable()
    {
        if (TalentManager.talentBonus.overlimitForgeThreshold > 0)
        {
            root.SetActive(true);
        }
        else
        {
            root.SetActive(false);
        }
    }
    void Update()
    {

        int threshold = TalentManager.talentBonus.overlimitForgeThreshold;
        if (threshold > 0)
        {
            // Example: 3 forges against a threshold of 4 gives 0.75, and the clamp holds the value
            // at 1 once the count passes the threshold.
            float progress = Mathf.Clamp01((float)AppData.saveData.limitForgeTimes / (float)threshold);
            // lastProgress starts at -1, so the first frame always draws.
            if (lastProgress == progress) return;
            txtProgress.text = AppData.ToPercentString(progress);
            lastProgress = progress;
            imgProgress.DOFillAmount(progress, 0.3f).SetUpdate(true);
            if (progress <= 0)
            {
                arrow.gameObject.SetActive(false);
            }
            else
            {
                arrow.gameObject.SetActive(true);
                // The arrow moves at once while the fill tweens over 0.3 seconds; a 200-unit bar
                // at 0.75 puts the arrow at 150.
                float z = imgProgress.rectTransform.rect.height * progress;

                Vector3 pos = arrow.GetComponent<RectTransform>().anchoredPosition;
                pos.y = z;
                arrow.GetComponent<RectTransform>().anchoredPosition = (Vector2)pos;
            }

        }

    }
    /// <summary>
    /// Readiness comes from AppData and does not depend on the progress shown by this bar.
    /// </summary>
    public bool IsOverLimit()
    {
        return AppData.IsOverlimitForgeReady();
    }
}
