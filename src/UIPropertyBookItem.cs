/*
 * Shows one weapon affix's name, its current bonus and a "+" preview of the bonus that pending
 * level changes would add, and works out what those pending levels cost. The saved and pending
 * levels come from the first UIPropertyItem in the scene whose Type matches this one, so each
 * refresh scans the scene. Bonus text uses two decimals only when the value has a fractional part,
 * and percent-type affixes are multiplied by 100 first. The scale punch on the value text plays
 * only after the first display, and only from the frame after the object is enabled.
 */
using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine;

public class UIPropertyBookItem : MonoBehaviour
{
    [SerializeField]
    private WeaponAffixesType type;
    [SerializeField]
    private TextMeshProUGUI label;
    [SerializeField]
    private TextMeshProUGUI value;
    [SerializeField]
    private TextMeshProUGUI value2;

    [Header("Value Change Animation")]
    [SerializeField]
    private float valuePunchScale = 1.3f;

    /// <summary>
    /// Cached results of RefreshTotals, which RefreshView and both GetTotalCost methods recompute
    /// before use.
    /// </summary>
    private float _totalCost1;
    private float _totalCost2;

    [SerializeField]
    private float valuePunchDuration = 0.28f;
    private Tween _valueTween;
    /// <summary>
    /// Set by the first RefreshView and never cleared, so the object's very first display never
    /// animates, even after a later re-enable.
    /// </summary>
    private bool _hasInitializedValue;
    /// <summary>
    /// Stays false until one frame after OnEnable, so RefreshBookDisplay calls made while the panel
    /// is opening update the text without a punch.
    /// </summary>
    private bool _allowValueChangeAnimation;

    public WeaponAffixesType Type => type;

    private void Start()
    {
        RefreshView(false);
    }

    private void OnEnable()
    {
        _allowValueChangeAnimation = false;
        RefreshView(false);
        // The coroutine only sets the flag after yielding one frame.
        StartCoroutine(EnableValueChangeAnimationNextFrame());
    }

    private void OnDisable()
    {
        _allowValueChangeAnimation = false;
        // Killing the tween mid-punch would leave the text enlarged, so the scale is reset to one.
        _valueTween?.Kill();

        if (value != null)
        {
            value.rectTransform.localScale = Vector3.one;
        }
    }

    public void RefreshBookDisplay(bool playValueChangeAnimation)
    {
        if (!_allowValueChangeAnimation)
        {
            RefreshView(false);
            return;
        }

        RefreshView(playValueChangeAnimation);
    }

    private void RefreshView(bool playAnimation)
    {
        AffixesData data = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(type);

        label.text = data.Name;

        float totalValue = CharactersAdvManager.CharacterAdvBonus(type);
        // Called for its side effect of updating the cached cost fields; its result is not used in
        // the text here.
        RefreshTotals();

        float baseValue = totalValue;

        int savedLevel;
        int currentLevel;

        if (data.BonusType == AffixesBonusType.percent)
        {
            float percentValue = baseValue * 100f;
            // Example: 0.125 becomes 12.5, which is fractional, so the text is "12.50%"; 0.2
            // becomes 20 and shows "20%". The 0.0001 tolerance absorbs float error such as
            // 20.000002.
            bool isDecimal = Mathf.Abs(percentValue % 1f) > 0.0001f;

            value.text = isDecimal ? percentValue.ToString("F2") + "%" : percentValue.ToString("F0") + "%";
        }
        else
        {
            bool isDecimal = Mathf.Abs(baseValue % 1f) > 0.0001f;

            value.text = isDecimal ? baseValue.ToString("F2") : baseValue.ToString("F0");
        }

        // The preview uses the row's pending level, or level 0 when no matching row exists.
        if (TryGetLevelsByType(out savedLevel, out currentLevel))
        {
            RefreshTempBonusText(currentLevel);
        }
        else
        {
            RefreshTempBonusText(0);
        }

        // The text is already set, so the first display stops here without animating.
        if (!_hasInitializedValue)
        {
            _hasInitializedValue = true;
            return;
        }

        if (playAnimation)
        {
            PlayValueChangeAnimation();
        }
    }

    /// <summary>
    /// Lets a caller show the preview for any level, overriding the level that RefreshView looked
    /// up.
    /// </summary>
    public void SetTempBonusByLevel(int level)
    {
        RefreshTempBonusText(level);
    }

    private void RefreshTempBonusText(int level)
    {
        if (value2 == null)
        {
            return;
        }

        AffixesData data = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(type);
        float tempBonus = CharactersAdvManager.CharacterTempAdvBonus(type, level);
        if (type == WeaponAffixesType.Damage)
        {
            Debug.Log("RefreshTempBonusText:" + type.ToString() + " " + level.ToString() + " " + tempBonus.ToString());
        }
        // A preview of effectively zero clears the text instead of showing "+0".
        if (Mathf.Abs(tempBonus) <= 0.0001f)
        {
            value2.text = string.Empty;
            return;
        }

        if (data != null && data.BonusType == AffixesBonusType.percent)
        {
            float tempPercentValue = tempBonus * 100f;
            bool isDecimal = Mathf.Abs(tempPercentValue % 1f) > 0.0001f;
            value2.text = isDecimal ? string.Format("+{0:F2}%", tempPercentValue) : string.Format("+{0:F0}%", tempPercentValue);
            return;
        }

        // True when the value has a fractional part: 1.5 shows "+1.50" and 3 shows "+3".
        bool isIntegerLikeValue = Mathf.Abs(tempBonus % 1f) > 0.0001f;
        value2.text = isIntegerLikeValue ? string.Format("+{0:F2}", tempBonus) : string.Format("+{0:F0}", tempBonus);
    }

    private void PlayValueChangeAnimation()
    {
        if (value == null)
        {
            return;
        }

        // Stops any running punch and restarts from scale one, so rapid changes don't stack
        // growth.
        _valueTween?.Kill();
        value.rectTransform.localScale = Vector3.one;

        // The punch has two halves of half the duration each (0.14 s at the default 0.28 s):
        // OutBack up to valuePunchScale, then InOutSine back to one. SetUpdate(true) runs both
        // halves on unscaled time, so they still play while timeScale is 0.
        _valueTween = value.rectTransform
            .DOScale(Vector3.one * valuePunchScale, valuePunchDuration * 0.5f)
            .SetEase(Ease.OutBack, 2.2f)
            .SetUpdate(true)
            .OnComplete(() =>
            {
                // The return tween replaces the stored reference, so OnDisable and the next punch
                // can also kill this second half.
                _valueTween = value.rectTransform
                    .DOScale(Vector3.one, valuePunchDuration * 0.5f)
                    .SetEase(Ease.InOutSine)
                    .SetUpdate(true);
            });
    }

    private IEnumerator EnableValueChangeAnimationNextFrame()
    {
        yield return null;
        _allowValueChangeAnimation = true;
    }

    private bool TryGetLevelsByType(out int savedLevel, out int currentLevel)
    {
        savedLevel = 0;
        currentLevel = 0;

        // Includes inactive objects, and the first match wins. currentLevel is clamped up to
        // savedLevel, so the pending range is never negative.
        UIPropertyItem[] items = FindObjectsOfType<UIPropertyItem>(true);
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i] != null && items[i].Type == type)
            {
                savedLevel = Mathf.Max(0, items[i].GetSavedLevel());
                currentLevel = Mathf.Max(savedLevel, items[i].GetCurrentLevel());
                return true;
            }
        }

        return false;
    }

    private void CalculateTotals(int savedLevel, int currentLevel, out float totalCost1, out float totalCost2)
    {
        totalCost1 = 0f;
        totalCost2 = 0f;

        CharacterAdvData config = CharactersAdvManager.GetConifgData(type);
        if (config == null || currentLevel <= savedLevel)
        {
            return;
        }

        // Every sixth level is a milestone charged from AdvNodes; other levels cost BaseNodeCost
        // in currency 1. Example: saved 4 and current 13 charges 7 base levels (5, 7–11, 13) plus
        // AdvNodes[0] for level 6 and AdvNodes[1] for level 12.
        for (int level = savedLevel + 1; level <= currentLevel; level++)
        {
            if (level % 6 != 0)
            {
                totalCost1 += config.BaseNodeCost;
            }
            else
            {
                int milestoneIndex = (level / 6) - 1;
                // A milestone beyond the configured nodes adds no cost.
                if (config.AdvNodes != null && milestoneIndex >= 0 && milestoneIndex < config.AdvNodes.Count)
                {
                    CharacterAdvNode node = config.AdvNodes[milestoneIndex];
                    totalCost1 += node.Cost1;
                    totalCost2 += node.Cost2;
                }
            }
        }
    }

    public float GetTotalCost1()
    {
        RefreshTotals();
        return _totalCost1;
    }

    public float GetTotalCost2()
    {
        RefreshTotals();
        return _totalCost2;
    }

    private void RefreshTotals()
    {
        int savedLevel;
        int currentLevel;

        if (!TryGetLevelsByType(out savedLevel, out currentLevel))
        {
            _totalCost1 = 0f;
            _totalCost2 = 0f;
            return;
        }

        // This affix type always reports zero cost.
        if (type == WeaponAffixesType.SpellDamageBonus)
        {
            _totalCost1 = 0f;
            _totalCost2 = 0f;
            return;
        }

        CalculateTotals(savedLevel, currentLevel, out _totalCost1, out _totalCost2);
    }
}
