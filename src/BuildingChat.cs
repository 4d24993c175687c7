/*
 * A speech-bubble UI element that follows a world-space target on the main canvas and pops in and
 * out with scale tweens.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class BuildingChat : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI txtDesc;
    [SerializeField] private RectTransform root;
    public Transform target;

    void Start()
    {
        
    }

    void Update()
    {
        if (target)
        {
            // Each frame projects the target's world position to a local point on the main canvas,
            // then places the bubble 60 units above it.
            Vector3 viewportPos = Camera.main.WorldToViewportPoint(target.position);
            Vector3 screenPos = Camera.main.ViewportToScreenPoint(viewportPos);
            Vector2 localPos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(UISingleton<GameManager>.Instance.mainCanvas.GetComponent<RectTransform>(), screenPos, Camera.main, out localPos);
            GetComponent<RectTransform>().anchoredPosition = localPos + new Vector2(0f, 60f);
        }
    }

    public void Show(string content, float duration = 0f)
    {
        // Turns literal backslash-n sequences in the text into real line breaks.
        content = content.Replace("\\n", "\n");
        txtDesc.text = content;
        // Cancelling a pending Hide and killing running tweens lets a new Show interrupt an
        // earlier one without it being hidden midway.
        CancelInvoke("Hide");
        transform.DOKill();
        transform.localScale = Vector3.zero;
        transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
        gameObject.SetActive(true);
        // A zero or negative duration keeps the bubble shown until Hide is called.
        if (duration > 0f)
        {
            Invoke("Hide", duration);
        }
    }

    public void Hide()
    {
        // The object is deactivated only after the shrink tween completes.
        transform.DOScale(0f, 0.3f).OnComplete(() =>
        {
            gameObject.SetActive(false);
        });
    }
}
