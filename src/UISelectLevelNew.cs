/*
 * Pulses a highlight on a level-select marker while the level it stands for is listed as newly
 * opened in the save data. Update watches AppData.curMapIndex, and on a change RefreshState builds
 * a level key from the map index and difficulty, shows or hides the target, and starts or stops an
 * endless scale-and-color loop. The tween, the cached default scale and color, and the visibility
 * flag are shared by all methods. PlayTween re-caches and resets the visuals before it builds the
 * loop, and StopTween with ResetTweenVisuals restore the marker when it hides.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UISelectLevelNew : MonoBehaviour
{
    [Header("显示目标（为空则使用当前物体）")]
    [SerializeField] private GameObject displayTarget;
    [Header("关卡参数（1,2,3）")]
    [SerializeField, Range(1, 4)] private int difficulty = 1;
    [SerializeField] private float scaleMultiplier = 1.1f;
    [SerializeField] private float duration = 1.2f;

    private Vector3 defaultScale;
    private Color defaultColor = Color.white;
    private Graphic colorGraphic;
    private Tween breatheTween;
    /// <summary>
    /// No map index equals this value, so Update sees a change until RefreshState records the real
    /// index.
    /// </summary>
    private int lastMapIndex = int.MinValue;
    private bool isVisible;
    private CanvasGroup selfCanvasGroup;

    private Transform TweenTarget => displayTarget != null ? displayTarget.transform : transform;

    private void Awake()
    {
        if (displayTarget == null)
        {
            displayTarget = gameObject;
        }

        CacheDefaultScale();
        CacheDefaultColor();
    }

    private void OnEnable()
    {
        // Clears the recorded index and forces a refresh, so visibility is applied again even when
        // isVisible already matches.
        lastMapIndex = int.MinValue;
        RefreshState(true);
    }

    private void Update()
    {
        // Polls every frame, but RefreshState runs only when the map index changes.
        if (AppData.curMapIndex != lastMapIndex)
        {
            RefreshState(false);
        }
    }

    private void OnDisable()
    {
        // Restores scale and color so the marker is not left enlarged or tinted mid-pulse when it
        // is enabled again.
        StopTween();
        ResetTweenVisuals();
    }

    private void OnDestroy()
    {
        StopTween();
    }

    private void RefreshState(bool forceRefresh)
    {
        lastMapIndex = AppData.curMapIndex;
        // For example, map index 1 with difficulty 2 gives 1 * 3 + 2 = 5, while difficulty 4 gives
        // 7 for every map index.
        int key = difficulty == 4 ? 7 : lastMapIndex * 3 + difficulty;
        bool shouldShow = !AppData.isDemo &&
                          AppData.saveData != null &&
                          AppData.saveData.newLevelOpends != null &&
                          AppData.saveData.newLevelOpends.Contains(key);

        if (forceRefresh || shouldShow != isVisible)
        {
            isVisible = shouldShow;
            SetTargetVisible(shouldShow);
        }

        if (shouldShow)
        {
            PlayTween();
        }
        else
        {
            // Visuals are reset only if a loop was running, so hiding an idle marker leaves its
            // scale and color alone.
            bool wasRunning = breatheTween != null;
            StopTween();
            if (wasRunning)
            {
                ResetTweenVisuals();
            }
        }
    }

    private void CacheDefaultScale()
    {
        if (TweenTarget != null)
        {
            defaultScale = TweenTarget.localScale;
        }
    }

    private void CacheDefaultColor()
    {
        colorGraphic = ResolveColorGraphic();
        if (colorGraphic != null)
        {
            defaultColor = colorGraphic.color;
        }
    }

    /// <summary>
    /// Prefers a Graphic on displayTarget itself, then the first one among its children, including
    /// inactive ones. The same search on this object is used when displayTarget is null.
    /// </summary>
    private Graphic ResolveColorGraphic()
    {
        if (displayTarget != null)
        {
            var graphic = displayTarget.GetComponent<Graphic>();
            if (graphic != null)
            {
                return graphic;
            }

            return displayTarget.GetComponentInChildren<Graphic>(true);
        }

        var selfGraphic = GetComponent<Graphic>();
        if (selfGraphic != null)
        {
            return selfGraphic;
        }

        return GetComponentInChildren<Graphic>(true);
    }

    private void ResetTweenVisuals()
    {
        if (TweenTarget != null)
        {
            TweenTarget.localScale = defaultScale;
        }

        if (colorGraphic != null)
        {
            colorGraphic.color = defaultColor;
        }
    }

    private void SetTargetVisible(bool visible)
    {
        // A separate target is toggled with SetActive, and its defaults are cached again after
        // activation.
        if (displayTarget != gameObject)
        {
            displayTarget.SetActive(visible);
            if (visible)
            {
                CacheDefaultScale();
                CacheDefaultColor();
                BringToFront();
            }
            return;
        }

        // When the target is this object, a CanvasGroup hides it instead of SetActive, because
        // deactivating it would stop Update from polling. Alpha 0 with raycasts off also blocks
        // input.
        if (selfCanvasGroup == null)
        {
            selfCanvasGroup = GetComponent<CanvasGroup>();
            if (selfCanvasGroup == null)
            {
                selfCanvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }

        selfCanvasGroup.alpha = visible ? 1f : 0f;
        selfCanvasGroup.interactable = visible;
        selfCanvasGroup.blocksRaycasts = visible;

        if (visible)
        {
            BringToFront();
        }
    }

    private void BringToFront()
    {
        transform.SetAsLastSibling();

        if (displayTarget != null && displayTarget != gameObject)
        {
            displayTarget.transform.SetAsLastSibling();
        }
    }

    private void PlayTween()
    {
        var target = TweenTarget;
        if (target == null || !isVisible)
        {
            return;
        }

        // A live loop is left running, so calls while the marker is shown do not restart the
        // pulse.
        if (breatheTween != null && breatheTween.IsActive())
        {
            return;
        }

        StopTween();

        CacheDefaultScale();
        CacheDefaultColor();
        ResetTweenVisuals();
        BringToFront();

        // With duration 1.2 and multiplier 1.1, the target grows to 110% and tints to white over
        // 0.6 s, then returns to its defaults over 0.6 s.
        float halfDuration = duration * 0.5f;
        var sequence = DOTween.Sequence();

        sequence.Append(target
            .DOScale(defaultScale * scaleMultiplier, halfDuration)
            .SetEase(Ease.InOutSine));

        if (colorGraphic != null)
        {
            sequence.Join(colorGraphic
                .DOColor(Color.white, halfDuration)
                .SetEase(Ease.InOutSine));
        }

        sequence.Append(target
            .DOScale(defaultScale, halfDuration)
            .SetEase(Ease.InOutSine));

        if (colorGraphic != null)
        {
            sequence.Join(colorGraphic
                .DOColor(defaultColor, halfDuration)
                .SetEase(Ease.InOutSine));
        }

        // -1 loops forever, and SetUpdate(true) runs on unscaled time, so the pulse continues when
        // Time.timeScale is 0.
        breatheTween = sequence
            .SetLoops(-1)
            .SetUpdate(true);
    }

    private void StopTween()
    {
        // Setting the field to null lets RefreshState tell whether a loop was running.
        if (breatheTween == null)
        {
            return;
        }

        breatheTween.Kill();
        breatheTween = null;
    }
}
