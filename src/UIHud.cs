/*
 * Polls the player's stats every frame and redraws the health text and bars, the level and the
 * experience bar only when a watched value has changed. imgHp jumps to the new health fill at
 * once, while imgHpEx catches up over half a second.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIHud : MonoBehaviour {
    private void Start() {
    }

    private void Update() {
        CharacterStats characterStats = Singleton<PlayerManager>.Instance.CharacterStats;
        if (this.lastCurrentHp != characterStats.CurrentHp || this.lastHp != characterStats.Hp) {
            this.txtHp.text = ((int)characterStats.CurrentHp).ToString() + "/" + ((int)characterStats.Hp).ToString();
            this.imgHp.fillAmount = characterStats.CurrentHp / characterStats.Hp;
            // Kills the running catch-up tween so a new change restarts it from the current fill.
            this.imgHpEx.DOKill(false);
            this.imgHpEx.DOFillAmount(this.imgHp.fillAmount, 0.5f);
            this.lastCurrentHp = characterStats.CurrentHp;
            this.lastHp = characterStats.Hp;
        }

        if (this.lastLevel != (float)ScenePlayerData.level) {
            this.txtLevel.text = ScenePlayerData.level.ToString();
            this.lastLevel = (float)ScenePlayerData.level;
        }

        if (this.lastExp == (float)ScenePlayerData.currentTotalExp) {
            return;
        }

        // Fill is total experience divided by the next-level requirement; for example, 150 of 300
        // fills half the bar.
        float num = (float)ScenePlayerData.currentTotalExp;
        float expToNextLevel = CharacterExp.GetExpToNextLevel(ScenePlayerData.level);
        this.imgExp.DOFillAmount(num / expToNextLevel, 0.3f);
        this.lastExp = (float)ScenePlayerData.currentTotalExp;
    }

    [SerializeField] private TextMeshProUGUI txtHp;
    [SerializeField] private TextMeshProUGUI txtLevel;
    [SerializeField] private Image imgHp;
    [SerializeField] private Image imgHpEx;
    [SerializeField] private Image imgExp;
    /// <summary>
    /// Starting at -1 makes the first frame differ from any non-negative stat, so every display
    /// draws once.
    /// </summary>
    private float lastCurrentHp = -1f;
    private float lastHp = -1f;
    private float lastExp = -1f;
    private float lastLevel = -1f;
}
