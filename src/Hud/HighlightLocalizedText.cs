/*
 * Wraps the sibling TextMeshPro text so that assigned strings pass through
 * StringUtils.ReplaceHighlight before display, while reading returns the text as displayed.
 */
using Utils;
using TMPro;
using UnityEngine;

namespace Game.Hud
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class HighlightLocalizedText : MonoBehaviour
    {
        public string Text
        {
            get { return GetComponent<TextMeshProUGUI>().text; }
            set { GetComponent<TextMeshProUGUI>().text = StringUtils.ReplaceHighlight(value); }
        }
    }
}
