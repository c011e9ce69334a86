/*
 * Keeps one persistent controller that owns the Steam session, the startup sequence and the
 * switches between the menu, main game and editor scenes. On its first Awake it hands the scene's
 * Controllers to Ctx. It starts loading the first scene once the FMOD banks are ready, initialises
 * Steam and may jump straight into a level from command-line flags. Each switch first puts up the
 * Loader scene, kills tweens, loads the target scene and then looks up its Controllers again. Any
 * controller reference taken before a switch must therefore be fetched again afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Game;
using Game.Context;
using Game.Hud;
using Game.Level;
using Steamworks;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using UnityEngine.SceneManagement;

namespace Game
{
    public class SceneController : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake; later copies destroy themselves in Awake.
        /// </summary>
        public static SceneController Instance;
        /// <summary>
        /// Turns true once the first scene has finished loading; nothing here resets it.
        /// </summary>
        public bool Bootstrapped;

        /// <summary>
        /// Static, so its value is shared and is read when BootstrapMainScene starts.
        /// </summary>
        public static string SceneToLoad = "Menu";
        /// <summary>
        /// Name of the scene that the menu and editor switches unload; LoadMainScene sets it to
        /// Main and the switches set it to Menu or Editor.
        /// </summary>
        private string currentScene = "Menu";
        public HoverPanel HoverPanel {
            // Cached lookup: Unity's overloaded null check also treats a destroyed panel as null,
            // so after a scene change the getter searches again; it can still return null if no
            // panel exists.
            get {
                if (hoverPanel != null)
                {
                    return hoverPanel;
                }
                FindHoverPanel();
                return hoverPanel;
            }
        }
        private HoverPanel hoverPanel;
        public ModController ModController;
        
        private string[] commandLineArgs;

        /// <summary>
        /// Banks queued in BootstrapMainScene; the first scene is not activated until all of them
        /// report loaded.
        /// </summary>
        [FMODUnity.BankRef] public List<string> FmodBanks = new List<string>();

        /// <summary>
        /// Replaced by FindControllers after every scene switch, so it refers to the Controllers of
        /// the most recently loaded scene.
        /// </summary>
        private IControllers controllers;

        // Awake is called when the script instance is being loaded.
        void Awake()
        {
            // Singleton guard: a second copy destroys itself and returns before any Steam or
            // startup work, so that work runs once for the persistent instance.
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Debug.Log("Game Version: " + Application.version);
            
            // The scene's Controllers are looked up and pushed into Ctx here; after each scene
            // switch FindControllers looks them up again.
            controllers = FindObjectOfType<Controllers>();
            Ctx.ContextChanged(controllers);

            SetFpsLimit(PlayerSettings.GetFpsLimit(), PlayerSettings.GetVsync());
            // Exceptions go to the crash reporter only in non-debug builds.
            CrashReportHandler.enableCaptureExceptions = !Debug.isDebugBuild;

            // The coroutine runs until its first yield now and continues on later frames, so the
            // first scene is not yet active when Awake returns.
            StartCoroutine(BootstrapMainScene());

            // The same id is passed to the restart check and to SteamClient.Init.
            uint gameAppId = 1124180;
            // Runs before the Steam calls; outside the editor the app quits if the file cannot be
            // removed.
            DeleteSteamAppID();

            // A true result means Steam wants the game relaunched through its client, so this copy
            // quits.
            if (SteamClient.RestartAppIfNecessary(gameAppId))
            {
                Debug.LogError("RestartAppIfNecessary returned false, exiting...");
                Application.Quit();
            }
            
            // Init
            try
            {
                SteamClient.Init(gameAppId);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed init of Steam Client, exiting...");
                Debug.LogException(e);
                Application.Quit();
            }
            
            controllers.AnalyticsController.GameStarted();

            // --map and --save take the following token as their value, while --lastSave, --editor
            // and --disableMods are matched as exact tokens; mods stay off only when --disableMods
            // is present.
            commandLineArgs = GetCommandLineArgs();
            string mapName = GetArg("--map");
            string saveName = GetArg("--save");
            bool lastSave = GetArgBool("--lastSave");
            bool editor = GetArgBool("--editor");
            if (!GetArgBool("--disableMods"))
            {
                // Enable mods
                ModController.enabled = true;
            }

            // Without --map, every other flag except --disableMods is ignored.
            if (mapName == null)
            {
                return;
            }

            LevelDefinition level;
            IStorageController storageController = controllers.StorageController;
            // The editor looks only in community storage; play mode prefers main storage and falls
            // back to community when the map is not there.
            if (editor)
            {
                level = storageController.GetLevelDefinition(Storage.Community, mapName);
            }
            else
            {
                level = storageController.GetLevelDefinition(Storage.Main, mapName)
                        ?? storageController.GetLevelDefinition(Storage.Community, mapName);
            }

            // An unknown map name ends startup quietly and leaves the first scene as it was
            // loaded.
            if (level == null)
            {
                return;
            }

            // Priority when several flags are given: --editor, then --save, then --lastSave, then
            // a new game with default settings. For example, --map M --save S loads the save named
            // S without checking it against M, but only once M has been found.
            if (editor)
            {
                EditLevel(level);
                return;
            }
            
            if (saveName != null)
            {
                LoadSavedGame(storageController.GetSaveFile(saveName));
                return;
            }

            // When no earlier save exists for the level, a new game starts instead.
            if (lastSave)
            {
                StorageController.SaveFile saveFile = storageController.LastSave(level, null);
                if (saveFile != null)
                {
                    LoadSavedGame(saveFile);
                    return;
                }
                StartNewGame(level, new DefaultSettings());
                return;
            }
            
            StartNewGame(level, new DefaultSettings());
        }

        /// <summary>
        /// Awake stores its result in commandLineArgs before GetArg and GetArgBool read that field.
        /// </summary>
        public string[] GetCommandLineArgs()
        {
            return Environment.GetCommandLineArgs();
        }

        /// <summary>
        /// Scene activation is held back until every FMOD bank has loaded, so the first scene does
        /// not start without its audio; Bootstrapped turns true only after the scene finishes
        /// activating.
        /// </summary>
        IEnumerator BootstrapMainScene()
        {
            // Schedule loading coroutine
            AsyncOperation gameScene = SceneManager.LoadSceneAsync(SceneToLoad);
            gameScene.allowSceneActivation = false;
            
            Debug.Log("Loading FMOD banks.");

            // Actually queue banks to load
            foreach (string bankRef in FmodBanks)
            {
                // The true argument asks FMOD to load the bank's sample data as well.
                FMODUnity.RuntimeManager.LoadBank(bankRef, true);
            }

            Debug.Log("Waiting for FMOD banks...");
            // Polled once per frame; there is no timeout.
            while (!FMODUnity.RuntimeManager.HaveAllBanksLoaded) {
                yield return null;
            }

            gameScene.allowSceneActivation = true;
            
            Debug.Log("Starting the game.");

            while (!gameScene.isDone)
            {
                yield return null;
            }
            
            Bootstrapped = true;
        }
        
        void Update()
        {
            // Steam callbacks are dispatched here once per frame.
            SteamClient.RunCallbacks();
        }

        void OnDestroy() {
            // Only the singleton shuts Steam down; destroyed duplicates skip this because Instance
            // points elsewhere.
            if (Instance == this)
            {
                SteamClient.Shutdown();
            }
        }
        
        /// <summary>
        /// Exact, case-sensitive token match anywhere in the arguments; --editor=true would not
        /// count.
        /// </summary>
        private bool GetArgBool(string name) {
            for (int i = 0; i < commandLineArgs.Length; i++)
            {
                if (commandLineArgs[i] == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the token after the first occurrence of name that has one. Example: game.exe
        /// --map Foo gives Foo for --map; if --map is the last token, the result is null. The
        /// following token is taken as is, even if it is another flag.
        /// </summary>
        private string GetArg(string name) {
            for (int i = 0; i < commandLineArgs.Length; i++)
            {
                if (commandLineArgs[i] == name && commandLineArgs.Length > i + 1)
                {
                    return commandLineArgs[i + 1];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Works on steam_appid.txt relative to the current working directory and does nothing in
        /// the editor. Any exception is only logged; the finally block checks again and quits when
        /// the file is still there.
        /// </summary>
        private void DeleteSteamAppID()
        {
            if (Application.isEditor)
            {
                return;
            }

            if (File.Exists("steam_appid.txt")) 
            {
                try
                {
                    File.Delete("steam_appid.txt");
                }
                catch (Exception e)
                {
                    Debug.Log(e.Message);
                }
                finally
                {
                    if (File.Exists("steam_appid.txt"))
                    {
                        Debug.LogError("Cannot delete steam_appid.txt. Quitting...");
                        Application.Quit();
                    }
                }
            }
        }
        
        private void FindHoverPanel()
        {
            hoverPanel = FindObjectOfType<HoverPanel>();
        }

        /// <summary>
        /// Resolves through Ctx.Deps rather than Instance, so it returns whatever the current
        /// context registered.
        /// </summary>
        public static SceneController Get()
        {
            return Ctx.Deps.SceneController;
        }

        public void StartNewGame(LevelDefinition levelDefinition, IMapSettings settings)
        {
            StartCoroutine(StartNewGameCoroutine(levelDefinition, settings));
        }
        
        public void StartNewGameWithoutReloadingScene(LevelDefinition levelDefinition, IMapSettings settings)
        {
            StartCoroutine(StartNewGameWithoutReloadingSceneCoroutine(levelDefinition, settings));
        }

        /// <summary>
        /// Decompresses and parses a level string; a null decompression result ends the call
        /// without starting anything. The parsed Level is passed on, so the coroutine skips the
        /// storage and download steps.
        /// </summary>
        public void StartNewGame(string customLevelString, IMapSettings settings)
        {
            string levelString = Utils.CompressUtils.Decompress(customLevelString);
            if (levelString == null)
            {
                return;
            }
            Level.Level level = LevelStorage.Codec.ParseLevel(levelString);
            
            StartCoroutine(StartNewGameCoroutine(level.LevelDefinition, settings, level));
        }

        IEnumerator StartNewGameCoroutine(LevelDefinition levelDefinition, IMapSettings settings, Level.Level level = null)
        {
            // The Main scene and fresh controllers must be in place before gameController is read.
            yield return SwitchToMainSceneCoroutine();

            IGameController gameController = controllers.GameController;
            
            // Only a level that did not come from a string goes through storage. If storage lacks
            // it, it is subscribed to and downloaded through Steam, then fetched, before loading.
            if (level == null)
            {
                if (!controllers.StorageController.HasLevel(levelDefinition))
                {
                    string levelUuid = levelDefinition.Uuid;
                    
                    Task<bool> subscribeAndDownloadTask = controllers.SteamController.SubscribeAndDownload(levelUuid, progress => { });

                    // Wait until download is finished
                    var waitForDownload = new Utils.WaitUntilWithTimeout(() => subscribeAndDownloadTask.IsCompleted, 30);

                    // Each wait stops at its limit of 30 if the condition is still false. On a
                    // timeout or failure, the Loader scene stays up with its error shown and no
                    // game starts.
                    yield return waitForDownload; 
                    if (waitForDownload.TimedOut) {
                        Debug.LogError("Waiting for level " + levelUuid + " download timed out");
                        ShowLoadingError();
                        yield break;
                    }
                    // A faulted or cancelled task, or a false result, counts as a failed download.
                    if (subscribeAndDownloadTask.Status != TaskStatus.RanToCompletion || !subscribeAndDownloadTask.Result) {
                        Debug.LogError("Unable to download map " + levelUuid);
                        ShowLoadingError();
                        yield break;
                    }

                    ulong fileId;
                    // The uuid doubles as the numeric file id for the fetch check; a non-numeric
                    // uuid aborts.
                    if (!ulong.TryParse(levelUuid, out fileId))
                    {
                        ShowLoadingError();
                        yield break;
                    }

                    var waitForFetch = new Utils.WaitUntilWithTimeout(() => controllers.SteamStorageController.IsItemFetched(fileId), 30);
                    yield return waitForFetch; 
                    if (waitForFetch.TimedOut) {
                        Debug.LogError("Waiting for level " + levelUuid + " fetch timed out");
                        ShowLoadingError();
                        yield break;
                    }
                }

                // If the level is not found in the storage it records, DetermineStorage is called
                // on the definition before LoadLevel.
                if (!controllers.StorageController.HasLevel(levelDefinition.Storage, levelDefinition))
                {
                    controllers.StorageController.DetermineStorage(levelDefinition);
                }
                level = controllers.StorageController.LoadLevel(levelDefinition);
            }
            
            // After the game reports Loaded, the Loader scene is removed and assets no longer
            // referenced by the old scene are freed.
            yield return gameController.StartNewGameAsync(level, settings);
            
            yield return new WaitUntil(() => gameController.Loaded);
            
            yield return UnloadLoader();
            yield return Resources.UnloadUnusedAssets();
        }

        IEnumerator SwitchToMainSceneCoroutine()
        {
            // Music is reset and one frame passes before the Loader scene replaces every loaded
            // scene in single mode; objects marked DontDestroyOnLoad, such as this controller,
            // survive.
            SceneBeingSwitched();

            yield return null;
            yield return SceneManager.LoadSceneAsync("Loader");

            // Tweens are killed after the old scenes are gone. Main is then loaded additively
            // beside Loader, which stays until UnloadLoader.
            ClearTweens();
            
            yield return null;
            
            yield return LoadMainScene();

            yield return FindControllers();
        }

        /// <summary>
        /// Expects a LoaderController to exist; it is called while the Loader scene is still up.
        /// </summary>
        private void ShowLoadingError()
        {
            LoaderController loaderController = FindObjectOfType<LoaderController>();
            loaderController.ShowError();
        }

        /// <summary>
        /// Keeps the current scene and controllers; stations are cleared first so entries from the
        /// previous level do not remain in the repository.
        /// </summary>
        IEnumerator StartNewGameWithoutReloadingSceneCoroutine(LevelDefinition levelDefinition, IMapSettings settings)
        {
            yield return null;

            IGameController gameController = controllers.GameController;

            Ctx.Deps.StationRepository.Clear();
            Level.Level level = controllers.StorageController.LoadLevel(levelDefinition);
            yield return gameController.StartNewGameAsync(level, settings);

            while (!gameController.Loaded)
            {
                yield return null;
            }
            yield return null;
        }

        IEnumerator FindControllers()
        {
            // Reset to null first so the loop waits for the new scene's Controllers instead of
            // returning the old ones; it polls once per frame with no time limit.
            controllers = null;
            while (controllers == null)
            {
                controllers = FindObjectOfType<Controllers>();
                yield return null;
            }
        }

        public void LoadSavedGame(StorageController.SaveFile saveFile)
        {
            StartCoroutine(LoadSavedGameCoroutine(saveFile));
        }

        /// <summary>
        /// Same scene switch as for a new game; the progress callback is ignored.
        /// </summary>
        IEnumerator LoadSavedGameCoroutine(StorageController.SaveFile saveFile)
        {
            yield return SwitchToMainSceneCoroutine();

            IGameController gameController = controllers.GameController;
            yield return gameController.LoadGameAndWait(saveFile, s => { });
            
            yield return UnloadLoader();
            yield return Resources.UnloadUnusedAssets();
        }

        public void SwitchToMenuScene()
        {
            StartCoroutine(SwitchToMenuSceneCoroutine());
        }

        /// <summary>
        /// Loader is added before the current scene is unloaded, so a scene is always shown.
        /// ExitToMenu runs on whichever of the game and editor controllers exist, and yielding a
        /// null just waits a frame.
        /// </summary>
        IEnumerator SwitchToMenuSceneCoroutine()
        {
            SceneBeingSwitched();

            yield return null;

            yield return controllers.GameController?.ExitToMenu();
            yield return controllers.EditorController?.ExitToMenu();

            yield return SceneManager.LoadSceneAsync("Loader", LoadSceneMode.Additive);
            yield return SceneManager.UnloadSceneAsync(currentScene);
            
            MainControllerHolder.Reset();
            ClearTweens();

            currentScene = "Menu";
            // Loading Menu in single mode also removes the Loader scene, so no UnloadLoader
            // follows; the hover panel and controllers are then looked up again.
            yield return SceneManager.LoadSceneAsync("Menu");
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(currentScene));

            FindHoverPanel();
            yield return FindControllers();
            yield return Resources.UnloadUnusedAssets();
        }

        IEnumerator LoadMainScene()
        {
            // Set before loading so the next menu or editor switch unloads Main.
            currentScene = "Main";
            AsyncOperation loadSceneAsync = SceneManager.LoadSceneAsync(currentScene, LoadSceneMode.Additive);
            while (!loadSceneAsync.isDone) {
                yield return null;
            }
        }

        /// <summary>
        /// Both arguments default to null and are passed unchanged to the editor controller.
        /// </summary>
        public void EditLevel(LevelDefinition levelDefinition = null, IMapSettings startSettings = null)
        {
            StartCoroutine(EditLevelCoroutine(levelDefinition, startSettings));
        }

        IEnumerator EditLevelCoroutine(LevelDefinition levelDefinition, IMapSettings startSettings)
        {
            SceneBeingSwitched();

            yield return null;

            // Same order as the menu switch: Loader goes on top, the old scene is unloaded,
            // holders are reset and tweens killed, then Editor is loaded additively and made
            // active.
            yield return SceneManager.LoadSceneAsync("Loader", LoadSceneMode.Additive);

            if (currentScene != null)
            {
                yield return SceneManager.UnloadSceneAsync(currentScene);
            }
            
            MainControllerHolder.Reset();
            ClearTweens();

            currentScene = "Editor";
            yield return SceneManager.LoadSceneAsync("Editor", LoadSceneMode.Additive);
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(currentScene));

            yield return FindControllers();

            Game.LevelEditor.EditorController editorController = controllers.EditorController;
            // Waits for the editor's own coroutine and then for its Loaded flag before removing
            // Loader.
            yield return editorController.EditLevel(levelDefinition, startSettings);
            while (!editorController.Loaded)
            {
                yield return null;
            }

            yield return UnloadLoader();
        }

        IEnumerator UnloadLoader()
        {
            // Polls the unload each frame until it is done.
            AsyncOperation unloadSceneAsync = SceneManager.UnloadSceneAsync("Loader");
            while (!unloadSceneAsync.isDone) {
                yield return null;
            }
        }
        
        /// <summary>
        /// A limit of 0, or vsync on, uses the display refresh rate: with a limit of 0 on a 144 Hz
        /// display, targetFrameRate becomes 144. A vSyncCount of 1 syncs to every refresh, and 0
        /// turns vsync off.
        /// </summary>
        public void SetFpsLimit(int fpsLimit, bool isVsync)
        {
            if (fpsLimit == 0 || isVsync)
            {
                fpsLimit = Screen.currentResolution.refreshRate;
            }
            Application.targetFrameRate = fpsLimit;
            QualitySettings.vSyncCount = isVsync ? 1 : 0;
        }
        
        private void SceneBeingSwitched()
        {
            // MusicController may not exist; the intensity override is cleared and intensity set
            // to 0 before every switch.
            MusicController.Instance?.ClearIntensityOverride();
            MusicController.Instance?.SetIntensity(0);
        }

        private void ClearTweens()
        {
            // KillAll(false) returns the number of tweens killed, which is logged; the tween cache
            // is then emptied.
            Debug.Log("Killing tweens: " + DG.Tweening.DOTween.KillAll(false));
            DG.Tweening.DOTween.ClearCachedTweens();
        }
        
    }
}
