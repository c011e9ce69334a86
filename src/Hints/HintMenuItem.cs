/*
 * A hint menu row that holds its hint id, shows an icon and title, and runs a given action on
 * click.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Game.Hints
{
    public class HintMenuItem : MonoBehaviour
    {
        public string HintId;
        public TextMeshProUGUI Icon;
        public TextMeshProUGUI Text;
        public Button Button;

        public void SetItem(string id, string icon, string text)
        {
            HintId = id;
            Icon.text = icon;
            Text.text = text;
        }

        public void SetAction(UnityAction action)
        {
            // Adds rather than replaces, so each call leaves one more listener on the button.
            Button.onClick.AddListener(action);
        }
    }
}
