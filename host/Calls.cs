using System;
using Game;
using Game.Hints;
using Game.Hud;
using Game.Hud.Detail.EditorTimetable;
using Game.Hud.Detail.StationPanel;
using Game.Hud.Elements;
using Game.Hud.LeftPanel;
using Game.Hud.MainMenu;
using Game.Hud.Modals;
using Game.Hud.Score;
using Game.LevelEditor;
using Game.LevelEditor.RushHour;
using Game.Score;
using Game.Story;

namespace Host
{
    public static partial class SceneKit
    {
        /// <summary>
        /// The calls that the game's scenes and prefabs give their elements: a class, its handler,
        /// and the field that holds its element (null: an element of its own). Each is joined by
        /// <see cref="Join"/> when the class is composed.
        /// </summary>
        private static readonly (Type type, string handler, string field)[] Calls =
        {
            // Dialogs, the menu's lists and the pause menus.
            (typeof(VictoryScreen), nameof(VictoryScreen.MainMenuClicked), nameof(VictoryScreen.MainMenuButton)),
            (typeof(VictoryScreen), nameof(VictoryScreen.EditorClicked), nameof(VictoryScreen.EditorButton)),
            (typeof(VictoryScreen), nameof(VictoryScreen.ContinueTutorialClicked), nameof(VictoryScreen.ContinueTutorialButton)),
            (typeof(VictoryScreen), nameof(VictoryScreen.RestartClicked), nameof(VictoryScreen.RestartButton)),
            (typeof(VictoryScreen), nameof(VictoryScreen.DetailToggleClicked), nameof(VictoryScreen.PenalizationToggle)),
            (typeof(WavesScreen), nameof(WavesScreen.ShowTable), nameof(WavesScreen.ShowTableButton)),
            (typeof(WavesScreen), nameof(WavesScreen.MainMenuClicked), nameof(WavesScreen.MainMenuButton)),
            (typeof(WavesScreen), nameof(WavesScreen.RestartClicked), nameof(WavesScreen.RestartButton)),
            (typeof(WavesScreen), nameof(WavesScreen.NextWaveClicked), nameof(WavesScreen.StartNextWaveButton)),
            (typeof(WavesScreen), nameof(WavesScreen.LoadLastSaveClicked), nameof(WavesScreen.LoadLastSaveButton)),
            (typeof(WavesScreen), nameof(WavesScreen.ShowSavesClicked), nameof(WavesScreen.ShowSavesButton)),
            (typeof(WavesScreen), nameof(WavesScreen.MuteNarrationsChanged), nameof(WavesScreen.MuteNarrations)),
            (typeof(GameOverModal), nameof(GameOverModal.MainMenuClicked), null),
            (typeof(GameOverModal), nameof(GameOverModal.LoadLastSaveClicked), nameof(GameOverModal.LoadLastSaveButton)),
            (typeof(GameOverModal), nameof(GameOverModal.RestartClicked), nameof(GameOverModal.RestartButton)),
            (typeof(GameOverModal), nameof(GameOverModal.ShowSavesClicked), null),
            (typeof(GenericModal), nameof(GenericModal.FirstButtonClicked), nameof(GenericModal.FirstButton)),
            (typeof(GenericModal), nameof(GenericModal.SecondButtonClicked), nameof(GenericModal.SecondButton)),
            (typeof(EndOfDemoScreen), nameof(EndOfDemoScreen.MainMenuClicked), null),
            (typeof(EndOfDemoScreen), nameof(EndOfDemoScreen.RestartClicked), null),
            (typeof(EndOfStoryScreen), nameof(EndOfStoryScreen.MainMenuClicked), null),
            (typeof(EndOfStoryScreen), nameof(EndOfStoryScreen.RestartClicked), null),
            (typeof(HintsModal), nameof(HintsModal.DoNotShowClicked), null),
            (typeof(MainWelcome), nameof(MainWelcome.DoNotShowClicked), null),
            (typeof(UpgradeInstallationModal), nameof(UpgradeInstallationModal.DoNotShowAgainClicked), null),
            (typeof(PlayTutorialModal), nameof(PlayTutorialModal.YesClicked), null),
            (typeof(PlayTutorialModal), nameof(PlayTutorialModal.NoClicked), null),
            (typeof(ResolutionConfigurationModal), nameof(ResolutionConfigurationModal.YesClicked), null),
            (typeof(ResolutionConfigurationModal), nameof(ResolutionConfigurationModal.NoClicked), null),
            (typeof(UIScaleConfigurationModal), nameof(UIScaleConfigurationModal.YesClicked), null),
            (typeof(UIScaleConfigurationModal), nameof(UIScaleConfigurationModal.NoClicked), null),
            (typeof(TrialTrainResultModal), nameof(TrialTrainResultModal.AcceptClicked), null),
            (typeof(TrialTrainResultModal), nameof(TrialTrainResultModal.DeclineClicked), null),
            (typeof(ColorPickerModal), nameof(ColorPickerModal.AcceptClicked), null),
            (typeof(ColorPickerModal), nameof(ColorPickerModal.CancelClicked), null),
            (typeof(LeaderboardModal), nameof(LeaderboardModal.ShowContestLeaderboard), null),
            (typeof(LeaderboardModal), nameof(LeaderboardModal.ShowGeneralLeaderboard), null),
            (typeof(LeaderboardPanelItem), nameof(LeaderboardPanelItem.Clicked), null),
            (typeof(MapRating), nameof(MapRating.VoteUpClicked), null),
            (typeof(MapRating), nameof(MapRating.VoteDownClicked), null),
            (typeof(MissedTrain), nameof(MissedTrain.Clicked), null),
            (typeof(PauseController), nameof(PauseController.Save), nameof(PauseController.SaveButton)),
            (typeof(PauseController), nameof(PauseController.SaveExit), nameof(PauseController.SaveExitButton)),
            (typeof(PauseController), nameof(PauseController.Load), nameof(PauseController.LoadButton)),
            (typeof(PauseController), nameof(PauseController.Restart), nameof(PauseController.RestartButton)),
            (typeof(PauseController), nameof(PauseController.EditorClicked), nameof(PauseController.EditorButton)),
            (typeof(PauseController), nameof(PauseController.MainMenu), nameof(PauseController.MainMenuButton)),
            (typeof(PauseController), nameof(PauseController.OptionsClicked), null),
            (typeof(PauseController), nameof(PauseController.Exit), null),
            (typeof(EditorPauseController), nameof(EditorPauseController.MainMenu), null),
            (typeof(EditorPauseController), nameof(EditorPauseController.ReloadClicked), null),
            (typeof(EditorPauseController), nameof(EditorPauseController.OptionsClicked), null),
            (typeof(EditorPauseController), nameof(EditorPauseController.Exit), null),

            // The game's HUD: detail panels, contracts panels and the build bar.
            (typeof(StationDetail), nameof(StationDetail.ShowTimeline), null),

            // The level editor's panels.
            (typeof(EditorGameButtons), nameof(EditorGameButtons.BuildClicked), nameof(EditorGameButtons.BuildButton)),
            (typeof(EditorGameButtons), nameof(EditorGameButtons.StationsClicked), nameof(EditorGameButtons.StationsButton)),
            (typeof(EditorGameButtons), nameof(EditorGameButtons.ResearchClicked), nameof(EditorGameButtons.ResearchButton)),
            (typeof(EditorGameButtons), nameof(EditorGameButtons.SettingsClicked), nameof(EditorGameButtons.SettingsButton)),
            (typeof(EditorGameButtons), nameof(EditorGameButtons.ShareClicked), nameof(EditorGameButtons.ShareButton)),
            (typeof(EditorGameButtons), nameof(EditorGameButtons.ModeConfigurationClicked), nameof(EditorGameButtons.ModeConfigurationButton)),
            (typeof(EditorGameButtons), nameof(EditorGameButtons.PlayClicked), nameof(EditorGameButtons.PlayMapButton)),
            (typeof(SettingsPanel), nameof(SettingsPanel.OnModeChanged), nameof(SettingsPanel.ModeDropdown)),
            (typeof(SettingsPanel), nameof(SettingsPanel.OnInventoryToggled), nameof(SettingsPanel.InventoryToggle)),
            (typeof(SettingsPanel), nameof(SettingsPanel.SaveClicked), nameof(SettingsPanel.SaveButton)),
            (typeof(SettingsPanel), nameof(SettingsPanel.CreateButtonClicked), nameof(SettingsPanel.CreateButton)),
            (typeof(SettingsPanel), nameof(SettingsPanel.TrainEnterTimeoutIncreaseClicked), null),
            (typeof(SettingsPanel), nameof(SettingsPanel.TrainEnterTimeoutDecreaseClicked), null),
            (typeof(SettingsPanel), nameof(SettingsPanel.CaptureScreenshot), null),
            (typeof(ShareLevelPanel), nameof(ShareLevelPanel.CopyToClipboardClicked), nameof(ShareLevelPanel.CopyButton)),
            (typeof(ShareLevelPanel), nameof(ShareLevelPanel.SaveClicked), nameof(ShareLevelPanel.SaveButton)),
            (typeof(ShareLevelPanel), nameof(ShareLevelPanel.ShareClicked), nameof(ShareLevelPanel.ShareButton)),
            (typeof(ShareLevelPanel), nameof(ShareLevelPanel.OpenWorkshopClicked), null),
            (typeof(ShareLevelPanel), nameof(ShareLevelPanel.OpenSteamWorkshopTerms), null),
            (typeof(ShareLevelPanel), nameof(ShareLevelPanel.OpenDiscordClicked), null),
            (typeof(ShareLevelPanel), nameof(ShareLevelPanel.CloseMessageClicked), null),
            (typeof(ShareLevelPanel), nameof(ShareLevelPanel.OnDemoInfoClicked), null),
            (typeof(StationsPanel), nameof(StationsPanel.NewEntryClicked), null),
            (typeof(StationsPanel), nameof(StationsPanel.FilterChanged), nameof(StationsPanel.FilterName)),
            (typeof(StationsPanelItem), nameof(StationsPanelItem.RemoveStationClicked), null),
            (typeof(StationsPanelItem), nameof(StationsPanelItem.NewPlatformClicked), null),
            (typeof(StationsPanelItem), nameof(StationsPanelItem.PlaceSignClicked), null),
            (typeof(StationsPanelItem), nameof(StationsPanelItem.OnNameChanged), nameof(StationsPanelItem.NameField)),
            (typeof(StationsPanelItem), nameof(StationsPanelItem.OnFreightValueChanged), nameof(StationsPanelItem.FreightValue)),
            (typeof(StationsPanelItem), nameof(StationsPanelItem.OnIcValueChanged), nameof(StationsPanelItem.ICValue)),
            (typeof(StationsPanelItem), nameof(StationsPanelItem.OnComValueChanged), nameof(StationsPanelItem.CommValue)),
            (typeof(StationsPanelItem), nameof(StationsPanelItem.OnMayBeInitialChanged), nameof(StationsPanelItem.MayBeInitialToggle)),
            (typeof(StationsPanelItem), nameof(StationsPanelItem.Clicked), null),
            (typeof(StationsPanelItemPlatform), nameof(StationsPanelItemPlatform.PlaceClicked), null),
            (typeof(StationsPanelItemPlatform), nameof(StationsPanelItemPlatform.RemoveClicked), null),
            (typeof(StationsPanelItemPlatform), nameof(StationsPanelItemPlatform.LabelClicked), null),
            (typeof(StationsPanelItemPlatform), nameof(StationsPanelItemPlatform.OnWestSinkToggleChanged), nameof(StationsPanelItemPlatform.WestSinkToggle)),
            (typeof(StationsPanelItemPlatform), nameof(StationsPanelItemPlatform.OnEastSinkToggleChanged), nameof(StationsPanelItemPlatform.EastSinkToggle)),
            (typeof(WaveOnsetPhasesList), nameof(WaveOnsetPhasesList.NewEntryClicked), null),
            (typeof(WaveOnsetPhasesPanel), nameof(WaveOnsetPhasesPanel.ShowNextPhase), null),
            (typeof(WaveOnsetPhasesPanel), nameof(WaveOnsetPhasesPanel.ShowPreviousPhase), null),
            (typeof(WaveOnsetPhaseTrainSchedule), nameof(WaveOnsetPhaseTrainSchedule.UseScheduleToggleClicked), nameof(WaveOnsetPhaseTrainSchedule.UseScheduleToggle)),
            (typeof(WaveOnsetPhasesItem), nameof(WaveOnsetPhasesItem.DurationPlusClicked), null),
            (typeof(WaveOnsetPhasesItem), nameof(WaveOnsetPhasesItem.DurationMinusClicked), null),
            (typeof(WaveOnsetPhasesItem), nameof(WaveOnsetPhasesItem.IntensityPlusClicked), null),
            (typeof(WaveOnsetPhasesItem), nameof(WaveOnsetPhasesItem.IntensityMinusClicked), null),
            (typeof(WaveOnsetPhasesItem), nameof(WaveOnsetPhasesItem.MoveUp), nameof(WaveOnsetPhasesItem.MoveUpButton)),
            (typeof(WaveOnsetPhasesItem), nameof(WaveOnsetPhasesItem.MoveDown), nameof(WaveOnsetPhasesItem.MoveDownButton)),
            (typeof(WaveOnsetPhasesItem), nameof(WaveOnsetPhasesItem.RemoveClicked), nameof(WaveOnsetPhasesItem.DeleteButton)),
            (typeof(WaveOnsetPhasesItem), nameof(WaveOnsetPhasesItem.ItemClicked), null),
            (typeof(TimetablePanel), nameof(TimetablePanel.NewEntryClicked), null),
            (typeof(TimetablePanel), nameof(TimetablePanel.MaximizeClicked), null),
            (typeof(TimetablePanelItem), nameof(TimetablePanelItem.Clicked), null),
            (typeof(TimetablePanelItem), nameof(TimetablePanelItem.RemoveClicked), null),
            (typeof(TimetablePanelItem), nameof(TimetablePanelItem.OccurrenceChanged), nameof(TimetablePanelItem.OccurrenceDropdown)),
            (typeof(TimetableDetailPanel), nameof(TimetableDetailPanel.BackClicked), null),
            (typeof(TimetableDetailPanel), nameof(TimetableDetailPanel.OnReportingNumberChanged), nameof(TimetableDetailPanel.NameField)),
            (typeof(TimetableDetailPanel), nameof(TimetableDetailPanel.OnSpeedChanged), nameof(TimetableDetailPanel.MaxSpeed)),
            (typeof(TimetableDetailPanel), nameof(TimetableDetailPanel.OnSpeedEditingFinished), nameof(TimetableDetailPanel.MaxSpeed)),
            (typeof(TimetableDetailPanel), nameof(TimetableDetailPanel.OnRevertSpeed), nameof(TimetableDetailPanel.RevertMaxSpeed)),
            (typeof(TimetableDetailPanel), nameof(TimetableDetailPanel.OnCompositionChanged), nameof(TimetableDetailPanel.Composition)),
            (typeof(TimetableDetailPanel), nameof(TimetableDetailPanel.OnCompositionEditingFinished), nameof(TimetableDetailPanel.Composition)),
            (typeof(TimetableDetailPanel), nameof(TimetableDetailPanel.OnRevertComposition), nameof(TimetableDetailPanel.RevertComposition)),
            (typeof(TimetableDetailPanel), nameof(TimetableDetailPanel.OnNoBrakingPenalizationToggled), nameof(TimetableDetailPanel.NoBrakingPenalization)),
            (typeof(TimetableDetailPanel), nameof(TimetableDetailPanel.AddStopClicked), null),
            (typeof(TimetableDetailPanel), nameof(TimetableDetailPanel.RunTrialTrainClicked), nameof(TimetableDetailPanel.RunTrialButton)),
            (typeof(TimetableDetailPanel), nameof(TimetableDetailPanel.ShiftTimeClicked), nameof(TimetableDetailPanel.ShiftTimeButton)),
            (typeof(TimetableDetailPanel), nameof(TimetableDetailPanel.RemoveClicked), null),
            (typeof(TimetableDetailPanel), nameof(TimetableDetailPanel.CloneClicked), null),
            (typeof(TimetableDetailPanel), nameof(TimetableDetailPanel.BackToOriginalClicked), nameof(TimetableDetailPanel.CloneInfo)),
            (typeof(TimetablePanelItemStop), nameof(TimetablePanelItemStop.TimePlusClicked), nameof(TimetablePanelItemStop.ButtonPlus)),
            (typeof(TimetablePanelItemStop), nameof(TimetablePanelItemStop.TimeMinusClicked), nameof(TimetablePanelItemStop.ButtonMinus)),
            (typeof(TimetablePanelItemStop), nameof(TimetablePanelItemStop.SetTimeClicked), null),
            (typeof(TimetablePanelItemStop), nameof(TimetablePanelItemStop.RemoveClicked), null),
            (typeof(TimetablePanelItemStop), nameof(TimetablePanelItemStop.MoveUp), null),
            (typeof(TimetablePanelItemStop), nameof(TimetablePanelItemStop.MoveDown), null),
        };
    }
}
