/*
 * Shows the hint bar only in mouse-and-keyboard mode. Awake makes sure the container has a
 * CanvasGroup and a LayoutElement, OnEnable subscribes to InputModeState changes, and Refresh
 * hides the bar through alpha and layout instead of deactivating it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 在鼠标键盘模式下显示按键提示，其他输入模式下隐藏（通过 CanvasGroup 透明度与 LayoutElement 忽略布局实现）。
/// </summary>
public class KeyboardHints : MonoBehaviour
{
    [Tooltip("需随输入模式显隐的容器；留空则使用本 GameObject")]
    [SerializeField] private GameObject hintsBar;

    CanvasGroup _canvasGroup;
    LayoutElement _layoutElement;
    bool _visible;

    void Awake()
    {
        if (hintsBar == null)
            hintsBar = gameObject;

        // If hintsBar is this GameObject, deactivating it would run OnDisable and drop the
        // mode-change subscription, so hiding never uses SetActive.
        hintsBar.SetActive(true);

        _canvasGroup = hintsBar.GetComponent<CanvasGroup>();
        if (_canvasGroup == null)
            _canvasGroup = hintsBar.AddComponent<CanvasGroup>();

        _layoutElement = hintsBar.GetComponent<LayoutElement>();
        if (_layoutElement == null)
            _layoutElement = hintsBar.AddComponent<LayoutElement>();
    }

    void OnEnable()
    {
        InputModeState.OnChanged += OnInputModeChanged;
        // The refresh is forced because _visible starts false: in another mode an unforced call
        // would return early and leave alpha as it was.
        Refresh(true);
    }

    void OnDisable()
    {
        InputModeState.OnChanged -= OnInputModeChanged;
    }

    void OnInputModeChanged(InputMode mode)
    {
        Refresh(false);
    }

    void Refresh(bool force = false)
    {
        if (hintsBar == null || _canvasGroup == null || _layoutElement == null)
            return;

        bool show = InputModeState.IsMouseKeyboard;
        if (!force && _visible == show)
            return;

        _visible = show;
        _canvasGroup.alpha = show ? 1f : 0f;
        _canvasGroup.interactable = show;
        _canvasGroup.blocksRaycasts = false;
        // Ignoring layout while hidden lets the parent layout group close the gap, and marking the
        // parent for rebuild applies it.
        _layoutElement.ignoreLayout = !show;

        if (hintsBar.transform.parent is RectTransform parentRt)
            LayoutRebuilder.MarkLayoutForRebuild(parentRt);
    }
}
