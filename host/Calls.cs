using System;
using Game.Hud.Detail.EditorTimetable;
using Game.Hud.LeftPanel;
using Game.Hud.MainMenu;
using Game.LevelEditor;
using Game.LevelEditor.RushHour;
using Game.Score;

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

            // The game's HUD: detail panels, contracts panels and the build bar.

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
