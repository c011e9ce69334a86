using System;
using Game;
using Game.Hints;
using Game.Hud;
using Game.Hud.Detail.StationPanel;
using Game.Hud.Elements;
using Game.Hud.Modals;
using Game.Hud.Score;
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
            (typeof(UIScaleConfigurationModal), nameof(UIScaleConfigurationModal.YesClicked), null),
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

            // The level editor's panels.
        };
    }
}
