/*
 * Converts an amount of one soul currency into another on the client. The player picks a source
 * and a target among three currencies, and a whole-number slider picks an amount from 0 up to the
 * owned source balance read from AppData.saveData. Preview texts show what is spent and what
 * CurrencyConverter says will be received. Refresh is the common path: it redraws balances, clamps
 * the slider to the current balance, then updates the preview, the buttons and the check marks.
 * The currency setters keep source and target different, and a successful conversion resets the
 * amount to zero and refreshes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 货币转换界面（免费模式）
/// 转换直接在客户端执行。
/// </summary>
public class UICurrencyConvert : UISingleton<UICurrencyConvert>
{
    // 货币类型列表（按顺序循环切换）
    private static readonly CurrencyType[] SoulCurrencies = new CurrencyType[]
    {
        CurrencyType.SoulThread,
        CurrencyType.SoulIngot,
        CurrencyType.SoulDust
    };

    [Header("拥有的货币数量文本")]
    [SerializeField]
    private TextMeshProUGUI txtSoulThread;
    [SerializeField]
    private TextMeshProUGUI txtSoulIngot;
    [SerializeField]
    private TextMeshProUGUI txtSoulDust;

    [Header("左边消耗预览文本（3个分别对应魂丝/魂锭/魂尘）")]
    [SerializeField]
    private TextMeshProUGUI txtConsumeSoulThread;
    [SerializeField]
    private TextMeshProUGUI txtConsumeSoulIngot;
    [SerializeField]
    private TextMeshProUGUI txtConsumeSoulDust;

    [Header("右边获得预览文本（3个分别对应魂丝/魂锭/魂尘）")]
    [SerializeField]
    private TextMeshProUGUI txtGetSoulThread;
    [SerializeField]
    private TextMeshProUGUI txtGetSoulIngot;
    [SerializeField]
    private TextMeshProUGUI txtGetSoulDust;

    [Header("交互组件")]
    [SerializeField]
    private Slider amountSlider;

    // 转换按钮
    [SerializeField]
    private Button btnConvert;

    // 减少按钮
    [SerializeField]
    private Button btnDecrease;

    // 增加按钮
    [SerializeField]
    private Button btnIncrease;

    /// <summary>
    /// In Start both values are copied onto the decrease and increase buttons when they are
    /// HoldButtons, replacing the buttons' own settings. On plain Buttons they have no effect.
    /// </summary>
    [Header("连续按压设置（仅当按钮为HoldButton时生效）")]
    [SerializeField]
    private float holdDelay = 0.5f;
    [SerializeField]
    private float holdInterval = 0.1f;


    [Header("来源货币选中标记（Right节点）")]
    [SerializeField]
    private GameObject fromCheckSoulThread;
    [SerializeField]
    private GameObject fromCheckSoulIngot;
    [SerializeField]
    private GameObject fromCheckSoulDust;

    [Header("目标货币选中标记（Right节点）")]
    [SerializeField]
    private GameObject toCheckSoulThread;
    [SerializeField]
    private GameObject toCheckSoulIngot;
    [SerializeField]
    private GameObject toCheckSoulDust;

    /// <summary>
    /// SetFromCurrency and SetToCurrency keep source and target different by moving the other one
    /// along the cycle. The serialized defaults apply until one of those setters is called.
    /// </summary>
    [SerializeField]
    private CurrencyType fromCurrency = CurrencyType.SoulThread;

    [SerializeField]
    private CurrencyType toCurrency = CurrencyType.SoulIngot;

    // 当前输入的转换金额
    private long currentAmount;

    private void Start()
    {
        Debug.Log($"[UICurrencyConvert] Start — btnDecrease={(btnDecrease != null ? btnDecrease.GetType().Name : "null")}, btnIncrease={(btnIncrease != null ? btnIncrease.GetType().Name : "null")}, amountSlider={amountSlider}");

        if (amountSlider != null)
        {
            // Whole numbers keep the slider value integral, so the cast to long in
            // OnSliderValueChanged drops nothing.
            amountSlider.wholeNumbers = true;
            amountSlider.onValueChanged.AddListener(OnSliderValueChanged);
        }

        if (btnConvert != null)
        {
            btnConvert.onClick.AddListener(OnClickConvert);
        }

        // 减少按钮：普通点击一次 + 支持按压连续触发
        if (btnDecrease != null)
        {
            btnDecrease.onClick.AddListener(OnClickDecrease);

            // 注入连续按压逻辑
            HoldButton holdBtn = btnDecrease as HoldButton;
            Debug.Log($"holdBtn:{holdBtn}");
            if (holdBtn != null)
            {
                // 覆盖 Inspector 上的默认值
                holdBtn.holdDelay = holdDelay;
                holdBtn.holdInterval = holdInterval;

                holdBtn.onHold += OnClickDecrease;
            }
        }

        // 增加按钮：普通点击一次 + 支持按压连续触发
        if (btnIncrease != null)
        {
            btnIncrease.onClick.AddListener(OnClickIncrease);

            // 注入连续按压逻辑
            HoldButton holdBtn = btnIncrease as HoldButton;
            if (holdBtn != null)
            {
                // 覆盖 Inspector 上的默认值
                holdBtn.holdDelay = holdDelay;
                holdBtn.holdInterval = holdInterval;

                holdBtn.onHold += OnClickIncrease;
            }
        }

        // The first Refresh sets the slider maximum from the saved balance before the player can
        // interact.
        Refresh();
    }

    /// <summary>
    /// Only the slider and convert listeners are removed here.
    /// </summary>
    private void OnDestroy()
    {
        if (amountSlider != null)
        {
            amountSlider.onValueChanged.RemoveListener(OnSliderValueChanged);
        }
        if (btnConvert != null)
        {
            btnConvert.onClick.RemoveListener(OnClickConvert);
        }
    }

    /// <summary>
    /// 点击减少按钮
    /// </summary>
    public void OnClickDecrease()
    {
        if (amountSlider == null)
            return;

        // Setting the value fires onValueChanged when it changes, which updates currentAmount, the
        // preview and the button states. At the minimum the value stays the same.
        amountSlider.value = Mathf.Max(amountSlider.minValue, amountSlider.value - 1);
    }

    /// <summary>
    /// 点击增加按钮
    /// </summary>
    public void OnClickIncrease()
    {
        Debug.Log("OnClickIncrease");
        if (amountSlider == null)
            return;

        // The value is capped at maxValue, which Refresh keeps equal to the owned source balance.
        amountSlider.value = Mathf.Min(amountSlider.maxValue, amountSlider.value + 1);
    }

    /// <summary>
    /// 设置来源货币（由按钮点击调用，0-2的整数参数）
    /// 0: SoulThread（魂丝）
    /// 1: SoulIngot（魂锭）
    /// 2: SoulDust（魂尘）
    /// </summary>
    public void SetFromCurrency(int index)
    {
        // Out-of-range indices are ignored, leaving both selections unchanged.
        if (index < 0 || index >= SoulCurrencies.Length)
            return;

        fromCurrency = SoulCurrencies[index];
        // Example: with the target at SoulIngot, SetFromCurrency(1) makes the source SoulIngot
        // too, so the target moves on to SoulDust.
        if (fromCurrency == toCurrency)
        {
            toCurrency = GetNextSoulCurrency(fromCurrency);
        }
        // Refresh re-reads the balance of the new source and clamps the slider to it.
        Refresh();
    }

    /// <summary>
    /// 设置目标货币（由按钮点击调用，0-2的整数参数）
    /// </summary>
    public void SetToCurrency(int index)
    {
        if (index < 0 || index >= SoulCurrencies.Length)
            return;

        toCurrency = SoulCurrencies[index];
        if (toCurrency == fromCurrency)
        {
            // Example: with the source at SoulThread, SetToCurrency(0) moves the source to
            // SoulIngot.
            fromCurrency = GetNextSoulCurrency(toCurrency);
        }
        Refresh();
    }

    /// <summary>
    /// 滑块数值变化
    /// </summary>
    public void OnSliderValueChanged(float value)
    {
        currentAmount = (long)value;
        UpdatePreview();
    }

    /// <summary>
    /// 点击转换按钮
    /// </summary>
    public void OnClickConvert()
    {
        // A zero amount is rejected here, before CurrencyConverter is called.
        if (currentAmount <= 0)
        {
            Debug.LogWarning("[UICurrencyConvert] 转换数量必须大于 0");
            return;
        }

        // 免费模式，直接客户端执行转换
        var result = CurrencyConverter.ConvertWithResult(fromCurrency, toCurrency, currentAmount);

        if (result.Success)
        {
            Debug.Log($"[UICurrencyConvert] 转换成功：{result.InputAmount} {result.From} -> {result.OutputAmount} {result.To}，损耗 {result.LossAmount}");

            // 重置数量并刷新显示
            if (amountSlider != null)
            {
                // Setting the slider to zero fires its change callback. currentAmount is also
                // zeroed directly to cover the case with no slider.
                amountSlider.value = 0;
            }
            currentAmount = 0;
            // Refresh shows the new balances and lowers the slider maximum to the reduced source
            // balance.
            Refresh();
        }
        else
        {
            // On failure the slider and amount keep their values, so the player can adjust and
            // retry.
            Debug.LogWarning($"[UICurrencyConvert] 转换失败：{result.Error}");
        }
    }

    /// <summary>
    /// 刷新显示
    /// </summary>
    private void Refresh()
    {
        // 显示玩家拥有的货币
        if (txtSoulThread != null)
        {
            txtSoulThread.text = GetPlayerCurrency(CurrencyType.SoulThread).ToString();
        }
        if (txtSoulIngot != null)
        {
            txtSoulIngot.text = GetPlayerCurrency(CurrencyType.SoulIngot).ToString();
        }
        if (txtSoulDust != null)
        {
            txtSoulDust.text = GetPlayerCurrency(CurrencyType.SoulDust).ToString();
        }

        // 强制重建 Text 布局，防止数值变化时宽度不刷新
        RebuildTextLayout(txtSoulThread);
        RebuildTextLayout(txtSoulIngot);
        RebuildTextLayout(txtSoulDust);

        // 当前拥有的来源货币数量
        long fromOwned = GetPlayerCurrency(fromCurrency);

        // 设置 Slider 范围
        if (amountSlider != null)
        {
            // The slider range follows the balance. Example: owning 50 with the slider at 80
            // clamps it to 50, and owning 0 fixes it at 0.
            amountSlider.maxValue = fromOwned;
            amountSlider.value = Mathf.Clamp(amountSlider.value, 0, fromOwned);
            // The value is read back after clamping, because clamping may have changed it.
            currentAmount = (long)amountSlider.value;
        }
        else
        {
            // Without a slider the amount stays zero, so OnClickConvert refuses to convert.
            currentAmount = 0;
        }

        // 刷新预览
        UpdatePreview();

        // 刷新按钮状态
        UpdateButtonStates();

        // 更新来源/目标货币选中标记
        UpdateCheckMarks();
    }

    /// <summary>
    /// 更新来源/目标货币的选中标记状态
    /// </summary>
    private void UpdateCheckMarks()
    {
        // Each mark is shown only while its currency is the selected source or target.
        SetCheckActive(fromCheckSoulThread, fromCurrency == CurrencyType.SoulThread);
        SetCheckActive(fromCheckSoulIngot, fromCurrency == CurrencyType.SoulIngot);
        SetCheckActive(fromCheckSoulDust, fromCurrency == CurrencyType.SoulDust);

        SetCheckActive(toCheckSoulThread, toCurrency == CurrencyType.SoulThread);
        SetCheckActive(toCheckSoulIngot, toCurrency == CurrencyType.SoulIngot);
        SetCheckActive(toCheckSoulDust, toCurrency == CurrencyType.SoulDust);
    }

    /// <summary>
    /// 设置标记物体的激活状态
    /// </summary>
    private void SetCheckActive(GameObject checkObj, bool isActive)
    {
        if (checkObj != null)
        {
            checkObj.SetActive(isActive);
        }
    }

    /// <summary>
    /// 刷新按钮交互状态（根据当前 Slider 数值决定减法/加法按钮能否继续点击）
    /// </summary>
    private void UpdateButtonStates()
    {
        if (amountSlider == null)
            return;

        if (btnDecrease != null)
        {
            // With a balance of 0 the maximum equals the minimum, so both buttons become
            // non-interactable.
            btnDecrease.interactable = amountSlider.value > amountSlider.minValue;
        }
        if (btnIncrease != null)
        {
            btnIncrease.interactable = amountSlider.value < amountSlider.maxValue;
        }
    }

    /// <summary>
    /// 更新左右转换预览（纯客户端计算）
    /// Left 显示消耗量，Right 显示获得量
    /// </summary>
    private void UpdatePreview()
    {
        // Output and loss are computed from the amount alone, not from which currencies are
        // chosen.
        long outputAmount = CurrencyConverter.GetOutputAmount(currentAmount);
        long lossAmount = CurrencyConverter.GetLossAmount(currentAmount);

        // 左边消耗预览
        SetConsumeText(CurrencyType.SoulThread, fromCurrency == CurrencyType.SoulThread ? currentAmount : 0);
        SetConsumeText(CurrencyType.SoulIngot, fromCurrency == CurrencyType.SoulIngot ? currentAmount : 0);
        SetConsumeText(CurrencyType.SoulDust, fromCurrency == CurrencyType.SoulDust ? currentAmount : 0);

        // 右边获得预览
        SetGetText(CurrencyType.SoulThread, toCurrency == CurrencyType.SoulThread ? outputAmount : 0);
        SetGetText(CurrencyType.SoulIngot, toCurrency == CurrencyType.SoulIngot ? outputAmount : 0);
        SetGetText(CurrencyType.SoulDust, toCurrency == CurrencyType.SoulDust ? outputAmount : 0);

        // 更新按钮状态
        UpdateButtonStates();
    }

    /// <summary>
    /// 设置某个货币的消耗文本
    /// </summary>
    private void SetConsumeText(CurrencyType type, long amount)
    {
        // A type other than the three leaves every text unchanged.
        switch (type)
        {
            case CurrencyType.SoulThread:
                if (txtConsumeSoulThread != null)
                    txtConsumeSoulThread.text = amount.ToString();
                break;
            case CurrencyType.SoulIngot:
                if (txtConsumeSoulIngot != null)
                    txtConsumeSoulIngot.text = amount.ToString();
                break;
            case CurrencyType.SoulDust:
                if (txtConsumeSoulDust != null)
                    txtConsumeSoulDust.text = amount.ToString();
                break;
        }
    }

    /// <summary>
    /// 设置某个货币的获得预览文本
    /// </summary>
    private void SetGetText(CurrencyType type, long amount)
    {
        switch (type)
        {
            case CurrencyType.SoulThread:
                if (txtGetSoulThread != null)
                    txtGetSoulThread.text = amount.ToString();
                break;
            case CurrencyType.SoulIngot:
                if (txtGetSoulIngot != null)
                    txtGetSoulIngot.text = amount.ToString();
                break;
            case CurrencyType.SoulDust:
                if (txtGetSoulDust != null)
                    txtGetSoulDust.text = amount.ToString();
                break;
        }
    }

    /// <summary>
    /// 获取玩家拥有的某货币数量
    /// </summary>
    private long GetPlayerCurrency(CurrencyType type)
    {
        // With no save loaded every balance reads 0, which makes the slider range 0 to 0.
        if (AppData.saveData == null)
            return 0;

        return type switch
        {
            CurrencyType.SoulThread => AppData.saveData.SoulThread,
            CurrencyType.SoulIngot => AppData.saveData.SoulIngot,
            CurrencyType.SoulDust => AppData.saveData.SoulDust,
            _ => 0
        };
    }

    /// <summary>
    /// 获取下一个魂货（按 SoulThread → SoulIngot → SoulDust 循环）
    /// </summary>
    private CurrencyType GetNextSoulCurrency(CurrencyType current)
    {
        // Example: SoulDust sits at index 2, so (2 + 1) % 3 = 0 returns SoulThread. A currency not
        // in the list also returns SoulThread.
        for (int i = 0; i < SoulCurrencies.Length; i++)
        {
            if (SoulCurrencies[i] == current)
                return SoulCurrencies[(i + 1) % SoulCurrencies.Length];
        }
        return SoulCurrencies[0];
    }

    /// <summary>
    /// 强制重建指定 TextMeshProUGUI 所在布局链路，
    /// 修复数值变化时 Text 及父级 Layout 宽度未实时刷新的问题。
    /// </summary>
    private void RebuildTextLayout(TextMeshProUGUI text)
    {
        if (text == null)
            return;

        // The parent is rebuilt rather than the text itself, so its layout resizes around the new
        // text. A text with no parent is skipped.
        Transform parentTransform = text.transform.parent;
        if (parentTransform == null)
            return;

        LayoutRebuilder.ForceRebuildLayoutImmediate(parentTransform as RectTransform);
    }
}
