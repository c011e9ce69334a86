/*
 * Fills its TextMeshPro label with a localized "unlocked by" message that names a research item,
 * optionally prefixed as "prefix: message", each time it is enabled.
 */
using Game.Context;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Hud
{
    public class UnlockedByText : MonoBehaviour
    {
        public CachedLocalizedString UnlockedBy;
        public CachedLocalizedString Prefix;
        public ResearchController.Research Research;

        private ResearchController.ResearchItem researchItem;

        void OnEnable()
        {
            // Leaves the label unchanged when the game controllers are not set up.
            if (Ctx.Deps.GameControllers == null)
                return;

            var text = GetComponent<TextMeshProUGUI>();

            // The research item is looked up once and reused on later enables.
            if(researchItem == null)
                researchItem = Ctx.Deps.ResearchController.GetResearchItem(Research);

            if (Prefix != null)
            {
                // The prefix resolves first, then the unlocked-by string is filled with the
                // research title, giving "prefix: message".
                Prefix.FillLocalizedString(pref =>
                    {
                        UnlockedBy.FillLocalizedStringOnce(s => text.text = pref + ": " + s,
                            researchItem.Title);
                    }
                );
            }
            else
            {
                UnlockedBy.FillLocalizedStringOnce(s => text.text = s, researchItem.Title);
            }
        }
    }
}
