/*
 * Runs the editor toolbar. Each panel handler notes whether its panel is open, closes all panels
 * through DeactivateAll, and reopens its panel only if it was closed, so a second click closes it.
 * All handlers except the play ones return at once while Enabled is false. Update shows the level
 * buttons only once a level exists and chooses the research or mode-configuration holder by
 * scoring model. Play saves through EditorController, then starts a game from the current
 * definition.
 */
using System;
using System.Collections;
using DG.Tweening;
using Game.Board.Build;
using Game.Context;
using Game.Controller;
using Game.Hud;
using Game.Hud.Elements;
using Game.Hud.MainMenu;
using Game.Level;
using Game.Railroad;
using JetBrains.Annotations;
using UIElements;
using UnityEngine;
using UnityEngine.UI;

namespace Game.LevelEditor
{
    public class EditorGameButtons : MonoBehaviour
    {
        /// <summary>
        /// Found by type in Awake instead of being set in the inspector, as is TimeSlider.
        /// </summary>
        [HideInInspector]
        public EditorController EditorController;
        [HideInInspector]
        public TimeSlider TimeSlider;
        public LevelController LevelController;
        /// <summary>
        /// Gates Update, DeactivateAll and every panel toggle; while false they return without
        /// change, and DeactivateAll returns false.
        /// </summary>
        public bool Enabled;

        public Hud.Panels.VisibilityPanel SecondaryButtonsPanel;

        public Hud.Menu.ResearchPanel ResearchPanel;
        public Hud.Menu.BuildButtons BuildButtons;
        public GameGrid GameGrid;
        public Hud.LeftPanel.StationsPanel StationsPanel;

        public SettingsPanel SettingsPanel;
        public ShareLevelPanel ShareLevelPanel;
        public MapStartSettingsPanel MapStartSettingsPanel;
        public Game.LevelEditor.RushHour.WaveOnsetPhasesPanel WaveOnsetPhasesPanel;
        
        public MultiTargetButton BuildButton;
        public MultiTargetButton StationsButton;
        public MultiTargetButton ResearchButton;
        public GameObject ResearchButtonHolder;
        public MultiTargetButton SettingsButton;
        public MultiTargetButton ShareButton;
        public MultiTargetButton ModeConfigurationButton;
        public MultiTargetButton PlayMapButton;
        public GameObject ModeConfigurationButtonHolder;

        private void Awake()
        {
            EditorController = FindObjectOfType<EditorController>();
            TimeSlider = FindObjectOfType<TimeSlider>();
        }

        private void Update()
        {
            if (!Enabled)
            {
                return;
            }

            var levelCreated = LevelController.CurrentLevel != null;
            BuildButton.gameObject.SetActiveWithCheck(levelCreated);
            StationsButton.gameObject.SetActiveWithCheck(levelCreated);
            ResearchButton.gameObject.SetActiveWithCheck(levelCreated);
            ShareButton.gameObject.SetActiveWithCheck(levelCreated);
            ModeConfigurationButton.gameObject.SetActiveWithCheck(levelCreated);
            PlayMapButton.interactable = levelCreated;
            // With no level the null-conditional gives null, which is not RushHour, so the
            // research holder shows and the mode-configuration holder hides.
            ResearchButtonHolder.SetActiveWithCheck(LevelController.CurrentLevel?.LevelDefinition.ScoringModel != ScoringModel.RushHour);
            ModeConfigurationButtonHolder.SetActiveWithCheck(LevelController.CurrentLevel?.LevelDefinition.ScoringModel ==
                                                             ScoringModel.RushHour);
        }

        [UsedImplicitly]
        public void BuildClicked()
        {
            if (!Enabled)
            {
                return;
            }

            var isBuildMenuOn = BuildButtons.IsShown();
            DeactivateAll();
            if (isBuildMenuOn)
            {
                return;
            }

            BuildButtons.UpdatePriceVisibility();
            ActivateSecondaryMenu(BuildButtons);
            BuildButtons.ActivateFirstConnectionButton();
            BuildButton.Highlight();
            EditorController.BuildModeOn();
        }

        [UsedImplicitly]
        public void ResearchClicked()
        {
            if (!Enabled)
            {
                return;
            }

            var researchPanelOn = ResearchPanel.IsShown();
            DeactivateAll();
            if (researchPanelOn)
            {
                return;
            }

            ResearchPanel.Show();
            ResearchButton.Highlight();
        }

        /// <summary>
        /// Returns whether the stations, settings, research, share or build panel was open before
        /// closing. The map start settings panel is hidden but not counted. It also sets the grid
        /// to build nothing and switches off the editor's build and station modes.
        /// </summary>
        public bool DeactivateAll()
        {
            if (!Enabled)
            {
                return false;
            }

            var deactivated = StationsPanel.IsShown() || SettingsPanel.IsShown() || ResearchPanel.IsShown()
                              || ShareLevelPanel.IsShown() || BuildButtons.IsShown();
            // Raises the close-all-panels event before hiding the panels here.
            Ctx.Deps.EventManager.TriggerCloseAllPanelsAction();
            
            DeactivateSecondaryMenu(BuildButtons);
            StationsPanel.Hide();
            SettingsPanel.Hide();
            ResearchPanel.Hide();
            ShareLevelPanel.Hide();
            MapStartSettingsPanel.Hide();
           
            BuildButton.ClearHighlight();
            StationsButton.ClearHighlight();
            ResearchButton.ClearHighlight();
            SettingsButton.ClearHighlight();
            ShareButton.ClearHighlight();
            ModeConfigurationButton.ClearHighlight();

            GameGrid.Show();
            GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Nothing, 0);
            EditorController.BuildModeOff();
            EditorController.StationPlaceModeOff();
            return deactivated;
        }

        /// <summary>
        /// Delays DeactivateAll to the end of the current frame through a coroutine.
        /// </summary>
        public void CloseAll()
        {
            if (!Enabled)
            {
                return;
            }

            StartCoroutine(CloseAllPanelsLate());
        }

        private IEnumerator CloseAllPanelsLate()
        {
            if (!enabled)
            {
                yield return null;
            }

            // Waits for the end of the frame before closing panels.
            yield return new WaitForEndOfFrame();

            DeactivateAll();
            yield return null;
        }

        /// <summary>
        /// The build panel is shown and hidden together with the secondary buttons panel.
        /// </summary>
        private void ActivateSecondaryMenu(Hud.Panels.VisibilityPanel panel)
        {
            panel.Show();
            SecondaryButtonsPanel.Show();
        }

        private void DeactivateSecondaryMenu(Hud.Panels.VisibilityPanel panel)
        {
            panel.Hide();
            SecondaryButtonsPanel.Hide();
        }

        /// <summary>
        /// EditorController opens this after each load; a second call closes the settings panel.
        /// </summary>
        public void SettingsClicked()
        {
            if (!Enabled)
            {
                return;
            }

            var settingsMenuOn = SettingsPanel.IsShown();
            DeactivateAll();
            if (settingsMenuOn)
            {
                return;
            }

            SettingsPanel.Show();
            SettingsButton.Highlight();
        }

        public void ShareClicked()
        {
            if (!Enabled)
            {
                return;
            }

            var shareMenuOn = ShareLevelPanel.IsShown();
            DeactivateAll();
            if (shareMenuOn)
            {
                return;
            }

            ShareLevelPanel.Show();
            ShareButton.Highlight();
        }

        public void StationsClicked()
        {
            if (!Enabled)
            {
                return;
            }

            var stationsMenuOn = StationsPanel.IsShown();
            DeactivateAll();
            if (stationsMenuOn)
            {
                return;
            }

            StationsButton.Highlight();
            StationsPanel.Show();
            // Opening the stations panel also enables editor input for placement; DeactivateAll
            // disables it again.
            EditorController.StationPlaceModeOn();
        }

        /// <summary>
        /// Opens the stations panel only when its game object is inactive, so unlike
        /// StationsClicked it never closes the panel.
        /// </summary>
        public void ShowStations()
        {
            if (!Enabled)
            {
                return;
            }

            if (StationsPanel.gameObject.activeSelf)
            {
                return;
            }

            StationsClicked();
        }

        public void ModeConfigurationClicked()
        {
            if (!Enabled)
            {
                return;
            }

            var modeConfigurationMenuOn = WaveOnsetPhasesPanel.IsShown();
            DeactivateAll();
            if (modeConfigurationMenuOn)
            {
                return;
            }

            ModeConfigurationButton.Highlight();
            WaveOnsetPhasesPanel.Show();
        }

        /// <summary>
        /// Previews start settings only for a loaded level that the panel reports as relevant.
        /// Other panels are closed first unless the panel is already showing.
        /// </summary>
        public void PlayMouseEntered()
        {
            if (LevelController.CurrentLevel == null)
            {
                return;
            }

            var levelDefinition = Ctx.Deps.LevelController.CurrentLevel.LevelDefinition;
            if (!MapStartSettingsPanel.IsRelevant(levelDefinition))
            {
                return;
            }

            if (!MapStartSettingsPanel.IsShown())
            {
                DeactivateAll();
            }
            MapStartSettingsPanel.OnPlayMouseEntered();
        }
        
        public void PlayMouseExited()
        {
            MapStartSettingsPanel.OnPlayMouseExited();
        }

        public void PlayClicked()
        {
            StartCoroutine(Play());
        }

        /// <summary>
        /// Saves without a screenshot first, then stops if no level is loaded.
        /// </summary>
        private IEnumerator Play()
        {
            yield return EditorController.Save(false);

            if (LevelController.CurrentLevel == null)
            {
                yield break;
            }

            var builder = new MapStartSettings.MapSettingsBuilder().SkipTime().FromEditor();
            // RushHour passes the seed text only when it was entered. Other models start one
            // minute before the slider time; for example, a slider at 08:30 gives 08:29.
            if (LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour)
            {
                if (!string.IsNullOrEmpty(MapStartSettingsPanel.RandomGeneratorSeed.text))
                {
                    builder = builder.RandomGeneratorSeed(MapStartSettingsPanel.RandomGeneratorSeed.text);
                }
            }
            else
            {
                builder = builder.InitialTime(TimeSlider.GetCurrentTime().Subtract(TimeSpan.FromMinutes(1)));
            }
            SceneController.Get().StartNewGame(
                LevelController.CurrentLevel.LevelDefinition,
                builder.Build()
            );
        }
    }
}
