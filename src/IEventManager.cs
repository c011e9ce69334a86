/*
 * Declares the game's event hub, which offers two ways to publish and subscribe. String-named
 * events are keyed by the names the get-only properties return. They are subscribed with
 * StartListening and raised with TriggerEvent, passing loosely typed object[] arguments. Typed
 * events pair each C# event with a Trigger method and use the nested delegate types for their
 * signatures, so subscribers get checked parameters. Listeners can be flagged transient when they
 * subscribe, and ClearTransient is the related call.
 */
using System.Collections.Generic;
using Game.Automation;
using Game.Railroad;
using Game.Train;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

// Add events and appropriate functions here.
public interface IEventManager
{
    /// <summary>
    /// The delegates are nested in the interface, so outside code refers to them as IEventManager
    /// followed by the delegate name. The first three take no arguments and back the empty-action
    /// events.
    /// </summary>
    public delegate void EmptyPrimaryActionHandler();
    public delegate void EmptySecondaryActionHandler();
    public delegate void EmptyMiddleActionHandler();
    /// <summary>
    /// The float is the distance passed to TriggerCameraMovedAction or TriggerCameraZoomed.
    /// </summary>
    public delegate void CameraMovedHandler(float distance);
    public delegate void CameraZoomedHandler(float distance);
    public delegate void BoardClearedActionHandler();
    public delegate void CloseAllPanelsActionHandler();
    /// <summary>
    /// Handlers from here on carry the object the event concerns, such as a contract, level, task
    /// or train, as a typed parameter.
    /// </summary>
    public delegate void ContractConditionsAcceptedHandler(Game.Contract.Contract contract);
    public delegate void BeforeLevelStartedHandler(Game.Level.Level level);
    /// <summary>
    /// EditorStarted passes a LevelDefinition, while BeforeLevelStarted passes a Level.
    /// </summary>
    public delegate void EditorStartedHandler(Game.Level.LevelDefinition levelDefinition);
    public delegate void TaskStartedHandler(Game.Tasks.Task task);
    public delegate void TaskFulfilledHandler(Game.Tasks.Task task);
    public delegate void ChapterFinishedHandler(Game.Story.Chapter chapter);
    public delegate void InterlockingChangedHandler();
    public delegate void TrainWaitingHandler(Game.Train.Train train);
    /// <summary>
    /// Gets the train, the stop-reason set from before the change and a flag, all as passed to
    /// TriggerTrainStopReasonsChanged.
    /// </summary>
    public delegate void TrainStopReasonsChangedHandler(
        Game.Train.Train train, ISet<Game.Train.StopReason> oldStopReasons, bool sameSignalAsBefore);
    /// <summary>
    /// Gets the train and the StationVisit that the schedule change concerns.
    /// </summary>
    public delegate void TrainScheduleChangedHandler(Game.Train.Train train, Game.Schedule.StationVisit stationVisit);
    public delegate void TrainNotMovingReassuredHandler(Game.Train.Train train);
    public delegate void TrainAddedHandler(Game.Train.Train train);
    public delegate void TimeCycleFinishedHandler();
    public delegate void CycleReportReadyHandler();
    /// <summary>
    /// Start and stop both pass the Narration, so handlers can match the pair.
    /// </summary>
    public delegate void NarrationStartedHandler(Game.Narrations.Narration narration);
    public delegate void NarrationStoppedHandler(Game.Narrations.Narration narration);
    public delegate void TimetableStopChangedHandler();
    public delegate void InventoryCountChangedHandler();
    public delegate void InventoryPresenceChangedHandler();
    public delegate void ColorPreferenceChangedHandler();
    public delegate void SelectStartedHandler(SelectObject selectObject);
    public delegate void LocalizationChangedHandler();
    public delegate void StartingResearchStateChangedHandler();
    public delegate void EditorGameModeChangedHandler();
    public delegate void InterfaceConfigurationChangedHandler();
    public delegate void SemaphoreBuiltHandler(Semaphore semaphore);
    public delegate void CoachYardBuiltHandler(Game.CoachYard coachYard);
    public delegate void TunnelBuiltHandler(Tunnel tunnel);
    public delegate void PlatformBoughtHandler(Track platform);
    public delegate void ManuallyAcceptedTrainInStationHandler(Game.Train.Train train);
    public delegate void WaveStartedHandler();
    public delegate void WaveBenchmarkOverrideSetHandler();
    /// <summary>
    /// Called with the wave ordinal and whether the wave failed, exactly as given to
    /// TriggerWaveFinished.
    /// </summary>
    public delegate void WaveFinishedHandler(int waveOrdinal, bool wasFailed);
    /// <summary>
    /// Gets the chosen speed index and its real multiplier, both as ints.
    /// </summary>
    public delegate void TimeSpeedChangedHandler(int index, int realMultiplier);
    public delegate void ResearchCompletedHandler(Game.ResearchController.ResearchItem researchItem);
    public delegate void SettingsChangedHandler();
    public delegate void LodChangedHandler(int newLevel);
    /// <summary>
    /// Gets the connection along with its previous and new speed, so handlers can compare the two.
    /// </summary>
    public delegate void TrackSpeedChangedHandler(Connection connection, int oldSpeed, int newSpeed);
    public delegate void RejectContractConfirmationShownHandler(Game.Contract.Contract contract);
    /// <summary>
    /// Gets both trains as name strings rather than Train objects.
    /// </summary>
    public delegate void TrainCrashedHandler(string firstTrainName, string secondTrainName);
    public delegate void OfferedContractsPanelShownHandler();
    public delegate void StationLimitReachedHandler();
    /// <summary>
    /// Both illustration handlers get the same kind of id string, one at the end and one at the
    /// start.
    /// </summary>
    public delegate void TriggerIllustrationEndedHandler(string id);
    public delegate void TriggerIllustrationStartedHandler(string id);
    public delegate void AutoblockBoughtHandler(AutoBlock autoBlock);
    public delegate void StationColorChangedHandler();
    /// <summary>
    /// Gets the Unity Localization Locale, whereas LocalizationChangedHandler above takes no
    /// arguments.
    /// </summary>
    public delegate void LanguageSwitchedHandler(Locale locale);

    // input
    public string NodeClicked { get; }
    /// <summary>
    /// Each string property here is an event name for StartListening, StopListening and
    /// TriggerEvent. Because the properties are get-only, the implementer fixes the actual strings.
    /// </summary>
    public string NodeRightClicked { get; }
    
    public string StationClicked { get; }
    public string StationVisitLogged { get; }
    public string StationDetailShown { get; }
    public string StationRemoved { get; }
    public string PlatformRemoved { get; }
    public string SwitchedToBuildMode { get; }
    public string TrackBuilt { get; }
    public string TrackAccessoryBuilt { get; }
    public string TrackAccessoryDetailShown { get; }
    /// issuer GameObject Town
    public string TrainSpawned { get; }
    public string TrainDirectionChanged { get; }
    public string TrainDetached { get; }
    public string TrainAttached { get; }
    /// issuer GameObject Train
    public string TrainDisposed { get; }
    /// issuer GameObject Train
    public string TrainStopped { get; }
    public string TrainStoppedAtSemaphore { get; }
    public string TrainPassedPoint { get; }
    public string TrainScheduleFinished { get; }
    /// <summary>1st param: LinkedList&lt;Connection&gt; - path that will be used for run through
    /// </summary>
    public string RunThrough { get; }
    public string OccupiedSegmentEntered { get; }
    public string TrainDetailShown { get; }
    public string NewContractGenerated { get; }
    public string ContractAccepted { get; }
    public string OfferedContractShown { get; }
    public string ContractTrialRun { get; }
    public string ContractsLimitReached { get; }
    public string ContractRejected { get; }
    public string PathCreated { get; }
    public string PathNotCreated { get; }
    public string PathDeleted { get; }
    public string RoutingExited { get; }
    public string ShortShunting { get; }
    public string LevelStarted { get; }
    /// <summary>
    /// Level start, completion and failure are string events, whereas BeforeLevelStarted is a typed
    /// one.
    /// </summary>
    public string LevelCompleted { get; }
    public string LevelFailed { get; }
    public string LevelAdded { get; }
    public string MapDeleted { get; }
    public string SaveDeleted { get; }
    public string LevelListUpdated { get; }
    public string PrimaryExperiencePointAwarded { get; }
    /// issuer GameObject SelectObject that is being selected
    public string SelectObjectSelecting { get; }
    /// issuer GameObject SelectObject that was selected
    public string SelectObjectSelected { get; }
    public string NotificationShown { get; }
    public string UiHighlighted { get; }
    public string BuildPlaceableItemSelected { get; }
    /// <summary>
    /// The listener receives the args array given to TriggerEvent for that name. Nothing in the
    /// signature fixes the array's length or element types, so listeners cast each element.
    /// transient defaults to false.
    /// </summary>
    public void StartListening(string eventName, UnityAction<object[]> listener, bool transient = false);
    public void StopListening(string eventName, UnityAction<object[]> listener);
    /// <summary>
    /// params lets callers list arguments directly; with none, args is an empty array.
    /// </summary>
    public void TriggerEvent(string eventName, params object[] args);
    /// <summary>
    /// Each typed event below is paired with a Trigger method. Outside code may only add or remove
    /// handlers on a C# event, so publishers raise it through that method.
    /// </summary>
    public event ContractConditionsAcceptedHandler ContractConditionsAccepted;
    public void TriggerContractConditionsAccepted(Game.Contract.Contract contract);
    public event BeforeLevelStartedHandler BeforeLevelStarted;
    public void TriggerBeforeLevelStarted(Game.Level.Level level);
    public event EditorStartedHandler EditorStarted;
    public void TriggerEditorStarted(Game.Level.LevelDefinition levelDefinition);
    public event TaskStartedHandler TaskStarted;
    public void TriggerTaskStarted(Game.Tasks.Task task);
    public event TaskFulfilledHandler TaskFulfilled;
    public void TriggerTaskFulfilled(Game.Tasks.Task task);
    public event ChapterFinishedHandler ChapterFinished;
    /// <summary>
    /// This trigger's name ends in Handler, unlike its siblings.
    /// </summary>
    public void TriggerChapterFinishedHandler(Game.Story.Chapter chapter);
    public event InterlockingChangedHandler InterlockingChanged;
    public void TriggerInterlockingChanged();
    // All InputActions can fire an EmptyProvider events, that is if the input
    // is not performed on any targets.
    public event EmptyPrimaryActionHandler EmptyPrimaryAction;
    public void TriggerEmptyPrimaryAction();
    public event EmptySecondaryActionHandler EmptySecondaryAction;
    public void TriggerEmptySecondaryAction();
    public event EmptyMiddleActionHandler EmptyMiddleAction;
    public void TriggerEmptyMiddleAction();
    public event CameraMovedHandler CameraMovedAction;
    public void TriggerCameraMovedAction(float distance);
    /// <summary>
    /// Event names and their triggers do not always match; for example, CameraZoomedAction is
    /// raised by TriggerCameraZoomed and BoardCleared by TriggerBoardClearedAction.
    /// </summary>
    public event CameraZoomedHandler CameraZoomedAction;
    public void TriggerCameraZoomed(float distance);
    public event BoardClearedActionHandler BoardCleared;
    public void TriggerBoardClearedAction();
    public event CloseAllPanelsActionHandler CloseAllPanels;
    public void TriggerCloseAllPanelsAction();
    public event TrainWaitingHandler TrainWaiting;
    public void TriggerTrainWaiting(Game.Train.Train train);
    public event TrainStopReasonsChangedHandler TrainStopReasonsChanged;
    /// <summary>
    /// Parameter order matches TrainStopReasonsChangedHandler, so an implementation can forward its
    /// arguments unchanged.
    /// </summary>
    public void TriggerTrainStopReasonsChanged(
        Game.Train.Train train, ISet<Game.Train.StopReason> oldStopReason, bool sameSignalAsBefore);
    public event TrainScheduleChangedHandler TrainScheduleChanged;
    public void TriggerTrainScheduleChanged(Game.Train.Train train, Game.Schedule.StationVisit stationVisit);
    public event TrainNotMovingReassuredHandler TrainNotMovingReassured;
    public void TriggerTrainNotMovingReassured(Game.Train.Train train);
    public event TrainAddedHandler TrainAdded;

    public void TriggerTrainAdded(Game.Train.Train train);
    public event TimeCycleFinishedHandler TimeCycleFinished;
    public void TriggerTimeCycleFinished();
    public event CycleReportReadyHandler CycleReportReady;
    public void TriggerCycleReportReady();
    public event NarrationStartedHandler NarrationStarted;
    public void TriggerNarrationStarted(Game.Narrations.Narration narration);
    public event NarrationStoppedHandler NarrationStopped;
    public void TriggerNarrationStopped(Game.Narrations.Narration narration);
    public event TimetableStopChangedHandler TimetableStopChanged;
    public void TriggerTimetableStopChanged();
    /// <summary>
    /// Count and presence changes are separate events, both without arguments, so handlers get no
    /// data with them.
    /// </summary>
    public event InventoryCountChangedHandler InventoryCountChanged;
    public void TriggerInventoryCountChanged();
    public event InventoryPresenceChangedHandler InventoryPresenceChanged;
    public void TriggerInventoryPresenceChanged();
    public event ColorPreferenceChangedHandler ColorPreferenceChanged;
    public void TriggerColorPreferenceChanged();
    public event SelectStartedHandler SelectStarted;
    public void TriggerSelectStarted(SelectObject selectObject);
    public event LocalizationChangedHandler LocalizationChanged;
    public void TriggerLocalizationChanged();
    public event StartingResearchStateChangedHandler StartingResearchStateChanged;
    public void TriggerStartingResearchStateChanged();
    public event EditorGameModeChangedHandler EditorGameModeChanged;
    public void TriggerEditorGameModeChanged();
    public event InterfaceConfigurationChangedHandler InterfaceConfigurationChanged;
    public void TriggerInterfaceConfigurationChanged();
    /// <summary>
    /// Takes no arguments and sits among the typed events, apart from StartListening, which owns
    /// the transient flag.
    /// </summary>
    public void ClearTransient();
    public event SemaphoreBuiltHandler SemaphoreBuilt;
    /// <summary>
    /// Some triggers carry an On prefix, as here and for PlatformBought and AutoblockBought, while
    /// the event names do not.
    /// </summary>
    public void TriggerOnSemaphoreBuilt(Semaphore semaphore);
    public event CoachYardBuiltHandler CoachYardBuilt;
    public void TriggerCoachYardBuilt(Game.CoachYard coachYard);
    public event TunnelBuiltHandler TunnelBuilt;
    public void TriggerTunnelBuilt(Tunnel tunnel);
    public event PlatformBoughtHandler PlatformBought;
    public void TriggerOnPlatformBought(Track platform);
    public event ManuallyAcceptedTrainInStationHandler ManuallyAcceptedTrainInStation;
    public void TriggerManuallyAcceptedTrainInStation(Game.Train.Train train);
    /// <summary>
    /// Here it is the reverse: the events OnWaveStarted and OnWaveFinished carry the prefix and
    /// their triggers do not.
    /// </summary>
    public event WaveStartedHandler OnWaveStarted;
    public void TriggerWaveStarted();
    /// <summary>
    /// Takes no arguments, so handlers receive no override value through it.
    /// </summary>
    public event WaveBenchmarkOverrideSetHandler WaveBenchmarkOverrideSet;
    public void TriggerWaveBenchmarkOverrideSet();
    public event WaveFinishedHandler OnWaveFinished;
    public void TriggerWaveFinished(int waveOrdinal, bool wasFailed);
    public event TimeSpeedChangedHandler TimeSpeedChanged;
    public void TriggerTimeSpeedChanged(int index, int realMultiplier);
    public event ResearchCompletedHandler ResearchCompleted;
    public void TriggerResearchCompleted(Game.ResearchController.ResearchItem researchItem);
    /// <summary>
    /// No arguments, so handlers get no detail about which setting changed.
    /// </summary>
    public event SettingsChangedHandler SettingsChanged;
    public void TriggerSettingsChanged();
    public event LodChangedHandler LodChanged;
    public void TriggerLodChanged(int newLevel);
    public event TrackSpeedChangedHandler TrackSpeedChanged;
    public void TriggerTrackSpeedChanged(Connection connection, int oldSpeed, int newSpeed);
    /// <summary>
    /// Carries the contract the confirmation concerns, unlike OfferedContractsPanelShown, which
    /// carries nothing.
    /// </summary>
    public event RejectContractConfirmationShownHandler RejectContractConfirmationShown;
    public void TriggerRejectContractConfirmationShown(Game.Contract.Contract contract);
    public event TrainCrashedHandler TrainCrashed;
    public void TriggerTrainCrashed(string firstTrainName, string secondTrainName);
    public event OfferedContractsPanelShownHandler OfferedContractsPanelShown;
    public void TriggerOfferedContractsPanelShown();
    public event StationLimitReachedHandler StationLimitReached;
    public void TriggerStationLimitReached();
    /// <summary>
    /// IllustrationEnded and IllustrationStarted use delegate types whose names begin with Trigger,
    /// the same as their raising methods.
    /// </summary>
    public event TriggerIllustrationEndedHandler IllustrationEnded;
    public void TriggerIllustrationEnded(string id);
    public event TriggerIllustrationStartedHandler IllustrationStarted;
    public void TriggerIllustrationStarted(string id);
    public event AutoblockBoughtHandler AutoblockBought;
    public void TriggerOnAutoblockBought(AutoBlock autoBlock);
    public event StationColorChangedHandler StationColorChanged;
    public void TriggerStationColorChanged();
    public event LanguageSwitchedHandler LanguageSwitched;
    public void TriggerLanguageSwitched(Locale locale);

}


/// <summary>
/// Lives in the global namespace next to IEventManager and has one member.
/// </summary>
public enum PrefsEnum
{
    AlphaEmailEntered
}
