using System.Collections.Generic;
using FMODUnity;
using Game;
using Game.Music;
using Game.Context;
using Game.Level;
using Game.Steam;
using UnityEngine;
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
            foreach ((string name, System.Action build) in new (string, System.Action)[]
            {
                (Boot, BuildBoot), ("Menu", BuildMenu), ("Loader", BuildLoader), ("Main", BuildMain), ("Editor", BuildEditor)
            })
            {
                SceneManager.StandInRegisterScene(name, () =>
                {
                    FirstSlot();
                    build();
                });
            }
        }

        public static void Start() => SceneManager.LoadScene(Boot);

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
