/*
 * Wraps a MultiTargetButton with label, price and badge texts. Awake saves the prefab's price text
 * and hides the badge; SetPrice replaces that saved text and Enable puts it back, so re-enabling
 * shows the last price that was set. SetBadge pulses the badge only when its text changes.
 */
using DG.Tweening;
using Game.Context;
using UIElements;
using UnityEngine;

namespace Game.Hud.Menu {
    public class GameButton : MonoBehaviour {
        public MultiTargetButton Button;
        public TMPro.TextMeshProUGUI Text;
        public TMPro.TextMeshProUGUI PriceText;
        public GameObject BadgeHolder;
        public TMPro.TextMeshProUGUI Badge;

        /// <summary>
        /// The price text that Enable restores; it starts as the prefab text and is replaced on
        /// each SetPrice.
        /// </summary>
        private string originalTextPrice;

        protected void Awake() {
            originalTextPrice = PriceText.text;
            HideBadge();
        }

        public void SetResearched(bool researched) {
            if (researched) {
                Enable();
            } else {
                Disable();
            }
        }

        public void Disable() {
            // Only blocks interaction; the price text stays as it is.
            Button.interactable = false;
        }

        public void Enable() {
            Button.interactable = true;
            PriceText.text = originalTextPrice;
        }

        public void Highlight() {
            Button.Highlight();
        }

        public void ClearHighlight() {
            Button.ClearHighlight();
        }

        public void SetBadge(string text) {
            BadgeHolder.SetActive(true);
            // Setting the same text again keeps the badge visible without another pulse.
            if (Badge.text != text) {
                Badge.text = text;
                BadgeHolder.transform.DOComplete();
                BadgeHolder.transform.DOPunchScale(new Vector3(1.1f, 1.1f, 1.1f), 0.5f, 2, 0.1f).Play();
            }
        }

        public void HideBadge() {
            BadgeHolder.SetActive(false);
        }

        public void UpdatePriceVisibility() {
            // Shows the price only on levels with Economy scoring; with no level loaded it is
            // hidden.
            PriceText.gameObject.SetActiveWithCheck(Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel ==
                              Game.Level.ScoringModel.Economy);
        }

        public void SetPrice(int price) {
            // Example: a price of 0 hides the text, but the text is still formatted and stored for
            // Enable.
            PriceText.gameObject.SetActive(price > 0);
            PriceText.text = Utils.FormattingUtils.FormatMoneyAmount(price);
            originalTextPrice = PriceText.text;
        }

        public void SetText(string text) {
            Text.text = text;
        }
    }
}
