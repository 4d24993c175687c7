/*
 * Loops a small nudge on an Image using a DOTween sequence. Each cycle waits 2 seconds, slides the
 * rect 10 units left of its captured start over 1 second, then snaps back, and this repeats
 * forever on unscaled time. The sequence is rebuilt on enable and killed on disable or destroy.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LightScript : MonoBehaviour
{
    public Image light;

    private RectTransform _rectTransform;
    private Vector2 _originAnchoredPos;
    private Sequence _sequence;

    void Start()
    {
        Initialize();
        PlayLoop();
    }

    void Update()
    {

    }

    private void OnEnable()
    {
        if(_rectTransform==null)
        {
            Initialize();
        }
        // Unity runs OnEnable before Start, so both start the loop on first activation; PlayLoop
        // kills any running sequence first, which leaves only one.
        PlayLoop();
    }

    private void OnDisable()
    {
        KillSequence();
    }

    private void OnDestroy()
    {
        KillSequence();
    }

    private void Initialize()
    {
        if (light == null)
            light = GetComponent<Image>();

        _rectTransform = light != null ? light.rectTransform : GetComponent<RectTransform>();

        if (_rectTransform != null)
            _originAnchoredPos = _rectTransform.anchoredPosition;
    }

    private void PlayLoop()
    {
        if (_rectTransform == null)
            return;

        KillSequence();

        _sequence = DOTween.Sequence();

        _sequence.AppendInterval(2f);

        _sequence.Append(
            _rectTransform
                .DOAnchorPos(_originAnchoredPos + new Vector2(-10f, 0f), 1f)
                .SetEase(Ease.InOutSine)
        );

        _sequence.Append(
            _rectTransform.DOAnchorPos(_originAnchoredPos, 0f)
        );

        _sequence.SetLoops(-1);
        // Passing true makes the sequence ignore Time.timeScale, so it keeps moving while the game
        // is paused.
        _sequence.SetUpdate(true);
    }

    private void KillSequence()
    {
        if (_sequence != null)
        {
            _sequence.Kill();
            _sequence = null;
        }
    }
}
