/*
 * Writes both dropdowns' selected index values into the text label on button click; only
 * dropdownWithPlaceholder is checked, and a value of -1 there shows an error instead.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// Shows how to handle the Dropdown.onValueChanged event.
public class DropdownSample : MonoBehaviour
{

    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private TMP_Dropdown dropdownWithoutPlaceholder;
    [SerializeField] private TMP_Dropdown dropdownWithPlaceholder;

    public void OnButtonClick() {
        text.text = dropdownWithPlaceholder.value > -1
            ? "Selected values:\n" + dropdownWithoutPlaceholder.value + " - " + dropdownWithPlaceholder.value
            : "Error: Please make a selection";
    }
}
