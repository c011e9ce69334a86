using System;
using System.IO;
using System.Linq;
using FMODUnity;
using Game;
using Game.Context;
using Game.Hud.MainMenu;
using Game.Level;
using Game.LevelEditor;
using Game.Railroad;
using Game.Time;
using Host;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Utils;
using Xunit;
using Path = System.IO.Path;

namespace Tests
{
    /// <summary>
    /// A test on a fresh engine with its own data folder, and the steps that tests share to play the game.
    /// </summary>
    [Collection("Engine")]
    public abstract class GameTest : IDisposable
    {
        protected GameTest()
        {
            EngineLoop.Reset();
            InputSystem.StandInReset();
            SteamClient.StandInReset();
            MainControllerHolder.Reset();
            Application.persistentDataPath = DataPath;
            PlayerPrefs.FilePath = PrefsPath;
            GameScenes.Register();
        }

        protected string DataPath { get; } = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        protected string PrefsPath => Path.Combine(DataPath, "playerprefs.json");

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            InputSystem.StandInReset();
            SteamClient.StandInReset();
            RuntimeManager.StandInEventLength = TimeSpan.Zero;
            PlayerPrefs.FilePath = PrefsPath;
            Directory.Delete(DataPath, true);
        }

        protected static void Boot()
        {
            SteamClient.StandInOwned = true;
            GameScenes.Start();
            EngineLoop.RunUntil(() => SceneController.Instance != null && SceneController.Instance.Bootstrapped, 300);
        }

        // The game quits from its menu and starts again, with the same data folder.
        protected void Restart()
        {
            PointerClick(UnityEngine.Object.FindObjectOfType<MainMenu>(), "ExitButton", 0);
            EngineLoop.Reset();
            InputSystem.StandInReset();
            MainControllerHolder.Reset();
            Application.targetFrameRate = -1;
            PlayerPrefs.FilePath = PrefsPath;
            GameScenes.Register();
            Boot();
            EngineLoop.Run(5);
        }

        protected static LevelDefinition Play(Storage storage, string uuid)
        {
            LevelDefinition level = Ctx.Deps.StorageController.GetLevelDefinition(storage, uuid);
            SceneController.Instance.StartNewGame(level, new DefaultSettings());
            WaitForGame();
            return level;
        }

        protected static void PlayText(string level)
        {
            SceneController.Instance.StartNewGame(CompressUtils.Compress(level), new DefaultSettings());
            WaitForGame();
        }

        protected static string MainLevelText(string uuid) => Resources.Load<TextAsset>($"Levels/main/{uuid}/level").text;

        protected static void WaitForGame() =>
            EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<GameController>()?.Loaded == true && SceneManager.sceneCount == 1, 600);

        protected static void WaitForMenu() =>
            EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu" && SceneManager.sceneCount == 1, 600);

        protected static EditorController OpenEditor()
        {
            PointerClick(UnityEngine.Object.FindObjectOfType<MainMenu>(), "EditorButton", 0);
            EditorController editor = WaitForEditor();
            // The panel refreshes its fields a frame after it is shown, before the player types in them.
            EngineLoop.Run(10);
            return editor;
        }

        // The editor, once its level is loaded and it is the only scene.
        protected static EditorController WaitForEditor()
        {
            EditorController editor = null;
            EngineLoop.RunUntil(() => (editor = UnityEngine.Object.FindObjectOfType<EditorController>()) != null && editor.Loaded && SceneManager.sceneCount == 1, 600);
            return editor;
        }

        // The level saved by the settings' save button, once the save has ended.
        protected static void Save(EditorController editor)
        {
            SettingsPanel settings = editor.EditorGameButtons.SettingsPanel;
            PointerClick(settings.SaveButton);
            EngineLoop.RunUntil(() => !editor.savingInProgress && settings.SaveButton.interactable, 600);
        }

        protected static void CreateLevel(EditorController editor, string name)
        {
            SettingsPanel settings = editor.EditorGameButtons.SettingsPanel;
            Type(settings.NameField, name);
            Type(settings.HeightField, "10");
            Type(settings.WidthField, "16");
            PointerClick(settings.CreateButton);
            EngineLoop.RunUntil(() => editor.LevelController.CurrentLevel?.LevelDefinition.Name == name, 300);
        }

        // A click on the element of the owner's own that carries its handler.
        protected static void PointerClick(Component owner, string handler, int frames = 5) => PointerClick(Element(owner, handler), frames);

        // Typed into a field as a player does: a click on it selects what it holds, which a
        // backspace deletes, then the text and Enter, which ends the edit.
        protected static void Type(TMP_InputField field, string text)
        {
            PointerClick(field, 0);
            field.TypeText("\b" + text + "\n");
            EngineLoop.Frame();
        }

        protected static void BuyStationTracks()
        {
            IControllers deps = Ctx.Deps;
            foreach (Track track in deps.StationRepository.GetStations().SelectMany(s => s.Tracks.Values))
            {
                deps.GameControllers.BuyController.BuyNode(track, false);
            }
        }

        // At speed 25 until a train waits to be taken in.
        protected static Game.Train.Train WaitingTrain()
        {
            ((TimeController)Ctx.Deps.GameControllers.TimeController).Time25();
            var spawn = (TrainSpawnController)Ctx.Deps.GameControllers.TrainSpawnController;
            EngineLoop.RunUntil(() => spawn.WaitingTrains.Count > 0, 600);
            return spawn.WaitingTrains.Single();
        }

        // A waiting train taken in from its station's sign at platform 1, then run for the given frames.
        protected static Game.Train.Train AcceptTrain(int frames)
        {
            Game.Train.Train train = WaitingTrain();
            SelectWaitingTrain(train);
            Click(PlatformMiddle(train.FirstScheduled.Station.Tracks[1]), frames);
            return train;
        }

        // The first signal ahead of a train on its platform, towards its last stop.
        protected static Semaphore ExitSignal(Game.Train.Train train)
        {
            float from = train.BoardTrain.transform.position.x;
            float ahead = Math.Sign(PlatformMiddle(train.ScheduledVisits.Last().Station.Tracks[1]).x - from);
            return Ctx.Deps.NodeRepository.GetSemaphores().Where(s => (s.GetBoardNode().transform.position.x - from) * ahead > 0)
                .OrderBy(s => Math.Abs(s.GetBoardNode().transform.position.x - from)).First();
        }

        // A pointer click on the waiting train's button on its station's sign.
        protected static void SelectWaitingTrain(Game.Train.Train train)
        {
            Station station = train.FirstScheduled.Station;
            UIElements.WaitingTrainButton button = station.StationSign.AcceptButtons.AcceptTrainButtons[station.WaitingTrains.IndexOf(train)];
            EngineLoop.Run(1);
            UiClick(Camera.main.WorldToScreenPoint(button.transform.position), button.gameObject);
        }

        // The middle of a platform on the board.
        protected static Vector3 PlatformMiddle(Track track) => (Vector3)(track.EndPoints.First().GridPoint + track.EndPoints.Last().GridPoint) * 48f;

        protected static Vector3 Cell(int column, int row) => new Vector3(column * 96f, row * 96f, 0f);

        protected static void Click(Vector3 world, int frames = 0)
        {
            MouseClick(Camera.main.WorldToScreenPoint(world));
            EngineLoop.Run(frames);
        }

        // A mouse click at a screen point: the pointer moved there for a frame, then the press
        // and, in the same frame, the release, which the game takes as its primary action before
        // the event system clicks. Returns what the click reached.
        protected static GameObject MouseClick(Vector2 screen)
        {
            InputAction primary = Ctx.Deps.InputActions.GameControls.PrimaryAction;
            Ctx.Deps.InputActions.GameControls.CurrentInteractionPosition.StandInSetValue(screen);
            EventSystem.PointerMove(screen);
            EngineLoop.Frame();
            primary.StandInSetValue(1f);
            EventSystem.PointerDown(screen);
            primary.StandInSetValue(0f);
            GameObject clicked = EventSystem.PointerUp(screen);
            EngineLoop.Frame();
            return clicked;
        }

        // A mouse click on a shown UI element, which takes it while the game counts the pointer as
        // over the UI, so that the board takes no click.
        protected static void UiClick(Vector2 screen, GameObject element)
        {
            Ctx.Deps.InputActions.GameControls.CurrentInteractionPosition.StandInSetValue(screen);
            EventSystem.PointerMove(screen);
            Assert.True(Ctx.Deps.InputController.IsMouseOverUI());
            Assert.Equal(element, MouseClick(screen));
        }

        protected static void Press(InputAction action, Vector3 world, int frames = 0)
        {
            Point(world);
            Perform(action, 1f);
            EngineLoop.Run(frames);
        }

        // The pointer over a world point: its screen point, where the game reads the interaction.
        protected static Vector2 Point(Vector3 world)
        {
            Vector2 screen = Camera.main.WorldToScreenPoint(world);
            Ctx.Deps.InputActions.GameControls.CurrentInteractionPosition.StandInSetValue(screen);
            return screen;
        }

        // An action held for a frame with the given value, then released.
        protected static void Perform(InputAction action, object value)
        {
            action.StandInSetValue(value);
            EngineLoop.Frame();
            action.StandInSetValue(Activator.CreateInstance(value.GetType()));
        }

        protected static void Press(UnityEngine.InputSystem.Controls.KeyControl key)
        {
            key.StandInSetValue(1f);
            key.StandInSetValue(0f);
        }

        // A mouse click on a shown element, which takes it, then the given frames.
        internal static void PointerClick(Component element, int frames = 5)
        {
            UiClick(element.transform.position, element.gameObject);
            EngineLoop.Run(frames);
        }

        // A dropdown's option chosen as a player does: the dropdown, then the option in its list.
        protected static void Choose(TMP_Dropdown dropdown, string option)
        {
            PointerClick(dropdown, 0);
            PointerClick(dropdown.GetComponentsInChildren<UnityEngine.UI.Toggle>().Single(t => t.name.EndsWith(": " + option)), 0);
        }

        // A slider pressed where it stands for the value.
        protected static void Slide(UnityEngine.UI.Slider slider, float value)
        {
            var rect = (RectTransform)slider.transform;
            Vector3 point = rect.position + new Vector3((Mathf.InverseLerp(slider.minValue, slider.maxValue, value) - 0.5f) * rect.rect.width, 0f);
            Assert.Equal(slider.gameObject, EventSystem.PointerDown(point));
            EventSystem.PointerUp(point);
        }

        // A click on a station's sign on the board, which opens its detail, then the given frames.
        protected static void Sign(string station, int frames)
        {
            MouseClick(Camera.main.WorldToScreenPoint(Ctx.Deps.StationRepository.GetStationByName(station).StationSign.transform.position));
            EngineLoop.Run(frames);
        }

        // A level row's main button, clicked beside the row's name.
        protected static void ClickRow(LevelListItem row)
        {
            UiClick(row.MainButton.transform.position - new Vector3(600f, 0f), row.MainButton.gameObject);
        }

        // The element of its own that carries owner's handler.
        protected static Transform Element(Component owner, string handler) =>
            owner.transform.Find(handler) ?? owner.GetComponentsInChildren<Transform>(true).First(t => t.name == handler);

        // The task list's shown rows, and a task row's shown sub-task rows.
        protected static Game.Tasks.Visuals.TaskPanelItem[] TaskRows() =>
            UnityEngine.Object.FindObjectOfType<Game.Tasks.Visuals.TaskPanel>().ItemList.GetComponentsInChildren<Game.Tasks.Visuals.TaskPanelItem>();

        protected static Game.Tasks.Visuals.SubTaskPanelItem[] SubTaskRows(Game.Tasks.Visuals.TaskPanelItem row) =>
            row.Panel.ItemList.GetComponentsInChildren<Game.Tasks.Visuals.SubTaskPanelItem>();

        protected static void Escape()
        {
            Perform(Ctx.Deps.InputActions.UiControls.ClosePanel, 1f);
            EngineLoop.Run(3);
        }
    }
}
