/*
 * Shows one rush-hour wave onset phase as a list row: its duration in hours and minutes and its
 * intensity as a percentage. Every button forwards to the wave onset config controller. Duration
 * and intensity clicks refresh the row themselves; move, remove and select do not refresh it here.
 */
using System.Collections.Generic;
using Game.Hud.LeftPanel;
using static Game.LevelStorage.LevelContent;
using TMPro;
using UIElements;
using UnityEngine;
using Game.Hud;
using Game.Context;

namespace Game.LevelEditor.RushHour
{
    public class WaveOnsetPhasesItem : AbstractListPanelItem<WaveOnsetPhase>
    {
        public TextMeshProUGUI PhaseDurationText;
        public TextMeshProUGUI PhaseIntensityText;
        public MultiTargetButton DeleteButton;
        public MultiTargetButton MoveUpButton;
        public MultiTargetButton MoveDownButton;

        /// <summary>
        /// Reads the current level's live phase list; needs a loaded level that has a rush-hour
        /// configuration.
        /// </summary>
        private List<WaveOnsetPhase> waveOnsetPhases => Deps.LevelController.CurrentLevel.RushHourConfiguration.waveOnsetPhases;

        public override void SetItem(WaveOnsetPhase item, bool even)
        {
            base.SetItem(item, even);
            Refresh();
        }

        private void Refresh()
        { 
            // Shows only hours and minutes: 1 h 5 min gives 01:05, and any whole days are left
            // out.
            PhaseDurationText.text = $"{Item.Duration.Hours:D2}:{Item.Duration.Minutes:D2}";
            PhaseIntensityText.text = $"{Item.intensity} %";
            // Delete needs at least two phases; the first row cannot move up and the last cannot
            // move down, with positions found by IndexOf.
            DeleteButton.interactable = waveOnsetPhases.Count > 1;
            MoveUpButton.interactable = waveOnsetPhases.IndexOf(Item) != 0;
            MoveDownButton.interactable = waveOnsetPhases.IndexOf(Item) != waveOnsetPhases.Count - 1;
        }

        public void DurationPlusClicked()
        {
            Deps.EditorController.WaveOnsetConfigController.ChangePhaseDuration(Item, 1);
            Refresh();
        }

        public void DurationMinusClicked()
        {
            Deps.EditorController.WaveOnsetConfigController.ChangePhaseDuration(Item, -1);
            Refresh();
        }
        
        public void IntensityPlusClicked()
        {
            Deps.EditorController.WaveOnsetConfigController.ChangePhaseIntensity(Item, 1);
            Refresh();
        }
        
        public void IntensityMinusClicked()
        {
            Deps.EditorController.WaveOnsetConfigController.ChangePhaseIntensity(Item, -1);
            Refresh();
        }

        /// <summary>
        /// -1 moves the phase up and +1 moves it down.
        /// </summary>
        public void MoveUp()
        {
            Deps.EditorController.WaveOnsetConfigController.ChangePhaseOrder(Item, -1);
        }
        
        public void MoveDown()
        {
            Deps.EditorController.WaveOnsetConfigController.ChangePhaseOrder(Item, +1);
        }

        public void RemoveClicked()
        {
            Deps.EditorController.WaveOnsetConfigController.RemovePhase(Item);
        }

        public void ItemClicked()
        {
            // Reports the selection by the phase's index in the current list.
            Deps.EditorController.WaveOnsetConfigController.TriggerWaveOnsetPhaseSelected(waveOnsetPhases.IndexOf(Item));
        }
    }
}
