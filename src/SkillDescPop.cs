/*
 * Singleton popup that forwards skill-description show and hide requests, with title, content and
 * target RectTransform, to a serialized PannelUpgradeDesc, which does the display and the hide
 * animation.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

public class SkillDescPop : UISingleton<SkillDescPop>
{
    private Transform panel;
    [SerializeField] private PannelUpgradeDesc txtContent;
    private bool isHiding = false;

    protected override void Awake()
    {
        base.Awake();
    }

    //在父物体内定位显示弹窗的接口
    public void Show(string title, string content, RectTransform target)
    {
        txtContent.Show(target, title, content);
    }

    public void Hide()
    {
        txtContent.HideAni();
    }
}
