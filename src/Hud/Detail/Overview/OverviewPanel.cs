/*
 * Keeps the sort toggle of the train overview in step with research progress and pushes the result
 * into OverviewTrainList.SortEnabled. Sorting is on only when the OverviewSorting research is done
 * (which shows the toggle) and the saved toggle value is on. Research-completed and level-started
 * events both run the same refresh. SavedOverviewPanel stores the toggle value and restores it
 * through InitSettingsState.
 */
using System;
using Game.Level;
using Game.Schedule;
using UnityEngine.UI;

namespace Game.Hud.Detail.Overview
{
    using Controller;
    using UnityEngine;

    public class OverviewPanel : AbstractUiView
    {

        public Toggle SortToggle;
        public OverviewTrainList OverviewTrainList;
        /// <summary>
        /// Remembered toggle value, kept separately from the UI toggle so it survives the toggle
        /// being hidden and can be saved.
        /// </summary>
        bool sortToggleOn = true;
        /// <summary>
        /// Set only while InitSettingsState writes the toggle; UpdateSettings then keeps
        /// sortToggleOn instead of reading it back from the toggle.
        /// </summary>
        bool inInit;

        [Serializable]
        public class SavedOverviewPanel
        {
            readonly bool sortToggleOn;

            SavedOverviewPanel()
            {
            }

            public SavedOverviewPanel(OverviewPanel overviewPanel)
            {
                sortToggleOn = overviewPanel.sortToggleOn;
            }

            public void Load(OverviewPanel overviewPanel)
            {
                overviewPanel.sortToggleOn = sortToggleOn;
                // Copying the field alone would not reach the UI; this pushes the restored value
                // into the toggle.
                overviewPanel.InitSettingsState();
            }
        }

        public void OnEnable()
        {
            Deps.EventManager.ResearchCompleted += ResearchCompleted;
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, LevelStarted);
            // Applies the current research state at once instead of waiting for the next research
            // event.
            ResearchCompleted(null);
            InitSettingsState();
        }

        private void InitSettingsState()
        {
            inInit = true;
            SortToggle.isOn = sortToggleOn;
            inInit = false;
        }

        void OnDisable()
        {
            Deps.EventManager.ResearchCompleted -= ResearchCompleted;
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, LevelStarted);
        }

        void ResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            SortToggle.gameObject.SetActive(Context.Ctx.Deps.ResearchController.
                HasResearched(ResearchController.Research.OverviewSorting));
            UpdateSettings();
        }
        
        private void LevelStarted(object[] args)
        {
            ResearchCompleted(null);
        }

        public void UpdateSettings()
        {
            if (!inInit)
            {
                sortToggleOn = SortToggle.isOn;
            }

            // A hidden toggle disables sorting even when the remembered value is on.
            OverviewTrainList.SortEnabled = SortToggle.gameObject.activeSelf && sortToggleOn;
        }
    }
}
