/*
 * Gathers read-only access to the controllers, repositories, UI panels, camera and current mode in
 * one interface. Most members are interfaces. SceneController, MenuController, EditorController,
 * DetailPanel, GameButtons, InputActions, AnalyticsController, Colors and GameGrid are concrete
 * types, though, so replacing any of those implementations means changing this contract and every
 * implementer.
 */
using Game.Hud;
using Game.Achievements;
using Game.Building;
using Game.Context;
using Game.Level;
using Game.Narrations;
using Game.Board;
using Game.LevelEditor;
using Game.Placeables;
using Game.Railroad;
using Game.Schedule;
using Game.Story;
using InputControl;
using Game.Hud.Detail;
using Game.Hud.Menu;
using Game.Hud.Notification;
using Game.Score;
using Game.Steam;
using Game.LevelStorage;
using UnityEngine;
using Utils;

namespace Game.Context
{
    /// <summary>
    /// Use this interface to decouple usage of controllers from their specific implementation (by the application context)
    /// </summary>
    public interface IControllers
    {
        SceneController SceneController { get; }
        IGameController GameController { get; }
        MenuController MenuController { get; }
        ISteamController SteamController { get; }
        
        ISteamUGCStorageController SteamStorageController { get; }
        ILocalizationController LocalizationController { get; }
        IPlaceableController PlaceableController { get; }
        IStorageController StorageController { get; }
        IModController ModController { get; }
        /// <summary>
        /// In-level controllers sit behind a second interface, IGameControllers. It repeats some
        /// entries such as GameGrid, DetailPanel, Timetable and InputController, but exposes the
        /// concrete LocalizationController where this interface exposes ILocalizationController.
        /// </summary>
        IGameControllers GameControllers { get; }
        EditorController EditorController { get; }
        INotificationController NotificationController { get; }
        INarrationController NarrationController { get; }
        IInventoryController InventoryController { get; }
        IResearchController ResearchController { get; }
        IInterfaceController InterfaceController { get; }
        IAchievementController AchievementController { get; }
        Camera MainCamera { get; }
        IScreenshotController ScreenshotController { get; }
        IInputController InputController { get; }
        Colors Colors { get; }
        /// <summary>
        /// Written fully qualified because Game.Board.Build is not imported in this file.
        /// </summary>
        Game.Board.Build.GameGrid GameGrid { get; }
        ILevelController LevelController { get; }
        ICameraController CameraController { get; }
        ISocialLinks SocialLinks { get; }
        INodeRepository NodeRepository { get; }
        IStationRepository StationRepository { get; }
        ITrainRepository TrainRepository { get; }
        Game.Building.IBuildingItemRepository BuildingItemRepository { get; }
        ITimetable Timetable { get; }
        IGameBoard GameBoard { get; }
        IEventManager EventManager { get; }
        DetailPanel DetailPanel { get; }
        GameButtons GameButtons { get; }
        InputActions InputActions { get; }
        IHighlightController HighlightController { get; }
        IStoryController StoryController { get; }
        IOverlayController OverlayController { get; }
        IIllustrationController IllustrationController { get; }
        AnalyticsController AnalyticsController { get; }
        IMusicController MusicController { get; }
        IWavesScore WavesScore { get; }
        /// <summary>
        /// Reports one of Play, Editor or Menu.
        /// </summary>
        GameMode CurrentMode { get; }
    }
    
}
