/*
 * Shows a sort-state glyph in a text icon and, while enabled, gives the parent's text a 20-unit
 * left margin so the glyph has room.
 */
using TMPro;
using UnityEngine;

namespace Game.Hud
{
    public class SortingIcon : MonoBehaviour
    {
        private const string DefaultIcon = "\uF0DC";
        private const string OrderAscIcon = "\uF0DE";
        private const string OrderDescIcon = "\uF0DD";

        public TextMeshProUGUI Icon;

        private void OnEnable()
        {
            var textComp = gameObject.transform.parent.GetComponent<TextMeshProUGUI>();
            if (textComp == null) return;
            textComp.margin = new Vector4(20f, 0f, 0f, 0f);
        }
        
        private void OnDisable()
        {
            // Sets all four margins to zero, which replaces any margin the parent had before;
            // parents without a text component are left alone.
            var textComp = gameObject.transform.parent.GetComponent<TextMeshProUGUI>();
            if (textComp == null) return;
            textComp.margin = new Vector4(0f, 0f, 0f, 0f);
        }

        public void Default()
        {
            Icon.text = DefaultIcon;
        }

        public void Ascending()
        {
            Icon.text = OrderAscIcon;
        }

        public void Descending()
        {
            Icon.text = OrderDescIcon;
        }
    }
}
