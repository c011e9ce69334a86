/*
 * Edits one train type's auto-dispatching settings on a coach yard. Init fixes the train type and
 * SetCoachYard the yard, and both must run before the first Update, which reads
 * AutoDispatchingAdvance and AutoDispatchingEnabled for that type. The UI callbacks write minute
 * steps and the enabled flag straight back to the yard. Update mirrors the yard's values into the
 * label, the two minus buttons and the toggle.
 */
using System;
using Game.Context;
using Game.Contract;
using JetBrains.Annotations;
using UIElements;
using UnityEngine;

namespace Game.Hud.Detail.NodePanel
{
    public class CoachYardAutomationItem : MonoBehaviour
    {
        /// <summary>
        /// Minus-five is allowed only when five minutes can be taken without going under
        /// CoachYard.MinimalAdvance; if the minimum were 10 min, this threshold would be 15 min.
        /// </summary>
        private static readonly TimeSpan minimalAdvancePlusFiveMinutes = CoachYard.MinimalAdvance + TimeSpan.FromMinutes(5);
        /// <summary>
        /// MinValue never equals a real advance, so the first Update always refreshes the label and
        /// the buttons.
        /// </summary>
        private TimeSpan oldAdvance = TimeSpan.MinValue;

        public MultiTargetToggle ToggleButton;

        public TMPro.TextMeshProUGUI Advance;

        public MultiTargetButton MinusOneMinuteButton;

        public MultiTargetButton MinusFiveMinutesButton;

        private TrainType trainType;

        private CoachYard coachYard;

        /// <summary>
        /// Shows the advance in minutes while auto-dispatching is on for this type, otherwise a
        /// dash; a missing yard also gives the dash. CoachYardDetail reads this to build its
        /// summary line.
        /// </summary>
        public string InfoString =>
            (coachYard?.AutoDispatchingEnabled[trainType] ?? false)
            ? $"{coachYard.AutoDispatchingAdvance[trainType].TotalMinutes}"
            : "-";

        public void Init(TrainType trainType)
        {
            this.trainType = trainType;
        }

        public void SetCoachYard(CoachYard coachYard)
        {
            this.coachYard = coachYard;
        }

        private void Update()
        {
            TimeSpan advance = coachYard.AutoDispatchingAdvance[trainType];
            // The label and buttons are redrawn only when the advance has changed since the last
            // drawn value.
            if (oldAdvance != advance)
            {
                Advance.text = $"{advance.TotalMinutes}";
                MinusFiveMinutesButton.interactable =
                    advance >= minimalAdvancePlusFiveMinutes;
                MinusOneMinuteButton.interactable = advance > CoachYard.MinimalAdvance;
                oldAdvance = advance;
            }

            // Pulls the yard's flag into the toggle so changes made elsewhere show up; the
            // comparison avoids writing isOn every frame.
            if (ToggleButton.isOn != coachYard.AutoDispatchingEnabled[trainType])
            {
                ToggleButton.isOn = coachYard.AutoDispatchingEnabled[trainType];
            }
        }

        [UsedImplicitly]
        public void IncreaseAdvance(int diff)
        {
            // A negative diff lowers the advance, and the result is then clamped up to
            // MinimalAdvance; for example, -5 at two minutes above the minimum ends at the
            // minimum.
            coachYard.AutoDispatchingAdvance[trainType] += TimeSpan.FromMinutes(diff);
            if (coachYard.AutoDispatchingAdvance[trainType] < CoachYard.MinimalAdvance)
            {
                coachYard.AutoDispatchingAdvance[trainType] = CoachYard.MinimalAdvance;
            }
        }

        [UsedImplicitly]
        public void OnToggleToggled()
        {
            coachYard.AutoDispatchingEnabled[trainType] = ToggleButton.isOn;
        }
    }
}
