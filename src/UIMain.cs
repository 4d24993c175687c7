/*
 * Runs the title screen. Start switches to the English title when the language index is not 0,
 * blocks player movement, fades the title in, pops the three main buttons in one after another,
 * and hides two community buttons on web builds. OnClickStart shrinks and slides the menu out
 * while the background fades to black. If the first guide is unfinished, it then loads the game
 * scene in battle-guide mode; otherwise it hides the menu and invokes OnStart. isStarting makes
 * the start run once and blocks the settings and quit buttons after it.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIMain : MonoBehaviour, IPointerDownHandler {
    private void Awake() {
    }

    private void Start() {
        // Any language index other than 0 uses the English title sprite, resized to its native
        // size.
        if (AppData.saveData.currentLanguage != 0) {
            this.title.GetComponent<Image>().sprite = this.englishTitle;
            this.title.GetComponent<Image>().SetNativeSize();
        }

        Singleton<PlayerManager>.Instance.IgnoreMovement = true;
        // The title starts as fully transparent black and tweens to opaque white over 1.2 seconds.
        this.title.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
        this.title.GetComponent<Image>().DOColor(Color.white, 1.2f);
        Color color = this.txtStart.color;
        color.a = 0f;
        this.txtStart.color = color;
        if (AppData.isWebGame) {
            this.btnDicover.gameObject.SetActive(false);
            this.btnJoin.gameObject.SetActive(false);
        }

        this.btnStart.localScale = Vector3.zero;
        this.btnSet.localScale = Vector3.zero;
        this.btnQuit.localScale = Vector3.zero;
        // Delays of 0.4, 0.5 and 0.6 seconds make Start, Settings and Quit pop in one after
        // another, each overshooting slightly with OutBack.
        this.btnStart.DOScale(1f, 0.5f).SetDelay(0.4f).SetEase(Ease.OutBack);
        this.btnSet.DOScale(1f, 0.5f).SetDelay(0.5f).SetEase(Ease.OutBack);
        this.btnQuit.DOScale(1f, 0.5f).SetDelay(0.6f).SetEase(Ease.OutBack);
    }

    private void Update() {
        if (this.frames == null) {
            return;
        }

        int count = this.frames.Count;
    }

    public void OnPointerDown(PointerEventData eventData) {
    }

    private bool IsMouseClick() {
        return Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2);
    }

    public void OnClickStart() {
        if (this.isStarting) {
            return;
        }
        AudioManager.Instance.PlaySound(AudioHash.Menu_Click, 1f, 1f);
        this.isStarting = true;
        this.btnStart.DOScale(0f, 0.4f).SetEase(Ease.InBack);
        this.btnSet.DOScale(0f, 0.4f).SetDelay(0.05f).SetEase(Ease.InBack);
        this.btnQuit.DOScale(0f, 0.4f).SetDelay(0.1f).SetEase(Ease.InBack);
        this.btnDicover.GetComponent<RectTransform>().DOAnchorPosX(-600f, 0.6f, false);
        this.btnQQ.GetComponent<RectTransform>().DOAnchorPosX(-600f, 0.6f, false);
        this.btnJoin.GetComponent<RectTransform>().DOAnchorPosX(-600f, 0.6f, false);
        this.btnSetting.GetComponent<RectTransform>().DOAnchorPosX(300f, 0.6f, false);
        this.title.GetComponent<RectTransform>().DOAnchorPosY(300f, 0.6f, false);
        this.txtStart.DOFade(0f, 0.6f);
        // Everything after the click waits for this 0.6-second fade, so the scene change or hide
        // happens behind a black screen.
        base.GetComponent<Image>().DOColor(Color.black, 0.6f).SetEase(Ease.InOutQuad).OnComplete(delegate () {
            AppData.hasShownMain = true;
            // Movement is allowed again on both paths, before either loading the scene or
            // returning to the world.
            Singleton<PlayerManager>.Instance.IgnoreMovement = false;
            // Until the first guide is finished, Start goes straight to the game scene with the
            // battle-guide flag set, and this menu is not hidden.
            if (!AppData.saveData.isGuideFinish1) {
                ScenePlayerData.isBattleGuiding = true;
                AppData.LoadingScene(SceneName.GameScene);
                return;
            }
            base.gameObject.SetActive(false);
            this.OnStart?.Invoke();
        });
    }

    public void OnClickQQ() {
        Application.OpenURL("https://community.example/qq-group");
    }

    public void OnClickDiscard() {
        Application.OpenURL("https://community.example/discord-invite");
    }

    public void OnClickSet() {
        if (this.isStarting) {
            return;
        }
        UISingleton<UIManager>.Instance.OpenUI(UISingleton<UISetting>.Instance.gameObject);
    }

    public void OnClickQuit() {
        if (this.isStarting) {
            return;
        }
        Application.Quit();
    }

    [SerializeField] private Transform title;
    [SerializeField] private TextMeshProUGUI txtStart;
    [SerializeField] private Transform btnSetting;
    [SerializeField] private Transform btnDicover;
    [SerializeField] private Transform btnQQ;
    [SerializeField] private Transform btnJoin;
    [SerializeField] private Transform btnStart;
    [SerializeField] private Transform btnSet;
    [SerializeField] private Transform btnQuit;
    [SerializeField] private Image image;

    [SerializeField] private Sprite englishTitle;

    public float frameRate = 10f;
    /// <summary>
    /// Invoked once after the start fade, and only when the first guide is already finished.
    /// </summary>
    public Action OnStart;

    public List<Sprite> frames;
    private int currentFrame;
    private float timer;
    private bool isStarting;
    private bool isButtonClick;
}
