/*
 * Pooled label that shows a timer value as a whole number, truncating 2.9 to 2, and returns itself
 * to the effect pool.
 */
using TMPro;
using UnityEngine;

public class ItemTimerLabel : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI txtTimer;
    void Start()
    {

    }

    void Update()
    {

    }

    public void SetTimer(float value)
    {
        txtTimer.text = ((int)value).ToString();
    }

    public void ReturnToPool()
    {
        UISingleton<EffectPool>.Instance.ReturnToPool(gameObject, EffectType.Item_Timer_Label);
    }
}
