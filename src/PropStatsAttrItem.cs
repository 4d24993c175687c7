/*
 * Holds one name/value row of the item stats panel; UpdateContent writes both strings into their
 * labels.
 */
using TMPro;
using UnityEngine;

public class PropStatsAttrItem : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI txtValue;
    [SerializeField]
    private TextMeshProUGUI txtName;

    public void UpdateContent(string name, string value)
    {
        txtValue.text = value;
        txtName.text = name;
    }
}
