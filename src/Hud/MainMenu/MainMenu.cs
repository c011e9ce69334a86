/*
 * Drives the desktop main menu. It gives each of its four LevelList panels a category, switches
 * between the Play Now, Add Level and Credits panels by closing all of them before opening one,
 * and opens modals for the options and welcome text. First-time players see their own set of
 * objects until SkipToMenu clears the flag; returning players land on Play Now. Level-added and
 * level-list-updated events are subscribed in Awake and removed in OnDestroy. They either refresh
 * the lists, or jump to Play Now and highlight its first entry.
 */
using Game.Controller;
using Game.Hud.Modals;
using Game.Level;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Serialization;

namespace Game.Hud.MainMenu
{
    public class MainMenu : AbstractUiView
    {
        public Level.StorageController StorageController;

        public LevelList PlayNowLevelsPanel;
        public LevelList WavesLevelsPanel;
        public LevelList EndlessLevelsPanel;
        public LevelList TimetableLevelsPanel;

        public MultiTargetButton PlayNowButton;
        public MultiTargetButton OptionsButton;
        public MultiTargetButton AddLevelButton;
        public MultiTargetButton CreditsButton;
        public MultiTargetButton SkipIntroButton;

        public GameObject PlayNowPanel;
        public GameObject AddLevelPanel;
        public GameObject CreditsPanel;

        public GameObject[] FirstPlayerObjectsDisable;
        public GameObject[] FirstPlayerObjectsEnable;

        public GameObject StoryBanner;
        public GameObject RailRouteBanner;

        public GameObject StoryWakefieldLevelItem;
        public GameObject StoryRushHourLevelItem;

        private void Start()
        {
            PlayNowLevelsPanel.DisplayedCategory = LevelCategory.PlayNow;
            WavesLevelsPanel.DisplayedCategory = LevelCategory.Waves;
            EndlessLevelsPanel.DisplayedCategory = LevelCategory.Endless;
            TimetableLevelsPanel.DisplayedCategory = LevelCategory.Timetable;

            UpdateFirstPlayerVisibility();

            // The welcome modal is only for returning players whose settings still ask for the
            // intro text.
            if (!PlayerSettings.IsFirstTimePlayer() && PlayerSettings.ShouldShowIntroText())
            {
                ModalDialogUiController.CreateCustom<MainWelcome>()?.Show();
            }

            StoryWakefieldLevelItem.SetActive(false);
            StoryRushHourLevelItem.SetActive(false);
        }

        protected override void Awake()
        {
            base.Awake();

            Deps.EventManager.StartListening(Deps.EventManager.LevelAdded, LevelAdded);
            Deps.EventManager.StartListening(Deps.EventManager.LevelListUpdated, LevelListUpdated);
        }

        private void OnDestroy()
        {
            Deps.EventManager.StopListening(Deps.EventManager.LevelAdded, LevelAdded);
            Deps.EventManager.StopListening(Deps.EventManager.LevelListUpdated, LevelListUpdated);
        }

        private void UpdateFirstPlayerVisibility()
        {
            // Both banners are hidden in every case. The two object arrays swap visibility based
            // on the first-time flag, and returning players also get Play Now opened.
            RailRouteBanner.SetActive(false);
            StoryBanner.SetActive(false);

            if (PlayerSettings.IsFirstTimePlayer())
            {
                foreach (GameObject go in FirstPlayerObjectsDisable)
                {
                    go.SetActive(false);
                }

                foreach (GameObject go in FirstPlayerObjectsEnable)
                {
                    go.SetActive(true);
                }
            }
            else
            {
                foreach (GameObject go in FirstPlayerObjectsDisable)
                {
                    go.SetActive(true);
                }

                foreach (GameObject go in FirstPlayerObjectsEnable)
                {
                    go.SetActive(false);
                }

                PlayNowClicked();
            }
        }

        public void RefreshLevelList()
        {
            // Skipped when the Play Now list is not active in the hierarchy. Otherwise all four
            // lists update, with false passed to each.
            if (!PlayNowLevelsPanel.gameObject.activeInHierarchy) return;
            PlayNowLevelsPanel.UpdateNowAsync(false);
            WavesLevelsPanel.UpdateNowAsync(false);
            EndlessLevelsPanel.UpdateNowAsync(false);
            TimetableLevelsPanel.UpdateNowAsync(false);
        }

        #region Buttons events

        public void SkipToMenu()
        {
            // Clears the first-time flag and runs the visibility pass again, which also opens Play
            // Now.
            PlayerSettings.SetFirstTimePlayer(false);
            UpdateFirstPlayerVisibility();
        }

        public void StartTutorial()
        {
            // The tutorial is the Main-storage level with id "prague", started with default
            // settings.
            var tutorial = Deps.StorageController.GetLevelDefinition(Level.Storage.Main, "prague");
            SceneController.Get().StartNewGame(tutorial, new DefaultSettings());
        }

        private void LevelAdded(object[] args)
        {
            // If Play Now is already open, PlayNowClicked returns early, but the first entry is
            // still highlighted.
            PlayNowClicked();
            PlayNowLevelsPanel.HighlightFirst();
        }

        private void LevelListUpdated(object[] args)
        {
            RefreshLevelList();
        }

        public void PlayNowClicked()
        {
            // Already open: returns so the highlight reset and asset unloading are not repeated.
            if (PlayNowPanel.gameObject.activeSelf) return;

            ClearHighlight();

            PlayNowButton.Highlight();
            PlayNowPanel.gameObject.SetActiveWithCheck(true);
            // Frees assets that are no longer referenced now that the other panels are closed.
            Resources.UnloadUnusedAssets();
        }

        public void OptionsClicked()
        {
            Deps.AnalyticsController.SendFirstActionAfterStart(AnalyticsController.FirstActionAfterStart.Options);
            ModalDialogUiController.CreateCustom<ModalOptions>()?.Show();
        }

        public void EditorClicked()
        {
            SceneController.Get().EditLevel();
        }

        public void AddLevelClicked()
        {
            if (AddLevelPanel.gameObject.activeSelf) return;
            Deps.AnalyticsController.SendFirstActionAfterStart(AnalyticsController.FirstActionAfterStart.AddMap);
            ClearHighlight();

            AddLevelButton.Highlight();
            AddLevelPanel.gameObject.SetActiveWithCheck(true);
        }

        public void CreditsClicked()
        {
            if (CreditsPanel.gameObject.activeSelf) return;

            ClearHighlight();

            CreditsButton.Highlight();
            CreditsPanel.gameObject.SetActiveWithCheck(true);
        }

        private void ClearHighlight()
        {
            // Shared reset used when switching panels: it clears every tab highlight, Options
            // included, and deactivates all three panels.
            PlayNowButton.ClearHighlight();
            OptionsButton.ClearHighlight();
            AddLevelButton.ClearHighlight();
            CreditsButton.ClearHighlight();

            PlayNowPanel.gameObject.SetActiveWithCheck(false);
            AddLevelPanel.gameObject.SetActiveWithCheck(false);
            CreditsPanel.gameObject.SetActiveWithCheck(false);
        }

        public void ExitClicked()
        {
            Application.Quit();
        }

        #endregion
    }
}
