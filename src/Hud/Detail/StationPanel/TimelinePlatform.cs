/*
 * One track row of the timeline: Init sets the shown number and whether the track is active, and
 * the row's colors follow that flag. Highlighting is refused for inactive tracks.
 */
using Game.Context;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Detail.StationPanel {
    public class TimelinePlatform : MonoBehaviour {
        public TextMeshProUGUI PlatformNumber;
        public RectTransform PlatformLine;
        public Image PlatformBackground;
        public Color DefaultColor;
        public Color DisabledColor;
        public Color HighlightedColor;

        private bool active;
        public void Init(int trackNr , bool active) {
            this.active = active;
            PlatformNumber.text = trackNr.ToString();
            ClearHighlight();
        }

        public void Highlight() {
            // Inactive tracks keep their disabled colors.
            if (!active) {
                return;
            }
            PlatformBackground.color = HighlightedColor;
            PlatformNumber.color = HighlightedColor;
        }

        public void ClearHighlight() {
            PlatformBackground.color = active ? DefaultColor : DisabledColor;
            // When the track is active, the number uses the shared UI secondary color rather than
            // DefaultColor.
            PlatformNumber.color = active ? Ctx.Deps.Colors.UiSecondaryColor :  DisabledColor;
            
        }
    }
}
