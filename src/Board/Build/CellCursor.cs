/*
 * Positions and styles the build cursor that follows the mouse over the board. Move slides the
 * cursor to a cell and clears its state, and then ShowPossible, ShowImpossible or Hide sets the
 * indicator and label. Instrumented records whether one of these state calls has followed the last
 * Move.
 */
using UnityEngine;

using DG.Tweening;
using TMPro;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using Utils;

namespace Game.Board.Build
{
    /**
     * Represents mouse cursor
     */

    public class CellCursor : MonoBehaviour
    {
        public GameObject PossibleIndicator;
        public GameObject ImpossibleIndicator;
        public TextMeshPro Text;

        public bool Instrumented { get; private set; } = false;

        /// <summary>
        /// This is a write-only toggle. True shows the possible indicator and hides the impossible
        /// one, false does the reverse, and either value marks the cursor as instrumented.
        /// </summary>
        private bool Possible
        {
            set
            {
                PossibleIndicator.SetActive(value);
                ImpossibleIndicator.SetActive(!value);
                Instrumented = true;
            }
        }

        private void Awake()
        {
            HideText();
        }

        public void Move(Vector3 targetPosition)
        {
            HideText();
            gameObject.SetActiveWithCheck(true);
            Instrumented = false;
            // The cursor tweens its local position over 0.08 seconds instead of jumping, so it
            // glides between cells.
            transform.DOLocalMove(targetPosition, 0.08f).Play();
        }

        /// <summary>
        /// The price is formatted with StringUtils.Money and shown directly as text, with no
        /// localization.
        /// </summary>
        public void ShowPossible(int price)
        {
            gameObject.SetActive(true);
            Possible = true;
            ShowText(StringUtils.Money(price));
        }

        public void ShowPossible(CachedLocalizedString message = null)
        {
            gameObject.SetActive(true);
            Possible = true;
            SetMessage(message);
        }

        public void ShowImpossible(CachedLocalizedString message = null)
        {
            gameObject.SetActive(true);
            Possible = false;
            SetMessage(message);
        }

        public void Hide()
        {
            gameObject.SetActiveWithCheck(false);
            Instrumented = true;
        }

        private void SetMessage(CachedLocalizedString message)
        {
            if (message == null) { HideText(); return; }
            message.FillLocalizedStringOnce(ShowText);
        }

        private void HideText()
        {
            Text.gameObject.SetActive(false);
        }

        private void ShowText(string text)
        {
            Text.gameObject.SetActive(true);
            Text.text = text;
        }
    }
}
