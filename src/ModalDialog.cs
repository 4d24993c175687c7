/*
 * Shows a single modal confirm dialog over the UI. Show fills in the title and text, stores the
 * confirm and cancel callbacks, plays a bounce-in, blocks UIManager keyboard handling and
 * registers the dialog on the UI stack. Update reacts to cancel or confirm input only while this
 * dialog is the top UI. Either path runs HideAnimation, which unregisters the dialog a frame
 * later, shrinks the panel, and then runs the stored callback.
 */
using DG.Tweening;
using TMPro;
using System;
using UnityEngine;

public class ModalDialog : UISingleton<ModalDialog>
{
    private static readonly Color TitleColor = ColorHelp.HexToColor("E83515");
    
    [SerializeField]
    private TextMeshProUGUI txtTitle;
    [SerializeField] 
    private TextMeshProUGUI txtContent;
    /// <summary>
    /// Both callbacks are replaced on each Show; a null callback just closes the dialog.
    /// </summary>
    Action OnCancle;
    Action OnEnter;
    [SerializeField] 
    private Transform panel;

    private const float TitleFontExtra = 2f;
    
    private Vector2 contentPosWithoutTitle;
    private float contentFontSizeCached = -1f;
    /// <summary>
    /// Guards HideAnimation so a double click or repeated key press closes the dialog and runs its
    /// callback only once.
    /// </summary>
    private bool isHiding;

    public void Show(string content, Action enter = null, Action cancle = null, string title = null)
    {
        ApplyTitle(title);
        txtContent.text = content;
        OnCancle = cancle;
        OnEnter = enter;
        ShowAnimation();
        UISingleton<UIManager>.Instance.disableKeydown = true;
        UISingleton<UIManager>.Instance.RegisterUI(gameObject);
    }

    private void ApplyTitle(string title)
    {
        // A null or empty title hides the title object.
        bool hasTitle = !string.IsNullOrEmpty(title);
        if (txtTitle == null)
        {
            return;
        }

        txtTitle.gameObject.SetActive(hasTitle);
        
        txtTitle.text = title;
    }

    void ShowAnimation()
    {
        gameObject.SetActive(true);
        
        // 1. 面板 spring bounce
        panel.localScale = Vector3.one * 1f;
        // Scales to 1.15, back to 0.95, then settles at 1 over 0.55 seconds; SetUpdate(true) lets
        // it run while timeScale is 0.
        DOTween.Sequence()
            .Append(panel.DOScale(1.15f, 0.25f).SetEase(Ease.OutBack))
            .Append(panel.DOScale(0.95f, 0.15f).SetEase(Ease.InOutQuad))
            .Append(panel.DOScale(1f, 0.15f).SetEase(Ease.OutQuad))
            .SetUpdate(true);
    }
    void HideAnimation(Action cb)
    {
        if (isHiding)
        {
            return;
        }
        isHiding = true;

        panel.localScale = Vector3.one * 1f;

        // Unregistering is deferred one frame by the coroutine below.
        StartCoroutine(UnregisterNextFrame());
        
        Sequence seq = DOTween.Sequence();
        seq.SetUpdate(true);

        seq.Append(panel.DOScale(0.9f, 0.15f).SetEase(Ease.InOutQuad))
            .Append(panel.DOScale(0f, 0.25f).SetEase(Ease.InBack));
        
        // The callback runs after deactivation, and keydown is re-enabled before it, so the
        // callback may open another dialog.
        seq.AppendCallback(() =>
        {
            UISingleton<UIManager>.Instance.disableKeydown = false;
            isHiding = false;
            gameObject.SetActive(false);
            cb?.Invoke();
            
        });

    }

    private System.Collections.IEnumerator UnregisterNextFrame()
    {
        // 等待一帧确保动画和后续逻辑不会再触发UI移除
        yield return null;
        UISingleton<UIManager>.Instance.UnregisterTopUI();
    }
    
    public void OnClickEnter()
    {
        HideAnimation(OnEnter);
    }
    
    public void OnClickCancle()
    {
        HideAnimation(OnCancle);
    }

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (UISingleton<UIManager>.Instance == null)
        {
            return;
        }

        // Only the top UI handles input, so a dialog opened above another window does not let both
        // react.
        if (UISingleton<UIManager>.Instance.GetCurrentUI() != gameObject)
        {
            return;
        }

        // Cancel is checked first, so when both are pressed in the same frame the dialog cancels.
        if (GameInput.UICancelPressed())
        {
            OnClickCancle();
        }
        else if (GameInput.ButtonSouthPressedThisFrame() || Input.GetKeyDown(KeyCode.Return))
        {
            OnClickEnter();
        }
    }
    

}
