/*
 * Shows a time-limited discount from a live config downloaded each time the view is shown. The
 * config's first three lines hold an integer value, a start time and an end time. OnSuccess parses
 * them, fills the localized value and ends-in texts, then RefreshUiVisibility decides what to
 * show. That check also runs on every UI update, so the elements appear once the start passes and
 * the view hides once the end passes.
 */
using System;
using Game.Controller;
using Utils;
using Game.Context;
using TMPro;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Game.Hud
{
    public class DiscountInfo : AbstractUiView
    {
        [SerializeField] private GameObject[] controlledElements;
        [SerializeField] private TextMeshProUGUI discountValueText;
        [SerializeField] private TextMeshProUGUI discountEndText;
        [SerializeField] private CachedLocalizedString lsDiscountValue;
        [SerializeField] private CachedLocalizedString lsDiscountEnd;

        /// <summary>
        /// Null until a download parses them; visibility is decided only when all three are set.
        /// </summary>
        private int? discountValue;
        private DateTime? discountStart;
        private DateTime? discountEnd;

        protected override void OnShow()
        {
            StartCoroutine(Refresh());
        }
        protected override void OnUiUpdate()
        {
            RefreshUiVisibility();
        }

        private IEnumerator Refresh()
        {
            yield return NetworkingUtils.DownloadLiveConfig("https://discounts.example/ingame-discount/", OnSuccess, OnError, OnNotFound);
        }

        /// <summary>
        /// Each parse failure logs and returns, keeping whatever earlier downloads stored; a parsed
        /// value is stored before the dates are read.
        /// </summary>
        private void OnSuccess(IList<string> configLines)
        {
            if (configLines.Count < 3)
            {
                Debug.LogError($"Error parsing discount. Invalid number of config lines {configLines.Count}");
                return;
            }

            if (int.TryParse(configLines[0], out var discountValue) == false)
            {
                Debug.LogError("Error parsing discount. Invalid format for discount " + configLines[0] + ".");
                return;
            }

            this.discountValue = discountValue;

            // Zero or below skips the dates and hides the view only if earlier dates are already
            // stored.
            if (this.discountValue <= 0)
            {
                RefreshUiVisibility();
                return;
            }

            try
            {
                discountStart = DateTime.Parse(configLines[1]);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error parsing discountStart {configLines[1]}, cause: {e}");
                return;
            }

            try
            {
                discountEnd = DateTime.Parse(configLines[2]);
                // The ends-in text is measured from the download time and is not recomputed on
                // later UI updates.
                Deps.LocalizationController.LocalizeEndsIn(discountEnd.Value, DateTime.Now, endsInText =>
                {
                    lsDiscountEnd.FillLocalizedString(text =>
                    {
                        discountEndText.text = text;
                    }, endsInText);
                });
            }
            catch (Exception e)
            {
                Debug.LogError($"Error parsing discountEnd {configLines[2]}, cause: {e}");
                return;
            }

            lsDiscountValue.FillLocalizedString(text =>
            {
                discountValueText.text = text;
            }, this.discountValue);

            RefreshUiVisibility();
        }

        private void RefreshUiVisibility()
        {
            if (discountStart == null)
            {
                return;
            }

            if (discountEnd == null)
            {
                return;
            }

            if (discountValue == null)
            {
                return;
            }

            // Example: value 20, start yesterday, end tomorrow activates the elements. Before the
            // start nothing changes, and nothing here deactivates them.
            if (discountValue <= 0 || discountEnd < DateTime.Now)
            {
                Hide();
                return;
            }

            if (discountStart > DateTime.Now)
            {
                return;
            }

            controlledElements.ForEach(e => e.SetActiveWithCheck(true));
        }

        private void OnError(string error)
        {
            Debug.LogError("Unable to retrieve discount. Reason: " + error);
        }

        private void OnNotFound()
        {
            Debug.LogError("Unable to retrieve discount. Content not found");
        }
    }
}
