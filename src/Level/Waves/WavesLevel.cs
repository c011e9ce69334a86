/*
 * Runs the rush-hour level as a series of up to ten hourly waves. On start, WavesLevelScript seeds
 * a random generator and picks the order in which stations open. That step also marks one
 * connecting train per new station as the mandatory train for its wave. The script then generates
 * a per-minute timetable of train copies, thins it by the intensities of WaveOnsetPhases and adds
 * the result to the train repository. Each finished FinishWaveChapter starts the next wave until
 * the limit is reached. The wave ordinal, timetable, unlock order and seed go through
 * SavedWavesLevelState on save and load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Internal;
using Game.Building;
using Game.Building.Signal;
using Game.Building.Track;
using Game.Context;
using Game.Railroad;
using Game.Schedule;
using static Game.Score.Wallet;
using Game.Story;
using Game.Story.Tutorial.WavesOfChaosChapters;
using Game.Topology;
using Game.Train;
using UnityEngine;
using Random = System.Random;

namespace Game.Level.Waves
{
    public class WavesLevel : Level
    {
        /// <summary>
        /// Yields null when there is no current level or its script is of another type;
        /// ReduceByIntensities reads the shared random generator through this property.
        /// </summary>
        public static WavesLevelScript CurrentScript => Ctx.Deps.LevelController.CurrentLevel?.LevelScript
                                                        as WavesLevelScript;

        /// <summary>
        /// Generated traffic and the onset phases are anchored one WavePeriod before this, at
        /// 07:00.
        /// </summary>
        public static readonly TimeSpan LevelStart = TimeSpan.FromHours(8);
        public static readonly TimeSpan WavePeriod = TimeSpan.FromHours(1);

        public WavesLevel() {
            LevelScript = new WavesLevelScript();
        }

        public class WavesLevelScript : LevelScript
        {
            public const int MaxWaveOrdinal = 10;
            public int WaveOrdinal { get; private set; }

            /// <summary>
            /// Must be assigned before Start runs, because GenerateTraffic and the intensity
            /// reduction read it.
            /// </summary>
            public WaveOnsetPhases WaveOnsetPhases;

            /// <summary>
            /// Copies made from the trains that connect a newly opened station; they are exempt
            /// from intensity thinning and keep their wave ordinal.
            /// </summary>
            private ISet<Train.Train> mandatoryTrains = new HashSet<Train.Train>();
            private List<Train.Train> trains => Ctx.Deps.LevelController.CurrentLevel.Trains;

            /// <summary>
            /// Entry k is the station opened in wave k; entry 0 is the starting station. Entries
            /// may be null after loading.
            /// </summary>
            private IList<Station> unlockingSequence = new List<Station>();
            private List<Train.Train> fullTimetable;

            public int TrafficGeneratorSeed { get; private set; }
            public Random TrafficGeneratorRandom { get; private set; }

            protected override void Start() {
                Debug.Log("Starting the Rush Hour level");

                // A missing or unparsable seed string falls back to a fresh random seed, so the
                // same valid string reproduces the same unlock order and traffic.
                string seedString = Ctx.Deps.LevelController.StartSettings.RandomGeneratorSeed;
                int seedInt;
                if (seedString == null || !Utils.StringUtils.StringToSeed(seedString, out seedInt))
                    seedInt = Utils.RandomUtils.Random.Next();

                if (Ctx.Deps.LevelController.StartSettings.ContestParticipation) {
                    Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.SaveLoadPossible = false;
                }

                TrafficGeneratorSeed = seedInt;
                TrafficGeneratorRandom = new Random(seedInt);

                mandatoryTrains.Clear();
                trains.SelectMany(train => train.ScheduledVisits).ForEach(visit => visit.RelativeTimes = true);

                // The order matters: StationUnlockOrder sets OrdinalInContract on connecting
                // trains, GenerateTraffic queues exactly those trains as mandatory, and the
                // reduction then needs mandatoryTrains filled.
                unlockingSequence = StationUnlockOrder();
                fullTimetable = GenerateTraffic();
                WaveOnsetPhases.ReduceByIntensities(fullTimetable, mandatoryTrains);
                fullTimetable.ForEach(Ctx.Deps.TrainRepository.AddTrain);

                Ctx.Deps.InterfaceController.SetBrakingTrainAlertPreference(false, false);
                Ctx.Deps.InterfaceController.SetStoppedTrainAlertPreference(false, false);
                Ctx.Deps.InterfaceController.SetArrivedTrainAlertPreference(false, false);

                WaveOrdinal = 1;
                Ctx.Deps.StoryController.RegisterChapter(new WaveFailedChapter());
                InitWave(WaveOrdinal);

                RegisterWaveEndedListener();

                foreach (AutoBlock autoblock in Ctx.Deps.NodeRepository.GetAutoBlocks()) {
                    Ctx.Deps.GameControllers.BuyController.BuyNode(autoblock, false);
                }

                var focus = new List<Node>();

                // UnlockedBeforeWave(2) is the first two stations of the sequence, the ones in
                // play during wave 1.
                UnlockedBeforeWave(2).SelectMany(unlockedStation => unlockedStation.Tracks.Values)
                                     .ForEach(track => focus.Add(track));

                Ctx.Deps.CameraController.FocusCameraToObjects(focus, true);

                Ctx.Deps.GameButtons.BuildButton.interactable = true;
            }

            public override void OnFixedUpdate() {
                base.OnFixedUpdate();

                // Despite its name this holds trains: the non-prototype trains of the current
                // wave.
                var stationsOnCurrentWave = Ctx.Deps.TrainRepository.Trains.Where(
                    train => !train.IsPrototype &&
                             train.OrdinalInContract == WaveOrdinal).ToList();
                int total = stationsOnCurrentWave.SelectMany(train => train.ScheduledVisits).Count();
                // Completed work is measured as actual visits against scheduled visits, summed
                // over all those trains.
                int remaining = total - stationsOnCurrentWave.SelectMany(train => train.ActualVisits).Count();

                // Music intensity scales from 5 when nothing is done down to 0. For example, 20
                // scheduled and 15 actual visits leave 5 remaining, giving 5/20*5 = 1.25.
                Ctx.Deps.MusicController.SetIntensity(Math.Min(remaining / (float)total * 5, 5));
            }

            /// <summary>
            /// Tries up to MaxWaveOrdinal random starting stations and returns the first order that
            /// reaches every scheduled station. Returns null on a bad configuration, and an empty
            /// list after a notification when no attempt connects all stations.
            /// </summary>
            private IList<Station> StationUnlockOrder() {
                IList<Station> stationsBySchedule =
                    trains.SelectMany(train => train.ScheduledVisits).Select(visit => visit.Station).Distinct()
                          .OrderBy(station => station.LevelChar).ToList();
                IList<Station> initialStations = stationsBySchedule.Where(station =>
                                                                              station.BorderStation &&
                                                                              station.MayBeInitial)
                                                                   .ToList();

                // Both checks return null instead of a list, so callers get no sequence at all for
                // such levels.
                if (initialStations.Count == 0) {
                    Debug.LogWarning("At least 1 border station with MayBeInitial flag set needed");
                    return null;
                }

                // At least two are needed because the station opened right after the start must
                // also carry MayBeInitial.
                if (stationsBySchedule.Count(station => station.MayBeInitial) < 2) {
                    Debug.LogError("At least 2 stations with MayBeInitial flag set needed");
                    return null;
                }

                IList<Station> unlockOrder = null;
                // UnlockOrderFromStation overwrites OrdinalInContract on the trains it picks, so
                // every attempt starts from these original values.
                Dictionary<Train.Train, int?> initialOrdinals =
                    trains.ToDictionary(train => train, train => train.OrdinalInContract);

                for (int i = 0; i < MaxWaveOrdinal; i++) {
                    trains.ForEach(train => train.OrdinalInContract = initialOrdinals[train]);
                    Station startingStation = RandomStation(initialStations);
                    unlockOrder = UnlockOrderFromStation(startingStation, stationsBySchedule);

                    // A null order has a null Count, which never equals the station count, so such
                    // an attempt is retried.
                    if (unlockOrder?.Count == stationsBySchedule.Count) {
                        return unlockOrder;
                    }
                }

                // After all attempts fail, the original ordinals are restored so that no
                // half-built assignment stays behind.
                trains.ForEach(train => train.OrdinalInContract = initialOrdinals[train]);
                // Only the last attempt is reported, listing its reached stations next to the ones
                // it could not reach.
                if (unlockOrder != null) {
                    List<Station> lockedStations =
                        stationsBySchedule.Where(s => !unlockOrder.Contains(s)).ToList();
                    Game.Hud.Notification.Notification notification =
                        Ctx.Deps.NotificationController.CreateSideNotification();
                    var notificationText =
                        new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference,
                                                             "rush_hour_can_not_connect_stations");
                    notification.Text(notificationText, unlockOrder, lockedStations).CanBeDismissed(true);
                }

                Debug.LogError("Unable to construct unlock order");
                return new List<Station>();
            }

            /// <summary>
            /// Grows the order one neighbour at a time from fromStation. Each new station needs a
            /// train that runs only between stations already open and the new one. Returns null
            /// when no neighbour is left, and a partial list after MaxWaveOrdinal consecutive
            /// random picks find no such train.
            /// </summary>
            private IList<Station> UnlockOrderFromStation(Station fromStation, IList<Station> stationsBySchedule) {
                IList<Station> unlockOrder = new List<Station> { fromStation };
                ISet<Station> unlockedSoFar = new HashSet<Station> { fromStation };

                int Fails = 0;
                while (stationsBySchedule.Count != unlockOrder.Count && Fails < MaxWaveOrdinal) {
                    // While only the start is open, the second station must also be flagged
                    // MayBeInitial.
                    bool firstWave = unlockOrder.Count == 1;
                    List<Station> stationsToUnlock = unlockOrder.SelectMany(
                                                                    Ctx.Deps.GameBoard.StationsTopology.Neighbours)
                                                                .Where(station => !firstWave || station.MayBeInitial)
                                                                .Where(station => !unlockedSoFar.Contains(station))
                                                                .Distinct().ToList();
                    if (stationsToUnlock.IsNullOrEmpty()) {
                        return null;
                    }

                    Station nextToUnlock = RandomStation(stationsToUnlock);
                    // The first train that visits the new station and otherwise stays inside the
                    // already opened set becomes its traffic generator.
                    Train.Train trafficGeneratorCandidate = trains.FirstOrDefault(
                        train => train.ScheduledVisits.All(
                                     visit =>
                                         visit.Station.Equals(nextToUnlock) ||
                                         unlockedSoFar.Contains(visit.Station)) &&
                                 train.ScheduledVisits.Any(
                                     visit =>
                                         visit.Station.Equals(nextToUnlock)));
                    // The attempt counter resets after every success, so only consecutive misses
                    // end the loop.
                    if (trafficGeneratorCandidate == null) {
                        Fails++;
                        continue;
                    }

                    // The train gets the index the station is about to take. For example, the
                    // second station gets 1, so its train becomes mandatory in wave 1.
                    trafficGeneratorCandidate.OrdinalInContract = unlockOrder.Count;

                    Fails = 0;

                    unlockOrder.Add(nextToUnlock);
                    unlockedSoFar.Add(nextToUnlock);
                }

                return unlockOrder;
            }

            /// <summary>
            /// Uniform pick from the seeded generator; callers ensure the list is not empty.
            /// </summary>
            private Station RandomStation(IList<Station> stationsToChoseFrom) =>
                stationsToChoseFrom[TrafficGeneratorRandom.Next(stationsToChoseFrom.Count)];

            /// <summary>
            /// Builds prototype copies until MaxWaveOrdinal consecutive picks find no free start
            /// minute. Mandatory trains from the unlock order come first; after them, trains are
            /// drawn by weight.
            /// </summary>
            private List<Train.Train> GenerateTraffic() {
                Dictionary<Station, SortedDictionary<TimeSpan, int>> availableForGeneration =
                    new Dictionary<Station, SortedDictionary<TimeSpan, int>>();
                var waveOnsetDuration = WaveOnsetPhases.WaveOnsetDuration;
                foreach (Station station in Ctx.Deps.StationRepository.GetStations().Where(station => station.BorderStation)) {
                    availableForGeneration[station] = new SortedDictionary<TimeSpan, int>();
                    // Each border station gets one slot per minute of the onset window, with a
                    // capacity equal to its number of tracks that have a sink.
                    for (TimeSpan time = TimeSpan.Zero; time < waveOnsetDuration; time += TimeSpan.FromMinutes(1)) {
                        availableForGeneration[station][time] =
                            station.Tracks.Values.Count(track => track.HasSink);
                    }
                }

                Dictionary<Train.Train, int> counts = trains.ToDictionary(train => train, _ => 0);
                // Trains with a null ordinal fail the comparison, so only the connecting trains
                // chosen by the unlock order are queued.
                Queue<Train.Train> queue = new Queue<Train.Train>(trains.Where(train => train.OrdinalInContract > 0));

                int fails = 0;
                // Trains without a WaveOccurrenceFactor get a weight of 5 in the roulette wheel.
                var weights = trains.Select(train => train.WaveOccurrenceFactor ?? 5).ToArray();

                var stableFrom = LevelStart - WavePeriod;
                List<Train.Train> trafficGeneratorList = new List<Train.Train>();
                while (fails < MaxWaveOrdinal) {
                    Train.Train prototype;
                    bool mandatory;
                    if (queue.Count > 0) {
                        prototype = queue.Dequeue();
                        mandatory = true;
                    }
                    else {
                        int idx = Utils.RandomUtils.RouletteWheel(TrafficGeneratorRandom, weights);
                        prototype = trains[idx];
                        mandatory = false;
                    }

                    Station from = prototype.FirstScheduled.Station;
                    // A train's first scheduled station must be a border station, otherwise this
                    // lookup throws.
                    SortedDictionary<TimeSpan, int> availability = availableForGeneration[from];

                    // Slot keys are offsets from 07:00, so adding stableFrom gives the absolute
                    // time checked against the train's phase presence.
                    if (availability.Any(pair => TrainEligibleForOnsetPhase(pair.Key + stableFrom, prototype))) {
                        fails = 0;
                    }
                    else {
                        fails++;
                        continue;
                    }

                    // Takes the earliest eligible minute. Exhausted minutes are removed so they no
                    // longer count as available.
                    TimeSpan time =
                        availability.Keys.First(key => TrainEligibleForOnsetPhase(key + stableFrom, prototype));
                    availability[time]--;
                    if (availability[time] == 0)
                        availability.Remove(time);

                    // Converts the slot into a shift so that the copy's first visit time plus the
                    // shift gives 07:00 plus the slot. For example, slot 00:05 with first From
                    // 00:30 gives 07:05 - 00:30 = 06:35.
                    time += stableFrom - prototype.FirstScheduled.From;
                    // Each prototype numbers its copies with two digits; the third copy of a train
                    // gets suffix 02.
                    var copy = prototype.CreateCopy($"{prototype.ReportingNumber}{counts[prototype]++:D2}", time);

                    if (mandatory) {
                        copy.OrdinalInContract = prototype.OrdinalInContract;
                        mandatoryTrains.Add(copy);
                    }
                    else {
                        // Non-mandatory copies get a random wave from their own ordinal (or 1) up
                        // to MaxWaveOrdinal inclusive, because the upper bound of Next is
                        // exclusive.
                        int fromWave = copy.OrdinalInContract ?? 1;
                        copy.OrdinalInContract = TrafficGeneratorRandom.Next(fromWave, MaxWaveOrdinal + 1);
                    }

                    // OnFixedUpdate skips trains flagged this way when it measures progress.
                    copy.IsPrototype = true;
                    trafficGeneratorList.Add(copy);
                }

                return trafficGeneratorList;
            }

            /// <summary>
            /// A train with no presence list, or an empty one, may start in any phase. A list
            /// shorter than the level's phases also allows it, with a warning.
            /// </summary>
            private bool TrainEligibleForOnsetPhase(TimeSpan time, Train.Train train) {
                if (train.WaveOnsetPhasePresence == null) return true;
                if (train.WaveOnsetPhasePresence.Count == 0) return true;
                var phase = WaveOnsetPhases.GetPhaseOrdinal(time);
                if (phase >= train.WaveOnsetPhasePresence.Count) {
                    Debug.LogWarning($"Train {train} has lesser phases than level");
                    return true;
                }

                return train.WaveOnsetPhasePresence[phase];
            }

            private void RegisterWaveEndedListener() {
                Ctx.Deps.EventManager.ChapterFinished += HandleChapterFinished;
            }

            public override void BeforeLevelCleared() {
                Ctx.Deps.EventManager.ChapterFinished -= HandleChapterFinished;
            }

            private void HandleChapterFinished(Chapter chapter) {
                // Waves stop advancing at MaxWaveOrdinal, and after wave 3 in the trial
                // continuation.
                if (chapter is FinishWaveChapter) { 
                    if (WaveOrdinal >= MaxWaveOrdinal) return;
                    if (Ctx.Deps.LevelController.StartSettings.ContinuationFlag == "RushHourTrial" && WaveOrdinal >= 3) return;
                    NextWave();
                }
            }

            private void NextWave() {
                WaveOrdinal++;
                InitWave(WaveOrdinal);
            }

            /// <summary>
            /// The trial check reads the WaveOrdinal property, not the parameter; the two are equal
            /// at every call here.
            /// </summary>
            private void InitWave(int waveOrdinal) {
                Ctx.Deps.StoryController.RegisterChapter(new StartWaveChapter(waveOrdinal, fullTimetable));
                Ctx.Deps.StoryController.RegisterChapter(new FinishWaveChapter(waveOrdinal));
                
                if (Ctx.Deps.LevelController.StartSettings.ContinuationFlag == "RushHourTrial" && WaveOrdinal == 3)
                {
                    Ctx.Deps.StoryController.RegisterChapter(new RushHourTrialPassedChapter());
                }
            }

            /// <summary>
            /// Yields (waveOrdinal - 1) periods. For example, wave 3 gives 2 hours, and waves 1 and
            /// below give zero.
            /// </summary>
            public TimeSpan WaveOffset(int waveOrdinal) {
                TimeSpan offset = TimeSpan.Zero;
                for (int i = 1; i < waveOrdinal; i++) offset += WavePeriod;
                return offset;
            }

            public override LevelState Save() {
                return new SavedWavesLevelState(this);
            }

            /// <summary>
            /// Takes the first waveOrdinal entries, so wave 1 yields just the starting station.
            /// Null entries are dropped.
            /// </summary>
            public HashSet<Station> UnlockedBeforeWave(int waveOrdinal) {
                return new HashSet<Station>(unlockingSequence.Take(waveOrdinal).Where(Utils.ObjectUtils.NotNull));
            }

            /// <summary>
            /// Index waveOrdinal is the station that opens in that wave; past the end of the
            /// sequence there is none.
            /// </summary>
            public Station UnlockedInWave(int waveOrdinal) {
                if (waveOrdinal >= unlockingSequence.Count) return null;
                return unlockingSequence[waveOrdinal];
            }
            
            /// <summary>
            /// Prices the shortest topology connection from any open station to the new one. The
            /// length not already covered by auto blocks is bought as track of speed index 1, with
            /// 10 units per unit of length, plus 5 track and 2 auto signals. First throws if no
            /// open station connects.
            /// </summary>
            public BalanceChange ItemsToConnectStation(ISet<Station> unlockedSoFar, 
                Station unlockedInThisWave) {
                if (unlockedInThisWave == null) return new BalanceChange(0);
                    
                TopologyConnection<Station, AutoBlock> connection = unlockedSoFar.Select(
                                                                                      unlocked => Ctx.Deps.GameBoard.StationsTopology.Connection(
                                                                                          unlocked, unlockedInThisWave))
                                                                                  .Where(Utils.ObjectUtils.NotNull)
                                                                                  .OrderBy(candidate => candidate.Length).First();
                // The summed auto block length is divided by 1000 and truncated. For example,
                // PreciseLength 3.4 with 1500 of auto block gives 1, so 2.4 remains and
                // round(24.0) = 24 track units are charged.
                int autoBlockLength = (int)(connection.Values.Sum(autoBlock => autoBlock.Length) / 1000);
                float milesToBuild = connection.PreciseLength - autoBlockLength;
                IBuildingItem trackToBuild = Ctx.Deps.BuildingItemRepository.GetItems<TrackItem>()
                                                .Single(item => item.TrackSpeedIdx == 1);
                BalanceChange cost = new BalanceChange(trackToBuild, (int)Math.Round(milesToBuild * 10));
                cost.UpdateInventoryChanges(trackToBuild, 5);
                trackToBuild = Ctx.Deps.BuildingItemRepository.GetItem<AutoSignalItem>();
                cost.UpdateInventoryChanges(trackToBuild, 2);
                return cost;
            }

            /// <summary>
            /// The subscription removed in BeforeLevelCleared is added again here, so finished
            /// waves keep advancing after a load.
            /// </summary>
            public override void Load(LevelState state) {
                (state as SavedWavesLevelState).Load(this);
                RegisterWaveEndedListener();
            }

            [Serializable]
            public class SavedWavesLevelState : LevelState
            {
                private readonly int waveOrdinal;
                private readonly int? score;
                private readonly List<Train.Train.SavedTrainReference> fullTimetable;
                private readonly List<SavedStationReference> unlockingSequence;
                private readonly int trafficGeneratorSeed;

                private SavedWavesLevelState() {}

                /// <summary>
                /// Trains and stations are stored as saved references; null stations in the
                /// sequence stay null.
                /// </summary>
                public SavedWavesLevelState(WavesLevelScript wavesLevelScript) {
                    waveOrdinal = wavesLevelScript.WaveOrdinal;
                    fullTimetable = wavesLevelScript.fullTimetable
                                                    .Select(train => new Train.Train.SavedTrainReference(train))
                                                    .ToList();
                    unlockingSequence = wavesLevelScript.unlockingSequence
                                                        .Select(station => station != null
                                                                    ? new SavedStationReference(station)
                                                                    : null)
                                                        .ToList();
                    trafficGeneratorSeed = wavesLevelScript.TrafficGeneratorSeed;
                }

                /// <summary>
                /// The score is applied only when one is stored. The generator itself is not
                /// recreated here, only its seed.
                /// </summary>
                public void Load(WavesLevelScript wavesLevelScript) {
                    wavesLevelScript.WaveOrdinal = waveOrdinal;
                    if (score.HasValue) {
                        Ctx.Deps.WavesScore.Score = score.Value;
                    }
                    wavesLevelScript.fullTimetable = fullTimetable.Select(train => train.Load()).ToList();
                    wavesLevelScript.unlockingSequence =
                        unlockingSequence.Select(station => station?.Load()).ToList();
                    wavesLevelScript.TrafficGeneratorSeed = trafficGeneratorSeed;
                }
            }
        }

        public class WaveOnsetPhases
        {
            /// <summary>
            /// This is the end of the last phase minus 07:00. Slots in GenerateTraffic stay below
            /// it, so GetPhase always finds a phase for them.
            /// </summary>
            public TimeSpan WaveOnsetDuration =>
                phases.Last().Item1 - LevelStart + WavePeriod;

            /// <summary>
            /// Each entry is the absolute end time of a phase paired with its intensity as a
            /// fraction.
            /// </summary>
            private List<Tuple<TimeSpan, float>> phases = new List<Tuple<TimeSpan, float>>();

            /// <summary>
            /// Phases are laid end to end from 07:00. For example, durations 20 and 40 with
            /// intensities 50 and 100 give (07:20, 0.5) and (08:00, 1.0), so WaveOnsetDuration is 1
            /// hour.
            /// </summary>
            public WaveOnsetPhases(LevelStorage.LevelContent.RushHourConfiguration configuration) {
                TimeSpan time = LevelStart - WavePeriod;
                foreach (var phase in configuration.waveOnsetPhases) {
                    time += TimeSpan.FromMinutes(phase.duration);
                    phases.Add(new Tuple<TimeSpan, float>(time, phase.intensity / 100f));
                }
            }

            public float GetIntensity(TimeSpan time) {
                return GetPhase(time).Item2;
            }

            public int GetPhaseOrdinal(TimeSpan time) {
                var phase = GetPhase(time);
                return phases.IndexOf(phase);
            }

            /// <summary>
            /// A phase covers the times from the previous end up to its own end, excluding that
            /// end. A time at or after the last end makes First throw.
            /// </summary>
            private Tuple<TimeSpan, float> GetPhase(TimeSpan time) {
                return phases.First(phase => phase.Item1 > time);
            }
            
            /// <summary>
            /// Rebuilds the collection in place. Mandatory trains always stay; every other train
            /// stays with a probability equal to the intensity at its first scheduled visit, so 0.5
            /// keeps about half.
            /// </summary>
            public void ReduceByIntensities(ICollection<Train.Train> timetable, ICollection<Train.Train> mandatoryTrains) {
                var backup = new List<Train.Train>(timetable);
                timetable.Clear();
                foreach (Train.Train train in backup) {
                    if (mandatoryTrains.Contains(train)) {
                        timetable.Add(train);
                        continue;
                    }

                    float intensity = GetIntensity(train.ScheduledVisits.First().From);
                    // Drawing from the level's seeded generator makes the thinning repeat for the
                    // same seed; an intensity of 1 or more keeps every train.
                    if (CurrentScript.TrafficGeneratorRandom.NextDouble() > intensity) continue;
                    timetable.Add(train);
                }
            }
        }
    }
}
