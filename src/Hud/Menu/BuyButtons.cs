/*
 * Highlights the platform purchase button when BuyPlatform is called; nothing else happens here.
 */
using UnityEngine;

namespace Game.Hud.Menu {
    public class BuyButtons : MonoBehaviour {
        public UIElements.MultiTargetButton BuyPlatformButton;
        public BuyController BuyController;


        public void BuyPlatform() {
            BuyPlatformButton.Highlight();
        }
    }
}
