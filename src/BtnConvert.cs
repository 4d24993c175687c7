/*
 * Opens the currency conversion UI through the UI manager when clicked.
 */
using UnityEngine;


public class BtnConvert : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }

    public void OnClickConvert()
    {
        UISingleton<UIManager>.Instance.OpenUI(UISingleton<UICurrencyConvert>.Instance.gameObject);
    }
}
