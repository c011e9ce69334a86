/*
 * Central event hub with two separate dispatch paths. Typed C# events declared with IEventManager
 * delegate types are raised straight from their matching Trigger methods, and the null-conditional
 * call skips events that have no subscribers. String-named events go through eventDictionary:
 * StartListening registers a listener under a name, creating its MyUnityEvent on first use, and
 * TriggerEvent starts a coroutine that waits a frame before invoking whatever listeners that name
 * holds at that moment. Listeners registered as transient are also recorded in transientListeners
 * so ClearTransient can detach them in one call; the typed path shares none of this state.
 */
using System;
using Extensions;
using System.Collections;
using System.Collections.Generic;
using Game;
using Game.Automation;
using Game.Board;
using Game.Contract;
using Game.Level;
using Game.Schedule;
using Game.Story;
using Game.Narrations;
using Game.Railroad;
using Game.Train;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

/// <summary>
/// Being a MonoBehaviour is what lets TriggerEvent defer string-named dispatch with StartCoroutine,
/// so those coroutines run on this component.
/// </summary>
public class EventManager : MonoBehaviour, IEventManager
{
    /// <summary>
    /// Names for the string-keyed path; only the returned values matter as eventDictionary keys,
    /// and the default string comparer is case-sensitive, so "TrackBuilt" and "trackBuilt" would be
    /// separate events. Listeners and triggers must use the same property or value.
    /// </summary>
    public string NodeClicked => "nodeClicked";
    public string NodeRightClicked => "nodeRightClicked";
    public string StationClicked => "stationClicked";
    public string StationVisitLogged => "stationVisitLogged";
    public string StationDetailShown => "stationDetailShown";
    public string StationRemoved => "stationRemoved";
    public string PlatformRemoved => "platformRemoved";
    public string SwitchedToBuildMode => "SwitchedToBuildMode";

    public string TrackBuilt => "TrackBuilt";
    public string TrackAccessoryBuilt => "TrackAccessoryBuilt";
    public string TrackAccessoryDetailShown => "TrackAccessoryDetailShown";
    public string TrainSpawned => "trainSpawned";
    public string TrainDirectionChanged => "trainDirectionChanged";
    public string TrainDetached => "trainDetached";
    public string TrainAttached => "trainAttached";
    public string TrainDisposed => "trainDisposed";
    public string TrainStopped => "trainStopped";
    public string TrainStoppedAtSemaphore => "trainStoppedAtSemaphore";
    public string TrainPassedPoint => "trainPassedPoint";
    /// <summary>
    /// The value differs from the property name: code matching on the raw string must use
    /// "trainAtTerminus".
    /// </summary>
    public string TrainScheduleFinished => "trainAtTerminus";
    public string RunThrough => "RunThrough";
    public string OccupiedSegmentEntered => "OccupiedSegmentEntered";
    public string TrainDetailShown => "trainDetailShown";
    public string NewContractGenerated => "newContractGenerated";
    public string ContractAccepted => "contractAccepted";
    public string OfferedContractShown => "offeredContractShown";
    public string ContractTrialRun => "contractTrialRun";
    public string ContractsLimitReached => "ContractsLimitReached";
    public string ContractRejected => "ContractRejected";
    public string PathCreated => "pathCreated";
    public string PathNotCreated => "pathNotCreated";
    public string PathDeleted => "pathDeleted";
    public string RoutingExited => "routingDisabled";
    /// <summary>
    /// The value is "routingDisabled", not the property name; code passing raw strings has to use
    /// the value.
    /// </summary>
    public string ShortShunting => "shortShunting";
    public string LevelStarted => "LevelStarted";
    public string LevelCompleted => "LevelCompleted";
    public string LevelFailed => "LevelFailed";
    public string LevelAdded => "LevelAdded";
    public string MapDeleted => "MapDeleted";
    public string SaveDeleted => "SaveDeleted";
    public string LevelListUpdated => "LevelListUpdated";
    public string PrimaryExperiencePointAwarded => "PrimaryExperiencePointAwarded";

    /// <summary>
    /// Holds one MyUnityEvent per name, created the first time StartListening sees that name.
    /// Nothing here removes entries, so a name keeps its event object after its last listener
    /// stops, and TriggerEvents skips names never registered.
    /// </summary>
    private Dictionary<string, MyUnityEvent> eventDictionary = new Dictionary<string, MyUnityEvent>();
    /// <summary>
    /// Transient listeners are stored by delegate alone, not per event name. The HashSet keeps one
    /// copy of each delegate, and equality follows delegate rules, so the same method on the same
    /// target matches while a freshly created lambda does not.
    /// </summary>
    private HashSet<UnityAction<object[]>> transientListeners = new HashSet<UnityAction<object[]>>();
    /// <summary>
    /// Further names in the same key space as those above; a new value must not repeat an existing
    /// one, or the two events would share one listener list.
    /// </summary>
    public string ResearchComplete => "ResearchComplete";
    public string SelectObjectSelecting => "SelectObjectSelecting";
    public string SelectObjectSelected => "SelectObjectSelected";
    public string NotificationShown => "NotificationShown";
    public string UiHighlighted => "UiHighlighted";
    public string BuildPlaceableItemSelected => "BuildPlaceableItemSelected";

    /// <summary>
    /// Typed events like this bypass eventDictionary: subscribers attach with += using the
    /// IEventManager delegate type, and ClearTransient never detaches them, so subscribers must
    /// remove themselves with -=. The Trigger method raises the event directly rather than through
    /// a coroutine.
    /// </summary>
    public event IEventManager.ContractConditionsAcceptedHandler ContractConditionsAccepted;

    public void TriggerContractConditionsAccepted(Contract contract)
    {
        ContractConditionsAccepted?.SafeInvoke(contract);
    }

    public event IEventManager.BeforeLevelStartedHandler BeforeLevelStarted;

    public void TriggerBeforeLevelStarted(Level level)
    {
        BeforeLevelStarted?.SafeInvoke(level);
    }

    public event IEventManager.EditorStartedHandler EditorStarted;

    public void TriggerEditorStarted(LevelDefinition levelDefinition)
    {
        EditorStarted?.SafeInvoke(levelDefinition);
    }

    public event IEventManager.TaskStartedHandler TaskStarted;

    public void TriggerTaskStarted(Game.Tasks.Task task)
    {
        TaskStarted?.SafeInvoke(task);
    }

    public event IEventManager.TaskFulfilledHandler TaskFulfilled;

    public void TriggerTaskFulfilled(Game.Tasks.Task task)
    {
        TaskFulfilled?.SafeInvoke(task);
    }

    public event IEventManager.ChapterFinishedHandler ChapterFinished;

    public void TriggerChapterFinishedHandler(Chapter chapter)
    {
        ChapterFinished?.SafeInvoke(chapter);
    }

    public event IEventManager.InterlockingChangedHandler InterlockingChanged;

    public void TriggerInterlockingChanged()
    {
        InterlockingChanged?.SafeInvoke();
    }

    public event IEventManager.EmptyPrimaryActionHandler EmptyPrimaryAction;

    public void TriggerEmptyPrimaryAction()
    {
        EmptyPrimaryAction?.SafeInvoke();
    }

    public event IEventManager.EmptySecondaryActionHandler EmptySecondaryAction;

    public void TriggerEmptySecondaryAction()
    {
        EmptySecondaryAction?.SafeInvoke();
    }

    public event IEventManager.EmptyMiddleActionHandler EmptyMiddleAction;

    public void TriggerEmptyMiddleAction()
    {
        EmptyMiddleAction?.SafeInvoke();
    }

    public event IEventManager.CameraMovedHandler CameraMovedAction;

    public void TriggerCameraMovedAction(float distance)
    {
        CameraMovedAction?.SafeInvoke(distance);
    }

    public event IEventManager.CameraZoomedHandler CameraZoomedAction;

    public void TriggerCameraZoomed(float distance)
    {
        CameraZoomedAction?.SafeInvoke(distance);
    }

    public event IEventManager.BoardClearedActionHandler BoardCleared;

    public void TriggerBoardClearedAction()
    {
        BoardCleared?.SafeInvoke();
    }

    public event IEventManager.CloseAllPanelsActionHandler CloseAllPanels;

    public void TriggerCloseAllPanelsAction()
    {
        CloseAllPanels?.SafeInvoke();
    }

    /// <summary>
    /// The events in this group have no adjacent Trigger method; their Trigger methods are placed
    /// after ClearTransient.
    /// </summary>
    public event IEventManager.TrainWaitingHandler TrainWaiting;
    public event IEventManager.TrainStopReasonsChangedHandler TrainStopReasonsChanged;
    public event IEventManager.TrainScheduleChangedHandler TrainScheduleChanged;
    public event IEventManager.TrainNotMovingReassuredHandler TrainNotMovingReassured;
    public event IEventManager.TrainAddedHandler TrainAdded;
    public event IEventManager.TimeCycleFinishedHandler TimeCycleFinished;
    public event IEventManager.CycleReportReadyHandler CycleReportReady;

    public event IEventManager.NarrationStartedHandler NarrationStarted;
    public event IEventManager.NarrationStoppedHandler NarrationStopped;

    public event IEventManager.TimetableStopChangedHandler TimetableStopChanged;

    public event IEventManager.InventoryCountChangedHandler InventoryCountChanged;

    public event IEventManager.InventoryPresenceChangedHandler InventoryPresenceChanged;

    public event IEventManager.ColorPreferenceChangedHandler ColorPreferenceChanged;

    public event IEventManager.SelectStartedHandler SelectStarted;
    public event IEventManager.ManuallyAcceptedTrainInStationHandler ManuallyAcceptedTrainInStation;
    public event IEventManager.PlatformBoughtHandler PlatformBought;
    public event IEventManager.SemaphoreBuiltHandler SemaphoreBuilt;
    public event IEventManager.CoachYardBuiltHandler CoachYardBuilt;
    public event IEventManager.TunnelBuiltHandler TunnelBuilt;

    public event IEventManager.LocalizationChangedHandler LocalizationChanged;

    public event IEventManager.StartingResearchStateChangedHandler StartingResearchStateChanged;

    public event IEventManager.WaveStartedHandler OnWaveStarted;

    public void TriggerWaveStarted()
    {
        OnWaveStarted?.SafeInvoke();
    }

    public event IEventManager.WaveBenchmarkOverrideSetHandler WaveBenchmarkOverrideSet;

    public void TriggerWaveBenchmarkOverrideSet()
    {
        WaveBenchmarkOverrideSet?.Invoke();
    }

    public event IEventManager.WaveFinishedHandler OnWaveFinished;

    public void TriggerWaveFinished(int waveOrdinal, bool wasFailed)
    {
        OnWaveFinished?.SafeInvoke(waveOrdinal, wasFailed);
    }

    public event IEventManager.EditorGameModeChangedHandler EditorGameModeChanged;

    public event IEventManager.InterfaceConfigurationChangedHandler InterfaceConfigurationChanged;

    public event IEventManager.TimeSpeedChangedHandler TimeSpeedChanged;

    public void TriggerTimeSpeedChanged(int index, int realMultiplier)
    {
        TimeSpeedChanged?.SafeInvoke(index, realMultiplier);
    }

    public event IEventManager.ResearchCompletedHandler ResearchCompleted;

    public event IEventManager.SettingsChangedHandler SettingsChanged;

    public event IEventManager.LodChangedHandler LodChanged;

    public event IEventManager.TrackSpeedChangedHandler TrackSpeedChanged;

    public event IEventManager.RejectContractConfirmationShownHandler RejectContractConfirmationShown;

    public event IEventManager.TrainCrashedHandler TrainCrashed;

    public event IEventManager.StationLimitReachedHandler StationLimitReached;

    public event IEventManager.TriggerIllustrationEndedHandler IllustrationEnded;

    public event IEventManager.TriggerIllustrationStartedHandler IllustrationStarted;

    public event IEventManager.OfferedContractsPanelShownHandler OfferedContractsPanelShown;

    public event IEventManager.AutoblockBoughtHandler AutoblockBought;

    public event IEventManager.StationColorChangedHandler StationColorChanged;
    public event IEventManager.LanguageSwitchedHandler LanguageSwitched;

    /// <summary>
    /// Detaches every recorded transient delegate from every named event, not only from the names
    /// it was registered under as transient. A delegate that was also added non-transiently under
    /// another name is therefore removed from that event as well.
    /// </summary>
    public void ClearTransient()
    {
        eventDictionary.Values.ForEach(unityEvent =>
        {
            transientListeners.ForEach(unityEvent.RemoveListener);
        });
        // The set is cleared only after the loop, because the loop reads it; clearing it first
        // would detach nothing.
        transientListeners.Clear();
    }

    public void TriggerCycleReportReady()
    {
        CycleReportReady?.SafeInvoke();
    }

    public void TriggerNarrationStarted(Narration narration)
    {
        NarrationStarted?.SafeInvoke(narration);
    }

    public void TriggerNarrationStopped(Narration narration)
    {
        NarrationStopped?.SafeInvoke(narration);
    }

    public void TriggerTimetableStopChanged()
    {
        TimetableStopChanged?.SafeInvoke();
    }

    public void TriggerInventoryCountChanged()
    {
        InventoryCountChanged?.SafeInvoke();
    }

    public void TriggerInventoryPresenceChanged()
    {
        InventoryPresenceChanged?.SafeInvoke();
    }

    public void TriggerColorPreferenceChanged()
    {
        ColorPreferenceChanged?.SafeInvoke();
    }

    public void TriggerTimeCycleFinished()
    {
        TimeCycleFinished?.SafeInvoke();
    }

    public void TriggerSelectStarted(SelectObject selectObject)
    {
        SelectStarted?.SafeInvoke(selectObject);
    }

    public void TriggerManuallyAcceptedTrainInStation(Train train)
    {
        ManuallyAcceptedTrainInStation?.SafeInvoke(train);
    }

    public void TriggerOnPlatformBought(Track platform)
    {
        PlatformBought?.SafeInvoke(platform);
    }

    public void TriggerOnSemaphoreBuilt(Semaphore semaphore)
    {
        SemaphoreBuilt?.SafeInvoke(semaphore);
    }

    public void TriggerCoachYardBuilt(CoachYard coachYard)
    {
        CoachYardBuilt?.SafeInvoke(coachYard);
    }

    public void TriggerTunnelBuilt(Tunnel tunnel)
    {
        TunnelBuilt?.SafeInvoke(tunnel);
    }

    public void TriggerTrainWaiting(Train train)
    {
        TrainWaiting?.SafeInvoke(train);
    }

    /// <summary>
    /// The old stop-reason set and the same-signal flag are forwarded as given; no copy of the set
    /// is made here.
    /// </summary>
    public void TriggerTrainStopReasonsChanged(Train train, ISet<StopReason> oldStopReason, bool sameSignalAsBefore)
    {
        TrainStopReasonsChanged?.SafeInvoke(train, oldStopReason, sameSignalAsBefore);
    }

    public void TriggerTrainScheduleChanged(Train train, StationVisit trainVisit)
    {
        TrainScheduleChanged.SafeInvoke(train, trainVisit);
    }

    public void TriggerTrainNotMovingReassured(Train train)
    {
        TrainNotMovingReassured?.SafeInvoke(train);
    }

    public void TriggerTrainAdded(Train train)
    {
        TrainAdded?.SafeInvoke(train);
    }

    public void TriggerLocalizationChanged()
    {
        LocalizationChanged?.SafeInvoke();
    }

    public void TriggerStartingResearchStateChanged()
    {
        StartingResearchStateChanged?.SafeInvoke();
    }

    public void TriggerEditorGameModeChanged()
    {
        EditorGameModeChanged?.SafeInvoke();
    }

    public void TriggerInterfaceConfigurationChanged()
    {
        InterfaceConfigurationChanged?.SafeInvoke();
    }

    public void TriggerResearchCompleted(ResearchController.ResearchItem researchItem)
    {
        ResearchCompleted?.SafeInvoke(researchItem);
    }

    public void TriggerSettingsChanged()
    {
        SettingsChanged?.SafeInvoke();
    }

    public void TriggerLodChanged(int newLevel)
    {
        LodChanged?.SafeInvoke(newLevel);
    }

    /// <summary>
    /// Both speeds are forwarded so subscribers can compare them, e.g. an old speed of 80 and a new
    /// speed of 120 gives a change of +40.
    /// </summary>
    public void TriggerTrackSpeedChanged(Connection connection, int oldSpeed, int newSpeed)
    {
        TrackSpeedChanged?.SafeInvoke(connection, oldSpeed, newSpeed);
    }

    public void TriggerRejectContractConfirmationShown(Contract contract)
    {
        RejectContractConfirmationShown?.SafeInvoke(contract);
    }

    /// <summary>
    /// Crash subscribers receive the two train names as strings, not Train objects.
    /// </summary>
    public void TriggerTrainCrashed(string firstTrainName, string secondTrainName)
    {
        TrainCrashed?.SafeInvoke(firstTrainName, secondTrainName);
    }

    public void TriggerStationLimitReached()
    {
        StationLimitReached?.SafeInvoke();
    }

    public void TriggerIllustrationEnded(string id)
    {
        IllustrationEnded?.SafeInvoke(id);
    }

    public void TriggerIllustrationStarted(string id)
    {
        IllustrationStarted?.SafeInvoke(id);
    }

    public void TriggerOfferedContractsPanelShown()
    {
        OfferedContractsPanelShown?.SafeInvoke();
    }

    public void TriggerOnAutoblockBought(AutoBlock autoBlock)
    {
        AutoblockBought?.SafeInvoke(autoBlock);
    }

    public void TriggerStationColorChanged()
    {
        StationColorChanged?.SafeInvoke();
    }

    public void TriggerLanguageSwitched(Locale locale)
    {
        LanguageSwitched?.SafeInvoke(locale);
    }

    /// <summary>
    /// Adds the listener to the event stored under eventName, creating and storing a new
    /// MyUnityEvent if the name is unknown. For example, the first call with "TrackBuilt" creates
    /// the entry and later calls append to it. Only this method adds dictionary entries.
    /// </summary>
    public void StartListening(string eventName, UnityAction<object[]> listener, bool transient = false)
    {
        if (eventDictionary.TryGetValue(eventName, out MyUnityEvent thisEvent))
        {
            thisEvent.AddListener(listener);
        }
        else
        {
            thisEvent = new MyUnityEvent();
            thisEvent.AddListener(listener);
            eventDictionary.Add(eventName, thisEvent);
        }

        // The transient flag is recorded per delegate, so ClearTransient later removes this
        // delegate from all named events, not just from eventName.
        if (transient)
        {
            transientListeners.Add(listener);
        }
    }

    /// <summary>
    /// Removes the listener from eventName's event if that name exists; an unknown name is ignored
    /// rather than throwing.
    /// </summary>
    public void StopListening(string eventName, UnityAction<object[]> listener)
    {
        if (eventDictionary.TryGetValue(eventName, out MyUnityEvent thisEvent))
        {
            thisEvent.RemoveListener(listener);
        }

        // The delegate leaves the transient set even when it is still registered transiently under
        // another name, so ClearTransient will no longer detach it there.
        transientListeners.Remove(listener);
    }

    /// <summary>
    /// Does not invoke listeners now: it logs the name and starts a coroutine, so listeners run on
    /// a later frame and the caller never sees their exceptions.
    /// </summary>
    public void TriggerEvent(string eventName, params object[] args)
    {
        Debug.Log("Triggering event: " + eventName);
        StartCoroutine(TriggerEvents(eventName, args));
    }

    /// <summary>
    /// Being public, it can also be passed to StartCoroutine directly; calling it without running
    /// the returned enumerator does nothing, since an iterator body runs only when iterated.
    /// </summary>
    public IEnumerator TriggerEvents(string eventName, params object[] args)
    {
        // Waits one frame before looking up the name, so listeners added or removed in the
        // meantime are reflected, and a name with no event at that point is skipped silently.
        yield return null;
        if (eventDictionary.TryGetValue(eventName, out MyUnityEvent thisEvent))
        {
            yield return RunEvent(thisEvent, args);
        }
    }

    /// <summary>
    /// Invokes the listeners of one event with the shared args array; an exception escaping Invoke
    /// is logged with Debug.LogException instead of ending the coroutine.
    /// </summary>
    private IEnumerator RunEvent(MyUnityEvent thisUnityEvent, object[] args)
    {
        // Only the Invoke sits inside try/catch because C# forbids yield return inside a try block
        // that has a catch clause, so the yield comes after it.
        try
        {
            thisUnityEvent.Invoke(args);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        // The trailing yield keeps RunEvent, and so TriggerEvents, running at least one frame past
        // the invoke.
        yield return null;
    }

    /// <summary>
    /// Concrete Serializable subclass of UnityEvent&lt;object[]&gt;. Each listener gets all
    /// arguments packed in one object[], so it must know the positions and types the trigger uses
    /// for that name.
    /// </summary>
    [Serializable]
    public class MyUnityEvent : UnityEvent<object[]>
    {
    }
}
