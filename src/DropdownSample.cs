/*
 * Writes the values of both dropdowns into the text when a button calls OnButtonClick, and shows
 * an error instead when the placeholder dropdown has nothing selected.
 */
using TMPro;
using UnityEngine;

public class DropdownSample : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI text = default;

    [SerializeField]
    private TMP_Dropdown dropdownWithoutPlaceholder = default;

    [SerializeField]
    private TMP_Dropdown dropdownWithPlaceholder = default;

    public void OnButtonClick()
    {
        // Only the placeholder dropdown's value is tested against -1.
        text.text =
            dropdownWithPlaceholder.value > -1 ?
                $"Selected values:\n{dropdownWithoutPlaceholder.value} - {dropdownWithPlaceholder.value}" :
                "Error: Please make a selection";
    }
}
