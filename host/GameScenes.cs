using System.Collections.Generic;
using FMODUnity;
using Game;
using Game.Music;
using Game.Context;
using Game.Level;
using Game.Steam;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using static Host.SceneKit;

namespace Host
{
    /// <summary>
    /// The game's scenes, composed in code from the classes that each scene's code looks up.
    /// </summary>
    public static partial class GameScenes
    {
        public const string Boot = "Boot";

        private static readonly string[] MusicTracks = { "Recollection", "Brittle Omens", "By Passage", "From Wanderlust to Dawn", "Lower Locus" };

        /// <summary>
        /// The project's own layers (its settings), after the engine's built-in ones.
        /// </summary>
        private static readonly string[] ProjectLayers = { "ActiveBoardElement", "Sensors", "Tracks", "TunnelPortals", "Signals", "Sinks", "BuildGrid", "Placeable" };

        public static void Register()
        {
            for (int i = 0; i < ProjectLayers.Length; i++)
            {
                LayerMask.SetLayerName(8 + i, ProjectLayers[i]);
            }
            // The project's script execution order: the research tree opens its first tab through
            // its content panel once that has found its tabs.
            EngineLoop.ExecutionOrder[typeof(Game.Hud.Menu.ResearchPanel)] = 1;
            foreach ((string name, System.Action build) in new (string, System.Action)[]
            {
                (Boot, BuildBoot), ("Menu", BuildMenu), ("Loader", BuildLoader), ("Main", BuildMain), ("Editor", BuildEditor)
            })
            {
                SceneManager.StandInRegisterScene(name, () =>
                {
                    FirstSlot();
                    build();
                    InputFields();
                    UiLayer();
                });
            }
        }

        /// <summary>
        /// The locales the game ships, English first (their strings are their keys: no tables are
        /// shipped).
        /// </summary>
        private static readonly string[] Locales = { "en", "zh-Hans", "fr", "jp-JP", "de" };

        /// <summary>
        /// Loads the project's localization settings, whose startup selector picks the locale that
        /// the options stored in the player prefs, then the first scene.
        /// </summary>
        public static void Start()
        {
            var localization = ScriptableObject.CreateInstance<LocalizationSettings>();
            foreach (string code in Locales)
            {
                localization.GetAvailableLocales().Locales.Add(Locale.CreateLocale(code));
            }
            localization.GetStartupLocaleSelectors().Add(new PlayerPrefLocaleSelector { PlayerPreferenceKey = "Options.Language" });
            LocalizationSettings.Instance = localization;
            SceneManager.LoadScene(Boot);
        }

        private static void BuildBoot()
        {
            GameObject controllers = Object("Controllers");
            Add<Controllers>(controllers);
            Add<AnalyticsController>("AnalyticsController", controllers.transform);
            Add<StorageController>("StorageController", controllers.transform);
            Add<EventManager>("EventManager", controllers.transform);
            var localization = Add<LocalizationController>("LocalizationController", controllers.transform);
            localization.UiTable = UiTable;
            localization.TutorialTable = "Tutorial";
            Add<SteamController>("SteamController", controllers.transform);
            var music = Add<MusicController>("MusicController");
            music.AvailableTracks = new List<MusicTrack>();
            foreach (string trackName in MusicTracks)
            {
                var track = Add<MusicTrack>(trackName, music.transform);
                track.TrackName = trackName;
                track.FmodTrackDefinition = EventReference.Find("event:/Music/" + trackName);
                music.AvailableTracks.Add(track);
            }

            var sceneController = Add<SceneController>("SceneController");
            var mods = Add<ModController>("ModController", sceneController.transform);
            mods.enabled = false;
            sceneController.ModController = mods;
        }
    }
}
