/*
 * Lists the current level's wave onset phases. While shown it subscribes to the config
 * controller's change event, and it unsubscribes on hide, so each change rebuilds the list.
 * Without a level or rush-hour configuration the list is empty. The new-entry button asks the
 * controller to add a phase.
 */
using Game.Hud;
using Game.Context;
using static Game.LevelStorage.LevelContent;
using System.Collections.Generic;

namespace Game.LevelEditor.RushHour
{
    public class WaveOnsetPhasesList : AbstractListPanel<WaveOnsetPhase, WaveOnsetPhasesItem>
    {
        public WaveOnsetPhasesItem WaveOnsetPhasesItem;

        protected override void OnShow()
        {
            base.OnShow();
            Deps.EditorController.WaveOnsetConfigController.WaveOnsetPhaseConfigurationChanged += OnPhaseConfigurationChanged;
        }

        protected override void OnHide()
        {
            base.OnHide();
            Deps.EditorController.WaveOnsetConfigController.WaveOnsetPhaseConfigurationChanged -= OnPhaseConfigurationChanged;
        }

        private void OnPhaseConfigurationChanged() => UpdateNowAsync(true);
        protected override IList<WaveOnsetPhase> GetItems() => Deps.LevelController.CurrentLevel?.RushHourConfiguration?.waveOnsetPhases ?? new List<WaveOnsetPhase>();
        protected override WaveOnsetPhasesItem GetItemPrefab() => WaveOnsetPhasesItem;

        public void NewEntryClicked() => Deps.EditorController.WaveOnsetConfigController.AddPhase();
    }
}
