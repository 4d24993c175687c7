/*
 * Shows a one-time control hint, with the gamepad or keyboard variant chosen by the current input
 * mode. Show works only while the saved openKeyPrompt flag is set, and clears and saves that flag
 * at once, so later calls do nothing until the flag is set again. While the hint is shown, it
 * swaps variants when the input mode changes and hides itself after 10 seconds or when any UI is
 * open.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIKeyPrompt : MonoBehaviour {
    private void Start() {
    }

    private void OnEnable() {
        this.UpdateHandle();
    }

    private void UpdateHandle() {
        this.curHandleMode = InputModeState.Current;
        if (this.curHandleMode == InputMode.Gamepad) {
            this.handle.SetActive(true);
            this.keyboard.SetActive(false);
        }
        else {
            this.handle.SetActive(false);
            this.keyboard.SetActive(true);
        }
    }

    private void Update() {
        if (!this.isShow) {
            return;
        }
        if (this.curHandleMode != InputModeState.Current) {
            this.UpdateHandle();
        }
        this.timeCount += Time.deltaTime;
        // Counts scaled time, so the 10 seconds stretch out while the game runs slower.
        if (this.timeCount >= 10f) {
            base.gameObject.SetActive(false);
        }

        if (UISingleton<UIManager>.Instance.HasActiveUI) {
            base.gameObject.SetActive(false);
        }
    }

    public void Show() {
        if (!AudioSave.Data.openKeyPrompt) {
            return;
        }
        base.gameObject.SetActive(true);
        this.isShow = true;
        AudioSave.Data.openKeyPrompt = false;
        AudioSave.Save();
    }
    [SerializeField] private GameObject keyboard;
    [SerializeField] private GameObject handle;

    private InputMode curHandleMode;
    private bool isShow;
    private float timeCount;
}
