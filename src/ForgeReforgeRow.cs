/*
 * Shows one weapon affix as a name and a formatted value and keeps whether the player has fixed
 * it. Changing IsFix toggles the marker image and the row's own Image, colors the value green, and
 * makes ForgeReforgeBagGrid.Instance recompute the total cost, so that instance must exist before
 * any toggle.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[SerializeField]
public class ForgeReforgeRow : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI txtContent;
    [SerializeField] TextMeshProUGUI txtValue;
    [SerializeField] GameObject rightImg;


    WeaponAffixes curWeaponAffixes;
    public bool isSwordAffix;

    bool isFix = false;

    /// <summary>
    /// Formatted value kept so UpdateValueColor can re-wrap it when the fix state changes.
    /// </summary>
    string curValue;

    public bool IsFix
    {
        get { return isFix; } set
        {
            isFix = value;
            rightImg.gameObject.SetActive(isFix);
            UpdateValueColor();
            ForgeReforgeBagGrid.Instance.UpdateTotalCose();

            gameObject.GetComponent<Image>().enabled = isFix;
        }

    }

    void Awake()
    {

    }

    public void UpdateValueColor()
    {
        if (IsFix)
        {
            // Fixed values show green inside parentheses; unfixed ones show plain parentheses.
            txtValue.text = "(<color=green>" + curValue + "</color>)";
            return;
        }
        txtValue.text = "(" + curValue + ")";

    }

    /// <summary>
    /// Kills running tweens and resets scale and alpha, then hides the text at once, waits 1.3
    /// seconds, fades it in over 0.2 seconds and punches its scale; unscaled update keeps it
    /// running at time scale zero.
    /// </summary>
    void PlayTextRefresh(TextMeshProUGUI txt)
    {
        txt.DOKill();
        txt.transform.DOKill();
        txt.transform.localScale = Vector3.one;
        txt.alpha = 1;

        Sequence seq = DOTween.Sequence();
        seq.SetUpdate(true);
        seq.Append(txt.DOFade(0, 0));
        seq.AppendInterval(1.3f);
        seq.Append(txt.DOFade(1, 0.2f));
        seq.Append(txt.transform.DOPunchScale(Vector3.one * 0.15f, 0.2f, 1, 0.5f));
    }

    /// <summary>
    /// Redraws the stored affix without animation.
    /// </summary>
    public void RefreshContent()
    {
        UpdateContent(curWeaponAffixes, false);
    }

    public void UpdateContent(WeaponAffixes affixes, bool isAnimation = false)
    {
        curWeaponAffixes = affixes;
        AffixesData data = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(affixes.Type);
        txtContent.text = data.Name ?? "";

        string content;
        if (data.ComputeType == AffixesBonusType.percent)
        {
            // Percent affixes and flat affixes use different formatters.
            content = AppData.ToPercentString(affixes.Bonus, true, "0%");
        }
        else
        {
            content = AppData.ToIntString(affixes.Bonus, true, "0");
        }

        // Only unfixed rows animate, hiding their texts and the marker's parent image and showing
        // them again after 1.3 seconds.
        if (IsFix == false & isAnimation)
        {
            PlayTextRefresh(txtContent);
            PlayTextRefresh(txtValue);
            Sequence seq = DOTween.Sequence();
            seq.SetUpdate(true);
            seq.Append(rightImg.transform.parent.GetComponent<Image>().DOFade(0, 0));
            seq.AppendInterval(1.3f);
            seq.Append(rightImg.transform.parent.GetComponent<Image>().DOFade(1, 1));
        }


        curValue = content;
        UpdateValueColor();

    }
    void Start()
    {

    }

    void Update()
    {

    }

    /// <summary>
    /// Every row has the same cost, AppData.reforgeRowCost.
    /// </summary>
    public int GetRowCost()
    {
        return AppData.reforgeRowCost;
    }

    public void OnClickFix()
    {
        IsFix = !IsFix;

    }

}
