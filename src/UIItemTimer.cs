/*
 * Shows one timed item: an icon, a countdown in whole seconds on scaled time that stops at zero,
 * and a pulsing highlight that SetTrigger shows or hides.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIItemTimer : MonoBehaviour {
    private void Start() {
        this.imgTrigger.transform.localScale = Vector3.one;
        // Pulses between scale 1 and 1.1, 0.6 seconds each way, without end.
        this.imgTrigger.transform.DOScale(1.1f, 0.6f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
    }

    public void Init(Sprite sprite, float duration) {
        this.icon.sprite = sprite;
        this.remainingTime = duration;
        this.UpdateTimeText();
    }

    public void ResetDuration(float duration) {
        this.remainingTime = duration;
        this.UpdateTimeText();
    }

    public void SetTrigger(bool value) {
        this.isTrigger = value;
        if (value) {
            this.imgTrigger.gameObject.SetActive(true);
        }
        else {
            this.imgTrigger.gameObject.SetActive(false);
        }
    }

    private void Update() {
        // Ticking stops at zero, so the text stays at "0s" until ResetDuration supplies new time.
        if (this.remainingTime <= 0f) {
            return;
        }
        this.remainingTime -= Time.deltaTime;
        if (this.remainingTime <= 0f) {
            this.remainingTime = 0f;
        }

        this.UpdateTimeText();
    }

    private void UpdateTimeText() {
        // Rounds up, so 2.3 seconds left shows "3s" and only exactly zero shows "0s".
        this.timeText.text = Mathf.CeilToInt(Mathf.Max(this.remainingTime, 0f)).ToString() + "s";
    }

    [SerializeField] public Image icon;
    [SerializeField] private TextMeshProUGUI timeText;
    [SerializeField] private Image imgTrigger;
    public bool isTrigger;
    private float remainingTime;
}
