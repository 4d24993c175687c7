/*
 * Shows the SoulIngot count in a text field, read from ScenePlayerData during battle and from save
 * data otherwise, refreshed on enable and on each change event while enabled.
 */
using TMPro;
using UnityEngine;

public class SoulIngot : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI txtValue;

    void Start()
    {

    }

    void Update()
    {

    }

    private void OnEnable()
    {
        EventBus.AddSoulIngotChangeEvent(OnSoulIngotChange);
        OnSoulIngotChange();
    }

    private void OnDisable()
    {
        EventBus.RemoveSoulIngotChangeEvent(OnSoulIngotChange);
    }

    public void OnSoulIngotChange()
    {
        txtValue.text = (AppData.isInBattle?ScenePlayerData.SoulIngot:AppData.saveData.SoulIngot).ToString();
    }
}
