/*
 * Drives one stat row of the smelting panel. The player raises or lowers a step count with two
 * buttons, and each step adds a fixed amount to the stat's lower bound, up to a capped upper
 * bound. Pressing and holding either button fires its action at once and then repeats it on a
 * real-time timer, through one shared coroutine. Every change of Count clamps the value, refreshes
 * the shown range and recomputes the step limit. It then asks ForgeSmeltBagGrid to update its
 * total cost.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ForgeSmeltRow : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI txtContent;
    [SerializeField] private TextMeshProUGUI txtValues;
    [SerializeField] private TextMeshProUGUI txtCount;

    [SerializeField] private Button btnAdd;
    [SerializeField] private Button btnSub;

    /// <summary>
    /// Selects which affix record is read from the database and which bonus is taken from the hilt.
    /// </summary>
    [SerializeField] private WeaponAffixesType affixesType;
    /// <summary>
    /// Amount added to the lower bound for each step. It is also the divisor that turns the
    /// remaining range into a step limit.
    /// </summary>
    [SerializeField] private float unit;

    [Header("长按连点")]
    [SerializeField] private float holdDelay = 0.35f;
    [SerializeField] private float holdInterval = 0.08f;

    private WeaponData curWeaponData;
    private Vector2 curValueRange;
    private Coroutine _holdRoutine;
    /// <summary>
    /// Button being held. The repeat loop stops once this is cleared or the button becomes
    /// non-interactable, which is how reaching a count limit ends a hold.
    /// </summary>
    private Button _holdButton;
    /// <summary>
    /// Highest Count allowed, rebuilt by every RefreshValue. The Count setter clamps against the
    /// value from the previous refresh.
    /// </summary>
    public int maxCount = 0;
    private int count = 0;

    private void Awake()
    {
        SetupRepeatingButton(btnAdd, OnClickAdd);
        SetupRepeatingButton(btnSub, OnClcikSub);
    }

    private void OnDisable()
    {
        StopHoldRepeat();
    }

    private void SetupRepeatingButton(Button btn, System.Action action)
    {
        if (btn == null)
        {
            return;
        }

        // Replaces the click event with an empty one, so a normal click does not fire the action a
        // second time on top of the PointerDown fire.
        btn.onClick = new Button.ButtonClickedEvent();

        EventTrigger trigger = btn.gameObject.GetComponent<EventTrigger>();

        if (trigger == null)
        {
            trigger = btn.gameObject.AddComponent<EventTrigger>();
        }

        // Clears existing entries so that setting up the same button again does not stack
        // duplicate handlers.
        trigger.triggers.Clear();

        AddTrigger(
            trigger,
            EventTriggerType.PointerDown,
            _ =>
            {
                BeginHoldRepeat(btn, action);
            });

        // Releasing the button, dragging off it or a cancel event all end the repeat.
        AddTrigger(
            trigger,
            EventTriggerType.PointerUp,
            _ =>
            {
                StopHoldRepeat();
            });

        AddTrigger(
            trigger,
            EventTriggerType.PointerExit,
            _ =>
            {
                StopHoldRepeat();
            });

        AddTrigger(
            trigger,
            EventTriggerType.Cancel,
            _ =>
            {
                StopHoldRepeat();
            });
    }

    private static void AddTrigger(
        EventTrigger trigger,
        EventTriggerType type,
        UnityEngine.Events.UnityAction<BaseEventData> cb)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry
        {
            eventID = type
        };

        entry.callback.AddListener(cb);
        trigger.triggers.Add(entry);
    }

    private void BeginHoldRepeat(Button btn, System.Action action)
    {
        // Only one hold runs at a time, so starting a new one ends any previous hold.
        StopHoldRepeat();

        if (btn == null || !btn.interactable || action == null)
        {
            return;
        }

        _holdButton = btn;
        _holdRoutine = StartCoroutine(HoldRepeatRoutine(action));
    }

    private void StopHoldRepeat()
    {
        if (_holdRoutine != null)
        {
            StopCoroutine(_holdRoutine);
            _holdRoutine = null;
        }

        _holdButton = null;
    }

    /// <summary>
    /// Fires once immediately, then after holdDelay fires every holdInterval. With the defaults, a
    /// held button fires at about 0, 0.35, 0.43 and 0.51 seconds, and so on.
    /// </summary>
    private System.Collections.IEnumerator HoldRepeatRoutine(System.Action action)
    {
        action();
        yield return new WaitForSecondsRealtime(holdDelay);

        while (_holdButton != null && _holdButton.interactable)
        {
            action();
            yield return new WaitForSecondsRealtime(holdInterval);
        }

        // Clears the shared state itself when the loop ends, so a later StopHoldRepeat has nothing
        // left to stop.
        _holdRoutine = null;
        _holdButton = null;
    }

    public Vector2 GetValueRange()
    {
        return curValueRange;
    }
        
    public void UpdateContent(WeaponData weaponData)
    {
        curWeaponData = weaponData;
        RefreshValue();
    }

    public void RefreshValue()
    {
        // Reads the affix record for this row's type; its Name labels the row.
        var data = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(affixesType);
        txtContent.text = data.Name;

        float min = 0;
        float max = 0;

        // With no weapon chosen, both bounds stay 0 and the row shows a zero range.
        if (curWeaponData == null)
        {
            string minText;
            string maxText;
            if (data.BonusType == AffixesBonusType.percent)
            {
                minText = AppData.ToPercentString(min, false, "0");
                maxText = AppData.ToPercentString(max, false, "0");
            }
            else
            {
                minText = AppData.ToIntString(min, false, "0");
                maxText = AppData.ToIntString(max, false, "0");
            }
            txtValues.text = "(" + minText + "-" + maxText + ")";
        }
        else
        {
            min = curWeaponData.SwordHilt.GetStatsBonus(affixesType, data.ComputeType);
            max = curWeaponData.GetMetailAdd(min, affixesType);
            float d = max - min;
            // Worked example: a hilt bonus of 10 and a metal-boosted value of 30 give an upper
            // bound of 10 + 20 * 0.25 = 15.
            max = min + d * 0.25f; //锻造为25%
            min *= 1f; 
            bool talentBoost = TalentManager.talentBonus.smeltAttributeMaxLimit > 0f;
            // A positive talent value scales the upper bound; for example, 1.2 turns 15 into 18.
            // That bound is then shown in green.
            if (TalentManager.talentBonus.smeltAttributeMaxLimit > 0f)
            {
                max *= TalentManager.talentBonus.smeltAttributeMaxLimit;
            }

            // Each chosen step raises the lower bound by unit, so three steps of 2 turn 10 into
            // 16.
            min += (float)Count * unit;
            string minText;
            string maxText;
            if (data.ComputeType == AffixesBonusType.percent)
            {
                minText = AppData.ToPercentString(min, false, "0%");
                maxText = AppData.ToPercentString(max, false, "0%");
            }
            else
            {
                minText = AppData.ToIntString(min, false, "0");
                maxText = AppData.ToIntString(max, false, "0");
            }
            // Values changed by steps or by talent are wrapped in TextMeshPro color tags so they
            // show in green.
            string formattedMin = Count > 0 ? "<color=green>" + minText + "</color>" : minText;
            string formattedMax = talentBoost ? "<color=green>" + maxText + "</color>" : maxText;
            txtValues.text = "(" + formattedMin + " - " + formattedMax + ")";
        }
        // Adding count back makes maxCount the total number of steps from the unraised lower
        // bound. Bounds of 16 and 18 with unit 2 and count 3 give (18-16)/2 + 3 = 4, and the int
        // cast drops any partial step.
        maxCount = (int)((max - min) / unit) + count;
        curValueRange = new Vector2(min, max);

    }

    public int Count
    {
        get => count; set
        {
            // Clamps to the range 0..maxCount and turns off the button at whichever end is
            // reached, which also ends any hold on that button.
            count = value;
            if (count <= 0)
            {
                count = 0;
                btnSub.interactable = false;
            }
            else
            {
                btnSub.interactable = true;
            }

            if (count >= maxCount)
            {
                count = maxCount;
                btnAdd.interactable = false;
            }
            else
            {
                btnAdd.interactable = true;
            }
            // Refreshes the range first, which rebuilds maxCount from the new count, then shows
            // the count and asks the grid to update the total cost.
            UpdateContent(curWeaponData);
            txtCount.text = count.ToString();
            ForgeSmeltBagGrid.Instance.UpdateTotalCose();
        }
    }

    public int GetRowCost()
    {
        // Cost grows linearly with steps: three steps cost three times AppData.smeltRowCost.
        return Count * AppData.smeltRowCost;
    }

    public void OnClickAdd()
    {
        Count++;
    }

    public void OnClcikSub()
    {
        Count--;
    }
}
