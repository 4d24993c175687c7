/*
 * Fills a title and description popup and opens it beside a target rect through ShowAni. The
 * overrides supply placement values that PannelDetailBase reads: 12 below the target and -8 above
 * it.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class PannelUpgradeDesc : PannelDetailBase
{
    [SerializeField]
    private TextMeshProUGUI txtTitle;
    [SerializeField]
    private TextMeshProUGUI txtDesc;

    [SerializeField] 
    private TextMeshProUGUI txtDetail;

    protected override bool UseFirstChildAsVisualRect => true;

    protected override float VerticalNudgeBelow => 12f;

    protected override float VerticalNudgeAbove => -8f;

    void Start()
    {

    }

    void Update()
    {

    }

    public void Show(RectTransform target, string title, string desc)
    {
        txtTitle.text = title;
        txtDesc.text = desc;
        // The three-argument overload hides the detail line, so text left by an earlier
        // four-argument call does not show.
        txtDetail.gameObject.SetActive(false);
        ShowAni(target);
    }
    
    public void Show(RectTransform target, string title, string desc,string detail)
    {
        txtTitle.text = title;
        txtDesc.text = desc;
        txtDetail.text = detail;
        txtDetail.gameObject.SetActive(true);
        ShowAni(target);
    }
}
