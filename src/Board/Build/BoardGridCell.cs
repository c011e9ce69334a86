/*
 * Drives the visuals of one board grid cell: a background sprite whose color and visibility mark
 * selection or build feasibility, and an optional localized label. HideHighlight clears both of
 * them, and ImpossibleBuild is the only state that also sets a message.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.U2D;
using DG.Tweening;
using TMPro;
using UnityEngine.Localization;
using Utils;

namespace Game.Board.Build
{
    /**
     * Represents cell in the board grid
     */
    public class BoardGridCell : MonoBehaviour
    {
        public TextMeshPro Text;
        public SpriteRenderer Background;

        private void Awake()
        {
            // The label starts hidden until SetText receives a non-null message.
            Text.gameObject.SetActive(false);
        }

        public void SetText(CachedLocalizedString message)
        {
            // A null message hides the label at once; otherwise the label is activated only inside
            // the callback that delivers the localized text.
            if (message == null) { Text.gameObject.SetActive(false); return; }
            message.FillLocalizedStringOnce((text) => { Text.SetText(text); Text.gameObject.SetActive(true); });
        }

        public void HideHighlight(Color c)
        {
            SetText(null);
            SetColor(c, false);
        }

        private void SetColor(Color c, bool active)
        {
            Background.gameObject.SetActive(active);
            Background.color = c;
        }

        public void Select(Color c) => SetColor(c, true);
        public void PossibleBuild(Color c) => SetColor(c, true);
        public void ImpossibleBuild(Color c, CachedLocalizedString message)
        {
            SetColor(c, true); SetText(message);
        }

    }

}
