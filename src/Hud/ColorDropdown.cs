/*
 * Keeps a TMP dropdown's selected index and a separate image's tint in step with a chosen colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Game.Hud
{
    public class ColorDropdown : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown dropdown;
        [SerializeField] private Image dropdownImage;
        
        public void UpdateDropdownColor(int numOfColors, int colorIndex, Color color) {
            // Options are added only while the list has at most one entry, so later calls never
            // grow it; e.g. an empty list with numOfColors 5 gets 5 blank options.
            if (dropdown.options.Count <= 1)
            {
                for (var i = 0; i < numOfColors; i++)
                {
                    dropdown.options.Add(new TMP_Dropdown.OptionData());
                }
            }
            dropdown.value = colorIndex;
            dropdownImage.color = color;
        }

        public void SetImageColor(Color color)
        {
            dropdownImage.color = color;
        }

        public int GetDropdownValue()
        {
            return dropdown.value;
        }
    }
}
