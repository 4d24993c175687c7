using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Result screen of the gift level's forge (MapBuilding15): shows the hilt that was forged and puts
/// it in the player's bag when taken, or in the temporary bag when the bag is full. The title tells
/// a finished round from a forge the player left early (the weaker hilt). Taking it closes the
/// screen, which resumes the game.
/// </summary>
public class WeaponGiftForgeStats : UISingleton<WeaponGiftForgeStats>
{
    [SerializeField] private Image icon;
    [SerializeField] private TextMeshProUGUI txtName;
    [SerializeField] private TextMeshProUGUI txtAttack;
    [SerializeField] private TextMeshProUGUI txtAttackInterval;

    [Header("锻造完成标题")]
    [SerializeField] private GameObject titleFinish;
    [Header("提前离开标题")]
    [SerializeField] private GameObject titleTempExit;

    [Header("品质颜色（白、绿、蓝、紫、橙、红）")]
    [SerializeField] private List<Color> colors = new List<Color>();

    private SwordHiltData curSwordData;

    private void Update()
    {
        if (curSwordData == null || !InputModeState.IsGamepad)
        {
            return;
        }
        if (UISingleton<UIManager>.Instance != null && UISingleton<UIManager>.Instance.GetCurrentUI() != gameObject)
        {
            return;
        }
        if (GameInput.ButtonSouthPressedThisFrame() && UINavInputGuard.TryConsumeSouth())
        {
            OnClickTake();
        }
    }

    /// <summary>
    /// Fills the screen with the hilt; the caller opens it through UIManager afterwards.
    /// </summary>
    public void SetSwordData(SwordHiltData swordData, bool isTempExit = false)
    {
        curSwordData = swordData;
        titleFinish.SetActive(!isTempExit);
        titleTempExit.SetActive(isTempExit);
        icon.sprite = swordData.Icon();
        icon.SetNativeSize();
        txtName.text = swordData.Name;
        int qualityIndex = (int)swordData.Quality - 1;
        if (qualityIndex >= 0 && qualityIndex < colors.Count)
        {
            txtName.color = colors[qualityIndex];
        }
        txtAttack.text = AppData.GetAffixName(WeaponAffixesType.Attack) + ":" + AppData.ToIntString(swordData.Attack, false, "0");
        txtAttackInterval.text = AppData.GetAffixName(WeaponAffixesType.AttackInterval) + ":" + AppData.ToIntString(swordData.AttackInterval, false, "0");
    }

    /// <summary>
    /// The take button: the hilt goes to the bag (or the temporary bag), a message reports where,
    /// and the screen closes.
    /// </summary>
    public void OnClickTake()
    {
        if (curSwordData == null)
        {
            return;
        }
        SwordHiltData swordData = curSwordData;
        curSwordData = null;

        BagGridType gridType = BagGridType.PlayerBag;
        BagItem bagItem = PlayerBagGrid.Instance.AddItem(swordData);
        if (bagItem == null)
        {
            bagItem = TempBagGrid.Instance.AddItem(swordData);
            gridType = BagGridType.TempBag;
        }
        if (bagItem != null)
        {
            MessageManager.Instance.ShowMessage(swordData, gridType);
        }
        UISingleton<UIManager>.Instance.CloseTopUI();
    }
}
