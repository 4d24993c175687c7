using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Progress bar of the gift level's forge (MapBuilding15), shown instead of the battle progress.
/// It fills while the player stands in the forge's range, shows which forge round is running, and
/// tells the player whether they are in the range.
/// </summary>
public class UIGiftProgress : MonoBehaviour
{
    [SerializeField] private Image progress;
    [SerializeField] private TextMeshProUGUI txtProgress;
    [SerializeField] private TextMeshProUGUI txtLoopTimes;

    [Header("在锻造范围内的提示")]
    [SerializeField] private GameObject inTip;
    [Header("不在锻造范围内的提示")]
    [SerializeField] private GameObject outTip;

    private void Start()
    {
        SetLoopTimes(1);
        SetProgress(0f);
        UpdateProgresText(isIn: false);
    }

    /// <summary>
    /// The round now forging, counted from 1.
    /// </summary>
    public void SetLoopTimes(int loopTimes)
    {
        txtLoopTimes.text = loopTimes.ToString();
    }

    /// <summary>
    /// progressValue is the 0..1 fraction of the current round; 0.5 shows "50%".
    /// </summary>
    public void SetProgress(float progressValue)
    {
        float currentProgress = Mathf.Clamp01(progressValue);
        progress.fillAmount = currentProgress;
        txtProgress.text = Mathf.FloorToInt(currentProgress * 100f) + "%";
    }

    /// <summary>
    /// Swaps the hint between "forging" and "enter the range".
    /// </summary>
    public void UpdateProgresText(bool isIn)
    {
        inTip.SetActive(isIn);
        outTip.SetActive(!isIn);
    }
}
