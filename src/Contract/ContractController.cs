using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.Achievements;
using Game.Context;
using Game.Controller;
using Game.Hud;
using Game.Hud.Detail;
using Game.Hud.Menu;
using Game.Hud.Modals;
using Game.Hud.Notification;
using Game.Level;
using Game.Railroad;
using Game.Schedule;
using Game.Time;
using Game.Topology;
using Game.Train;
using UnityEngine;
using Utils;
using Object = UnityEngine.Object;

namespace Game.Contract
{
    /// <summary>
    /// Contracts currently accepted and unfulfilled are offered to the player (highlighted as available on the interface).
    /// When some of these contracts are accepted, they are created and executed as trains having a schedule prototype.
    /// The schedule of the contract is a copy of the schedule prototype shifted in time according to contract period.
    /// So contract, schedule copies, and actual train agents refer to the schedule prototype.
    /// If a train agent is shown in the default contract schedule time, it follows the schedule of the contract without any modifications (if possible).
    /// E.g., the player does not have the option to drive faster (move the train earlier) or to drive slower (postpone the train) in case it is not delayed.
    /// Apart from this aspect, the player retains the full control over the train (speed, routing and routing modifications).
    /// </summary>
    public class ContractController : AbstractController, IContractController
    {
        /// <summary>
        /// LevelController supplies the start settings and the current level definition,
        /// DetailPanel and GameButtons are the UI targets opened from here, and
        /// GameController.Loaded gates all work in FixedUpdate.
        /// </summary>
        public LevelController LevelController;
        public GameButtons GameButtons;
        public DetailPanel DetailPanel;
        public GameController GameController;

        /// <summary>
        /// Cached copy of the repository's stations, re-read in FixedUpdate whenever the
        /// repository's station count differs; it feeds the active-station checks and
        /// ClearBalances.
        /// </summary>
        private List<Station> contractStations = new List<Station>();

        /// <summary>
        /// Holds every tracked contract, newest first, because AddContract inserts at index 0;
        /// SavedContractController.Load replaces the list as a whole.
        /// </summary>
        public List<Contract> Contracts { get; private set; } = new List<Contract>();

        public IEnumerable<Contract> OfferedContracts
        {
            get { return Contracts.Where(contract => contract.IsOffered); }
        }

        public IEnumerable<Contract> ActiveContracts
        {
            get { return Contracts.Where(contract => contract.IsActive); }
        }

        /// <summary>
        /// The offer limit is the researched value of OfferedContracts, read again on every access,
        /// so it follows research progress without caching.
        /// </summary>
        public int maxGeneratedContracts
        {
            get {  return Deps.ResearchController.ResearchedValue(ResearchController.Research.OfferedContracts); }
        }

        /// <summary>
        /// Only offered contracts count toward the limit, not active ones. With a researched value
        /// of 3 and three offers pending this is true, and generation halts until the offered count
        /// drops.
        /// </summary>
        public bool LimitReached
        {
            get { return OfferedContracts.Count() >= maxGeneratedContracts; }
        }

        /// <summary>
        /// Any one of these stops random generation: limit reached, generation switched off, or
        /// game time paused. Recurrent instances are still scheduled, because FixedUpdate does that
        /// before this check.
        /// </summary>
        public bool GenerationHalted
        {
            get
            {
                return LimitReached
                       || !GenerationEnabled
                       || !Deps.GameControllers.TimeController.IsTimeRunning();
            }
        }

        /// <summary>
        /// When true, NewContract accepts a generated contract at once if its origin can start it,
        /// and OfferFinalContract accepts a trial result without showing the offer modal.
        /// </summary>
        public bool AutoAccept { get; set; }

        public bool GenerationEnabled { get; set; }

        /// <summary>
        /// The first five flags are read in NewContract only once AutoContractManagerStructural is
        /// researched; a false value discards generated contracts of that kind. In this class the
        /// Direction flags are only saved, loaded and reset by Clear.
        /// </summary>
        public bool RecurrentICEnabled { get; set; } = true;
        public bool RecurrentCommuterEnabled { get; set; } = true;
        public bool RecurrentUrbanEnabled { get; set; } = true;
        public bool OneTimeFreightEnabled { get; set; } = true;
        public bool OneTimeICEnabled { get; set; } = true;
        public bool DirectionThroughEnabled { get; set; } = true;
        public bool DirectionInEnabled { get; set; } = true;
        public bool DirectionOutEnabled { get; set; } = true;
        /// <summary>
        /// MinimumReward is applied after AutoContractManagerFinancial and MandatoryStation after
        /// AutoContractManagerRegional are researched; a null value switches the respective filter
        /// off.
        /// </summary>
        public int? MinimumReward { get; set; }
        public Station MandatoryStation { get; set; }
        /// <summary>
        /// When set and it returns false for a contract, Reject shows a StopContractRejectionModal
        /// and leaves the contract untouched.
        /// </summary>
        public Predicate<Contract> ContractRejectionConstraint { get; set; }

        /// <summary>
        /// How far ahead of the game clock a recurrent instance is created: with the clock at
        /// 08:00, an instance due at 09:05 is scheduled now, while one due at 09:15 waits.
        /// </summary>
        public static readonly TimeSpan SCHEDULING_ADVANCE = TimeSpan.FromMinutes(70);

        /// <summary>
        /// Contract statuses that make the train at least possibly dispatchable.
        /// Usability is actually determined in <see cref="TrainController.CanOrWillSpawn"/>.
        /// </summary>
        public static readonly HashSet<ContractStatus> ACTIVE_STATUSES = new HashSet<ContractStatus>
        {
            ContractStatus.TRIAL,
            ContractStatus.MANDATORY,
            ContractStatus.ACCEPTED,
            ContractStatus.FULFILLED
        };

        /// <summary>
        /// Makes the "at least two active stations" test in FixedUpdate run only until it first
        /// passes while disabledReason is 0.
        /// </summary>
        private bool performStationCheck = true;
        /// <summary>
        /// Created in Awake and recreated in SavedContractController.Load. NewContract runs its
        /// RandomContract on a worker thread through Task.Run.
        /// </summary>
        public ContractGenerator ContractGenerator;

        /// <summary>
        /// Defaults are no auto-accept and generation on; a loaded game overwrites AutoAccept
        /// afterwards.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            ContractGenerator = new ContractGenerator(this);
            AutoAccept = false;
            GenerationEnabled = true;
        }

        /// <summary>
        /// Handlers are registered only while the component is enabled and removed in the same set
        /// in OnDisable, so a disabled controller ignores train and level events.
        /// </summary>
        private void OnEnable()
        {
            Deps.EventManager.StartListening(Deps.EventManager.TrainSpawned, TrainSpawned);
            Deps.EventManager.StartListening(Deps.EventManager.TrainScheduleFinished, TrainScheduleFinished);
            Deps.EventManager.StartListening(Deps.EventManager.TrainDisposed, TrainDisposed);
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, LevelStarted);
        }
        private void OnDisable()
        {
            Deps.EventManager.StopListening(Deps.EventManager.TrainSpawned, TrainSpawned);
            Deps.EventManager.StopListening(Deps.EventManager.TrainScheduleFinished, TrainScheduleFinished);
            Deps.EventManager.StopListening(Deps.EventManager.TrainDisposed, TrainDisposed);
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, LevelStarted);
        }

        /// <summary>
        /// The level event passes the Level as its first argument. Code 0 lets contracts run; code
        /// 2 means the level definition turns them off, and FixedUpdate never lowers a 2.
        /// </summary>
        private void LevelStarted(object[] arg0)
        {
            Level.Level level = (Level.Level)arg0[0];
            disabledReason = level.LevelDefinition.ContractsEnabled ? 0 : 2;
        }

        /// <summary>
        /// Generation state read by FixedUpdate: 2 means disabled (level setting or stations
        /// without weights) until LevelStarted or a load sets it again, 1 means waiting for a
        /// second active station, 0 means allowed but not yet announced, and -1 means enabled. It
        /// is saved and restored with the game.
        /// </summary>
        private int disabledReason;

        /// <summary>
        /// Runs once per physics step. The order matters: recurrent scheduling comes before every
        /// gate, so accepted contracts keep producing instances even while generation is disabled
        /// or halted. Generating new offers comes last and happens only when every gate passes.
        /// </summary>
        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!GameController.Loaded)
            {
                return;
            }

            // At most one instance is scheduled per step, so several contracts that fall due
            // together are handled over consecutive steps.
            var currentTime = Deps.GameControllers.TimeController.CurrentTime;
            var nextToSchedule = NextToSchedule(currentTime);
            if (nextToSchedule != null)
            {
                ScheduleNextInstance(nextToSchedule);
            }

            // Comparing counts is a cheap change test: adding or removing a station changes the
            // count and triggers a full re-read of the list.
            if (contractStations.Count != Deps.StationRepository.GetStationsCount())
            {
                contractStations = Deps.StationRepository.GetStations().ToList();
            }

            // Fewer than two active stations moves state 0 to 1 and ends the step; once the test
            // passes it is switched off for good.
            if (disabledReason == 0 && performStationCheck)
            {
                if (contractStations.Count(station => station.Active) < 2)
                {
                    Debug.Log("Contracts disabled, at least 2 stations shall be active.");
                    disabledReason = 1;
                    return;
                }

                performStationCheck = false;
            }

            // State 1 returns to 0 as soon as two stations are active, which lets the
            // initialization block below announce that contracts are enabled.
            if (disabledReason == 1)
            {
                if (contractStations.Count(station => station.Active) > 1)
                {
                    disabledReason = 0;
                }
            }

            // Any positive code, 1 or 2, stops the step before generation.
            if (disabledReason > 0)
            {
                return;
            }

            //initialize and maintain availability
            if (!initialized)
            {
                // Here disabledReason is 0 or -1. With 0 and two active stations the state becomes
                // -1 and the step ends, so the first generation roll comes on a later step at the
                // earliest.
                if (disabledReason == 0 || disabledReason == 1)
                {
                    if (contractStations.Count(station => station.Active) >= 2)
                    {
                        Debug.Log("Contracts enabled, at least 2 stations active.");
                        disabledReason = -1;
                        return;
                    }
                }

                // A station that has tracks but no weights disables contracts with code 2. The log
                // lists every station without weights, including stations that have no tracks.
                if (contractStations.Any(station => station.Tracks.Count > 0 && station.Weights.Count == 0))
                {
                    Debug.Log("Contracts disabled, stations not initialized: "
                        + string.Join(" ", contractStations
                        .Where(station => station.Weights.Count == 0).Select(station => station.Name).ToArray()
                    ));
                    disabledReason = 2;
                    return;
                }
            }

            // initialized becomes true once any offer exists or, with none, once at least one
            // station is known; after that the block above is skipped.
            if (OfferedContracts.Any())
            {
                initialized = true;
            }

            if (!initialized
                && !OfferedContracts.Any()
                && contractStations.Count > 0)
            {
                initialized = true;
            }

            // A halted step leaves in place the instance already scheduled at the top of this
            // step.
            if (GenerationHalted)
            {
                return;
            }

            // The roll happens once per change of the game clock's seconds component, not once per
            // physics step; previousExecution stores the time of the last roll.
            if (Deps.GameControllers.TimeController.CurrentTime.Seconds != previousExecution.Seconds)
            {
                previousExecution = Deps.GameControllers.TimeController.CurrentTime;

                // BoostedContracts halves the divisor: the chance per roll is 0.1/20 = 0.005
                // normally and 0.1/10 = 0.01 with the research, which is about one new contract
                // per 200 or per 100 rolls.
                int seconds = Deps.ResearchController.HasResearched(ResearchController.Research.BoostedContracts) ? 10 : 20;
                // NewContract is started without awaiting it, so its filtering, adding and events
                // run when the background generation completes.
                if (UnityEngine.Random.value < 0.1 / seconds)
                {
                    NewContract();
                }
            }
        }

        private bool initialized;

        private TimeSpan previousExecution;

        /// <summary>
        /// Picks the active, non-trial, non-OneOff contract with the earliest NextScheduling and
        /// returns it only when that time lies within SCHEDULING_ADVANCE of currentTime. Lifted
        /// comparisons on TimeSpan? are false when either side is null, so a pick with a null
        /// NextScheduling is never replaced, and it also passes the time check below.
        /// </summary>
        public Contract NextToSchedule(TimeSpan currentTime)
        {
            Contract next = null;
            foreach (Contract contract in Contracts)
            {
                if (contract.ContractType != ContractType.OneOff
                    && contract.Status != ContractStatus.TRIAL
                    && contract.IsActive)
                {
                    if (next == null)
                    {
                        next = contract;
                    }
                    else
                    {
                        TimeSpan? nextScheduling = next.NextScheduling;
                        TimeSpan? contractNextScheduling = contract.NextScheduling;
                        if (nextScheduling > contractNextScheduling)
                        {
                            next = contract;
                        }
                    }
                }
            }

            if (next == null)
            {
                //No active recurrent contracts
                return null;
            }

            // Example: currentTime 10:00 gives a limit of 11:10; a NextScheduling of exactly 11:10
            // is returned, and 11:11 is not.
            TimeSpan? scheduling = next.NextScheduling;
            TimeSpan latestScheduleTime = currentTime + SCHEDULING_ADVANCE;
            if (scheduling > latestScheduleTime)
            {
                //current time not close to the next scheduling
                return null;
            }

            return next;
        }

        /// <summary>
        /// Generates one random contract and drops it unless it passes the researched auto-manager
        /// filters. It then adds the contract, raises the events, counts an urban train in the
        /// origin coach yard and, with AutoAccept, accepts it when the origin can start it. It
        /// returns null when generation yields nothing, a filter rejects the contract or
        /// AddContract refuses a duplicate; otherwise it returns the contract, accepted or not.
        /// </summary>
        public async Task<Contract> NewContract()
        {
            //Concurrent execution in another thread
            Contract contract = await Task.Run(ContractGenerator.RandomContract);
            // A null from the generator ends the attempt without any event.
            if (contract == null)
            {
                return null;
            }

            //research constraints

            if (Deps.ResearchController.HasResearched(ResearchController.Research.AutoContractManagerStructural))
            {
                // Structural filter: recurrent IC, commuter and urban contracts, and one-off
                // freight and IC contracts, can each be switched off; other train types pass
                // unchecked.
                if (contract.ContractType == ContractType.Recurrent)
                {
                    switch (contract.TrainType)
                    {
                        case TrainType.IC:
                            if (!RecurrentICEnabled)
                            {
                                return null;
                            }

                            break;
                        case TrainType.COMMUTER:
                            if (!RecurrentCommuterEnabled)
                            {
                                return null;
                            }

                            break;
                        case TrainType.URBAN:
                            if (!RecurrentUrbanEnabled)
                            {
                                return null;
                            }

                            break;
                    }
                }
                else
                {
                    switch (contract.TrainType)
                    {
                        case TrainType.FREIGHT:
                            if (!OneTimeFreightEnabled)
                            {
                                return null;
                            }

                            break;
                        case TrainType.IC:
                            if (!OneTimeICEnabled)
                            {
                                return null;
                            }

                            break;
                    }
                }
            }

            // The financial filter compares the maximum payment per train, not the actual one:
            // with MinimumReward 500, a contract paying at most 480 is discarded.
            if (Deps.ResearchController.HasResearched(ResearchController.Research.AutoContractManagerFinancial))
            {
                if (MinimumReward != null)
                {
                    if (contract.PaymentPerTrainMaximum < MinimumReward.Value)
                    {
                        return null;
                    }
                }
            }

            // The regional filter keeps a contract only when MandatoryStation is its origin, its
            // destination or its mandatory stop.
            if (Deps.ResearchController.HasResearched(ResearchController.Research.AutoContractManagerRegional))
            {
                if (MandatoryStation != null)
                {
                    bool contains = false;
                    if (contract.Origin.Station == MandatoryStation)
                    {
                        contains = true;
                    }

                    if (contract.Destination.Station == MandatoryStation)
                    {
                        contains = true;
                    }

                    if (contract.MandatoryStop != null)
                    {
                        if (contract.MandatoryStop.Station == MandatoryStation)
                        {
                            contains = true;
                        }
                    }

                    if (!contains)
                    {
                        return null;
                    }
                }
            }

            // AddContract also fills in routing and offsets; the refusal is logged there.
            if (!AddContract(contract))
            {
                //if not added, ignore; already logged
                return null;
            }

            Deps.EventManager.TriggerEvent(Deps.EventManager.NewContractGenerated, contract);

            // The limit event is raised only without auto-accept, once the offered count including
            // this contract has reached the limit.
            if (!AutoAccept && LimitReached)
            {
                Deps.EventManager.TriggerEvent(Deps.EventManager.ContractsLimitReached, contract);
            }

            // A new urban offer reserves a stored urban train in its origin coach yard; Reject
            // decrements the same counter.
            CoachYard coachYard = contract.Origin.Station.CoachYard;
            if (contract.TrainType == TrainType.URBAN && coachYard != null)
            {
                coachYard.StoredTrainsCount[TrainType.URBAN]++;
                coachYard.BoardCoachYard.Refresh();
            }

            // Without AutoAccept the contract stays an offer for the player.
            if (!AutoAccept)
            {
                return contract;
            }

            // Auto-acceptance needs a place to start from. REUSE_EXIT contracts need a coach yard
            // at the origin, and every other mode needs at least one active, free origin track.
            // Otherwise the contract remains an offer.
            if (contract.ReuseMode == ReuseMode.REUSE_EXIT)
            {
                CoachYard coachYard2 = contract.Origin.Station.CoachYard;
                if (coachYard2 == null)
                {
                    return contract;
                }
            }
            else
            {
                List<int> tracks = contract.Origin.Station.Tracks.Where(
                        keyValue => keyValue.Value.Active
                                    && keyValue.Value.AllocationState == Node.State.Free)
                    .Select(keyValue => keyValue.Key)
                    .ToList();
                tracks.Sort();
                if (tracks.Count == 0)
                {
                    return contract;
                }
            }

            // AcceptContract builds the trial train, sets the status and spawns the train.
            AcceptContract(contract);

            return contract;
        }

        /// <summary>
        /// Creates a player-defined commuter contract with a chosen number; other train types throw
        /// NotImplementedException. A number used by any tracked contract, archived or not, yields
        /// ContractNumberConflict, and identical origin and destination stations yield SameStation.
        /// </summary>
        public IContractController.CustomContractResult NewCustomContract(TrainType trainType, int contractNumber,
            ContractedStationVisit originVisit,
            ContractedStationVisit destinationVisit)
        {
            if (Contracts.Any(contract => contractNumber == contract.ContractNumber))
            {
                return IContractController.CustomContractResult.ContractNumberConflict;
            }

            if (trainType == TrainType.COMMUTER)
            {
                if (Equals(originVisit.Station, destinationVisit.Station))
                {
                    return IContractController.CustomContractResult.SameStation;
                }
                // Chosen from which ends are border stations: both gives ARRIVE_EXIT, origin only
                // ARRIVE_KEEP, destination only REUSE_EXIT, and neither REUSE_KEEP.
                ReuseMode reuseMode = originVisit.Station.BorderStation
                    ? destinationVisit.Station.BorderStation
                        ? ReuseMode.ARRIVE_EXIT
                        : ReuseMode.ARRIVE_KEEP
                    : destinationVisit.Station.BorderStation
                        ? ReuseMode.REUSE_EXIT
                        : ReuseMode.REUSE_KEEP;

                // The contract is recurrent, stops at every station and uses one time cycle as its
                // period, with no mandatory stop, a mandatory count of 0, no maximum count, fixed
                // payments of 1000 and penalties of 100.
                Contract contract = new Contract(null, ContractType.Recurrent, TrainType.COMMUTER, reuseMode, contractNumber, originVisit, destinationVisit, null, true,
                    Deps.GameControllers.TimeController.CyclePeriod, 0, null, null)
                    {
                        PaymentPerTrainActual = 1000,
                        PaymentPerTrainMaximum = 1000,
                        DelayPenalization = 100,
                        WrongPlatformPenalization = 100
                    };
                AddContract(contract);
                return IContractController.CustomContractResult.Ok;
            }

            throw new NotImplementedException(trainType.ToString());
        }

        /// <summary>
        /// Single entry point for putting a contract into the list. It refuses a duplicate by
        /// Equals, which the log reports as a contract-number clash, and fills a missing
        /// RoutingResult, using bidirectional routing for train types configured as bidirectional.
        /// It then computes offsets, inserts the contract at the front and rebuilds both end
        /// stations' balances.
        /// </summary>
        private bool AddContract(Contract contract)
        {
            if (Contracts.Any(c => c.Equals(contract)))
            {
                Debug.LogWarning($"Contract {contract} not added, already exists (by ContractNumber)");
                return false;
            }

            if (contract.RoutingResult == null)
            {
                contract.RoutingResult =
                    TrainTypeConfig.Bidirectional(contract.TrainType)
                        ? DetermineBidirectionalRouting(contract)
                        : DetermineNoShuntingRouting(contract);
            }
            contract.ComputeOffsets();
            Contracts.Insert(0, contract);
            UpdateBalances(contract);
            return true;
        }

        /// <summary>
        /// On disposal, the contract's CurrentTrain moves to the lowest-ordinal instance that is
        /// not disposed, or to null; the disposed train is filtered by its flag because the
        /// repository still lists it. Recurrent contracts continue past that only when a trial
        /// prototype is disposed, while one-off contracts always continue. A dialog then reports
        /// any contracted station the run skipped.
        /// </summary>
        private void TrainDisposed(object[] args)
        {
            Train.Train train = (Train.Train)args[0];
            Contract contract = train.Contract;
            if (contract == null)
            {
                return;
            }

            //It will take only the remaining existing instance
            //If there is no remaining instance, set to null, i.e. nothing to run
            contract.CurrentTrain = Deps.TrainRepository.GetTrainsByContract(contract)
                .OrderBy(t => t.OrdinalInContract)
                .FirstOrDefault(t => !t.Disposed); //Collection in repository not updated yet

            if (contract.ContractType == ContractType.Recurrent)
            {
                if (contract.Status != ContractStatus.TRIAL)
                {
                    //This method may also be invoked even if this rule did not pass
                    //So the method is idempotence for passed trains
                    return;
                }

                if (!train.IsPrototype)
                {
                    //The trial is completed with disposal of the first instance
                    return;
                }
            }

            // Each contracted stop consumes one matching actual visit through List.Remove, so
            // repeated stations are counted: contracted A, B, A against actual visits A, C matches
            // the first A and reports B and the second A as omitted.
            List<Station> visitedStations = train.ActualVisits.Select(visit => visit.Station).ToList();
            IEnumerable<ContractedStationVisit> contracted =
                new List<ContractedStationVisit> { contract.Origin, contract.MandatoryStop, contract.Destination }
                    .Where(v => v != null);
            List<Station> omittedStations = contracted
                .Select(visit => visit.Station)
                .Where(station => !visitedStations.Remove(station))
                .ToList();
            if (omittedStations.Count > 0)
            {
                GenericModal.ModalDialogBuilder builder = ModalDialogUiController
                    .CreateTopmostModalDialog()
                    .WithText(LsTrialFailOmittedStation,
                        contract.ContractNumber,
                        string.Join(", ", omittedStations.Select(station => station.Name)));
                // ForTrialTrain is set when the level was started to test one train; the revoke
                // dialog then offers a return to the editor instead of rejecting the contract.
                if (LevelController.StartSettings.ForTrialTrain != null)
                {
                    builder
                        .WithTitle(LsContractRevoked, contract.ContractNumber)
                        .WithButton(LsEditor,
                            () => SceneController.Get()
                                .EditLevel(LevelController.CurrentLevel?.LevelDefinition));
                }
                else
                {
                    builder
                        .WithTitle(LsEditorTrialContractRevoked, contract.ContractNumber)
                        .WithButton(LsContinue,
                            () => DeclineContractConditions(contract));
                }

                builder.Show();
            }
        }

        /// <summary>
        /// Runs when a contract train completes its schedule. A one-off contract is paid from the
        /// actual run, purged and removed. A prototype then either shows its trial times (editor
        /// trial start) or has its final contract offered. Any other instance counts as dispatched
        /// and turns the contract FULFILLED once MandatoryCount is reached; with a MandatoryCount
        /// of 3, the third finished instance does it.
        /// </summary>
        private void TrainScheduleFinished(object[] args)
        {
            Train.Train train = (Train.Train)args[0];
            if (train.Contract == null)
            {
                return;
            }

            Contract contract = train.Contract;

            if (contract.ContractType == ContractType.OneOff)
            {
                //Given computation is possibly not precise
                //as internal station buffer timing is just approximated
                //It also does not take into account penalization for wrong platform
                //Best to recalculate from the actual visits
                contract.RecalculateRewardFromTrain(train);

                //OneOff contract is accepted with one off-trace
                contract.Status = ContractStatus.PURGED;
                Remove(contract);
            }

            if (train.IsPrototype)
            {
                //Trial runs
                if (LevelController.StartSettings.ForTrialTrain != null)
                {
                    ShowEditorTrialTimes(contract);
                }
                else
                {
                    OfferFinalContract(contract);
                }
            }
            else
            {
                contract.DispatchedCount++;

                //Fully dispatched contracts not removed, as their UI item is still bound
                if (contract.DispatchedCount >= contract.MandatoryCount)
                {
                    contract.Status = ContractStatus.FULFILLED;
                }
            }
        }

        /// <summary>
        /// Editor trial result: the prototype's actual visits become its schedule, urban routing is
        /// refreshed and the reward recalculated, and the result is shown next to the level's trial
        /// train, looked up by reporting number. When CreateCustom yields null, nothing is shown.
        /// </summary>
        private void ShowEditorTrialTimes(Contract contract)
        {
            contract.Prototype.CreateScheduleFromRun(contract.Prototype.ActualVisits);
            if (contract.TrainType == TrainType.URBAN)
            {
                //graph results different because of boarding, see Train.BarrierDepartureTime
                contract.UpdateRoutingResultFromPrototype();
            }

            contract.RecalculateRewardFromTrain(contract.Prototype);
            ModalDialogUiController
                .CreateCustom<TrialTrainResultModal>()
                ?.Show(contract, Deps.TrainRepository.GetTrainByReportingNumber(Deps.LevelController.StartSettings.ForTrialTrain));
        }

        /// <summary>
        /// Decides the trial outcome in a normal game. The contract is revoked when the trial took
        /// longer than one period, measured from the first visit's From to now: with a 1 h period,
        /// a trial starting at 10:00 and finishing at 11:05 is revoked. Urban trials with two or
        /// fewer actual visits are revoked too. Otherwise the run becomes the prototype schedule,
        /// the reward is recomputed and the trial counts as one dispatched train.
        /// </summary>
        private void OfferFinalContract(Contract contract)
        {
            if (Deps.GameControllers.TimeController.CurrentTime - contract.Prototype.FirstVisited.From > contract.Period)
            {
                ModalDialogUiController.CreateStatic()
                    .WithTitle(LsContractRevoked, contract.ContractNumber)
                    .WithText(LsContractRevokedPeriodExceeded,
                        contract.Prototype.LastVisited.Station.Name, contract.ContractNumber, contract.Period.TotalHours)
                    .WithButton(LsContinue, () => DeclineContractConditions(contract))
                    .Show();
                return;
            }

            if (contract.TrainType == TrainType.URBAN && contract.Prototype.ActualVisits.Count <= 2)
            {
                ModalDialogUiController.CreateStatic()
                    .WithTitle(LsContractRevoked, contract.ContractNumber)
                    .WithText(LsContractRevokedUrbanScheduleShort,
                        contract.Prototype.LastVisited.Station.Name, contract.ContractNumber)
                    .WithButton(LsContinue, () => DeclineContractConditions(contract))
                    .Show();
                return;
            }

            contract.Prototype.CreateScheduleFromRun(contract.Prototype.ActualVisits);
            if (contract.TrainType == TrainType.URBAN)
            {
                //graph results different because of boarding, see Train.BarrierDepartureTime
                contract.UpdateRoutingResultFromPrototype();
            }
            contract.RecalculateRewardFromTrain(contract.Prototype);
            contract.DispatchedCount++; //instance finished its run and will not be scheduled

            // The contract is accepted without asking when the level definition sets
            // ConfirmEachContract to false or AutoAccept is on. With no current level the
            // comparison is false, so only AutoAccept applies. Otherwise the offer modal is shown.
            if (LevelController.CurrentLevel?.LevelDefinition.ConfirmEachContract == false || AutoAccept)
            {
                AcceptContractConditions(contract);
                Deps.NotificationController
                    .CreateSideNotification()
                    .Text(LsContractAutoAcceptedNotification,
                        contract.ContractNumber, contract.PaymentPerTrainActual, contract.PaymentPerTrainMaximum)
                    .CanBeDismissed(true)
                    .OnClickCallback(item => GameButtons.ShowContract(contract));
            }
            else
            {
                ModalDialogUiController.CreateCustom<OfferedContractModal>()?.Show(contract, false);
                Deps.EventManager.TriggerEvent(Deps.EventManager.OfferedContractShown);
            }
        }

        /// <summary>
        /// Draws random numbers until one is not used by any non-archived contract. The first 80 of
        /// the 100 tries use an upper bound of 999 and the last 20 use 9999, so a four-digit number
        /// can appear only after 80 collisions. After 100 collisions the method returns null.
        /// </summary>
        public int? GenerateContractNumber()
        {
            const int MAX_TRIES = 100;
            for (int i = 0; i < MAX_TRIES; i++)
            {
                // Use 4 digits at maximum (up to 9 999) for the 20% of the cases
                int candidate = RandomUtils.Random.Next(100, i < 80 ? 999 : 9999);
                if (Contracts.Any(c => !c.IsArchived && c.ContractNumber == candidate))
                {
                    continue;
                }
                else
                {
                    return candidate;
                }
            }

            return null;
        }

        /// <summary>
        /// Turns a finished trial into an accepted contract. It schedules the first recurrent copy
        /// from the prototype, sets ACCEPTED and rebuilds the balances, then stores the prototype's
        /// first and last scheduled visits as the contract's reference ends before raising the
        /// event.
        /// </summary>
        public void AcceptContractConditions(Contract contract)
        {
            ScheduleFromPrototype(contract.Prototype);
            contract.Status = ContractStatus.ACCEPTED;
            UpdateBalances(contract);

            contract.OriginFromPrototype = contract.Prototype.FirstScheduled;
            contract.DestinationFromPrototype = contract.Prototype.LastScheduled;

            Deps.EventManager.TriggerContractConditionsAccepted(contract);
        }

        /// <summary>
        /// Rejection can still be blocked by ContractRejectionConstraint or IsRejectable; the
        /// detail panel is hidden in either case when it exists.
        /// </summary>
        public void DeclineContractConditions(Contract contract)
        {
            Reject(contract);
            if (ObjectUtils.NotNull(DetailPanel))
            {
                DetailPanel.Hide();
            }
        }

        /// <summary>
        /// Builds an already accepted contract around a prepared schedule train, which becomes the
        /// prototype with ordinal 0 and is added to the train repository. The default research
        /// awards 1 and 0 are passed on, together with an expected average speed of 33.
        /// </summary>
        public Contract CreateAcceptedContractFromSchedule(Train.Train schedule, TrainType trainType, ReuseMode reuseMode, int contractNumber,
            bool stopsAtEveryStation, TimeSpan period,
            int mandatoryCount, int? maxCount,
            int paymentPerTrain, int delayPenalization, int wrongPlatformPenalization,
            int primaryResearchPoints = 1, int secondaryResearchPoints = 0, ContractType type = ContractType.Recurrent)
        {
            Contract contract = CreateContractFromSchedule(ContractStatus.ACCEPTED, schedule, trainType, reuseMode, contractNumber, stopsAtEveryStation,
                period, mandatoryCount, maxCount,
                paymentPerTrain, delayPenalization, wrongPlatformPenalization,
                primaryResearchPoints, secondaryResearchPoints, 33, type);

            //Shift back by the period (to obey contract rules in time)
            foreach (StationVisit visit in schedule.ScheduledVisits)
            {
                // The prototype is kept one period earlier than the given schedule, and instance
                // copies are created from it using contract.NextOffset; for example, a schedule at
                // 12:00 with a 1 h period is stored at 11:00.
                visit.From -= period;
                visit.To -= period;
            }

            schedule.Contract = contract;
            schedule.OrdinalInContract = 0;

            contract.Prototype = schedule;
            Deps.TrainRepository.AddTrain(schedule);

            // The first instance is scheduled right away and becomes the current train; it is null
            // when the contract's MaxCount is already reached.
            Train.Train task = ScheduleNextInstance(contract);
            contract.CurrentTrain = task;

            return contract;
        }

        /// <summary>
        /// Derives the contracted visits from a schedule: the first and last scheduled visits
        /// become origin and destination, each with a dwell of To minus From and its terminus flag.
        /// With exactly three visits the middle one is the mandatory stop, with more than three the
        /// one at index 2, and with two there is none; visits A, B, C, D give C.
        /// </summary>
        public Contract CreateContractFromSchedule(ContractStatus status, Train.Train schedule, TrainType trainType, ReuseMode reuseMode, int contractNumber,
            bool stopsAtEveryStation,
            TimeSpan period, int mandatoryCount, int? maxCount,
            int paymentPerTrain, int delayPenalization, int wrongPlatformPenalization,
            int primaryResearchPoints, int secondaryResearchPoints, int? expectedAvgSpeed,
            ContractType type = ContractType.Recurrent)
        {
            ContractedStationVisit origin = ContractedVisitFromStationVisit(schedule.FirstScheduled);
            ContractedStationVisit destination = ContractedVisitFromStationVisit(schedule.LastScheduled);
            ContractedStationVisit mandatoryStop = null;
            if (schedule.ScheduledVisits.Count == 3)
            {
                mandatoryStop = ContractedVisitFromStationVisit(schedule.ScheduledVisits[1]);
            }
            else if (schedule.ScheduledVisits.Count > 3)
            {
                mandatoryStop = ContractedVisitFromStationVisit(schedule.ScheduledVisits[2]);
            }

            Contract contract = new Contract(null, type, trainType, reuseMode, contractNumber,
                origin, destination, mandatoryStop,
                stopsAtEveryStation,
                period, mandatoryCount, maxCount, expectedAvgSpeed)
                {
                    Status = status,
                    PaymentPerTrainActual = paymentPerTrain,
                    PaymentPerTrainMaximum = paymentPerTrain,
                    DelayPenalization = delayPenalization,
                    WrongPlatformPenalization = wrongPlatformPenalization,
                    OriginFromPrototype = schedule.FirstScheduled,
                    DestinationFromPrototype = schedule.LastScheduled,
                    PrimaryResearchAward = primaryResearchPoints,
                    SecondaryResearchAward = secondaryResearchPoints
                };

            AddContract(contract);
            return contract;
        }

        /// <summary>
        /// Builds the visit for a custom contract; only commuter is supported. The terminus flag is
        /// true only for a destination that is not a border station.
        /// </summary>
        public ContractedStationVisit CustomStationVisit(Station station, TrainType trainType, bool destination)
        {
            if (trainType == TrainType.COMMUTER)
            {
                //Values unused for commuter
                return new ContractedStationVisit(station, TrainController.DefaultStopDuration,
                    !station.BorderStation && destination);
            }

            throw new NotImplementedException(trainType.ToString());
        }

        /// <summary>
        /// Only recurrent contracts that are still in the list get a scheduled copy here.
        /// </summary>
        private void ScheduleFromPrototype(Train.Train prototype)
        {
            Contract contract = prototype.Contract;
            if (contract == null || !Contracts.Contains(contract))
            {
                return;
            }

            if (contract.ContractType == ContractType.Recurrent)
            {
                ScheduleNextInstance(contract);
            }
        }

        /// <summary>
        /// Creates the next timetable copy of the prototype. A rejected contract gets nothing, and
        /// a contract whose MaxCount is already reached is purged instead. The ordinal is
        /// ScheduledCount + 1, so after 2 scheduled copies it is instance 3, numbered by
        /// TrainNumber and shifted by NextOffset. A first visit already at or before the current
        /// time is adjusted to it with AdjustFromTo.
        /// </summary>
        public Train.Train ScheduleNextInstance(Contract contract)
        {
            if (contract.Status == ContractStatus.REJECTED)
            {
                return null;
            }

            if (contract.MaxCount != null && contract.ScheduledCount >= contract.MaxCount)
            {
                contract.Status = ContractStatus.PURGED;
                UpdateBalances(contract);
                return null;
            }

            int trainOrdinal = contract.ScheduledCount + 1;
            TimeSpan offset = contract.NextOffset;
            string uuid = contract.TrainNumber(trainOrdinal);
            Train.Train trainInstance = contract.Prototype.CreateCopy(uuid, offset);
            trainInstance.OrdinalInContract = trainOrdinal;

            TimeSpan currentTime = Deps.GameControllers.TimeController.CurrentTime;
            StationVisit firstScheduled = trainInstance.FirstScheduled;
            if (firstScheduled.From <= currentTime)
            {
                firstScheduled.AdjustFromTo(currentTime);
            }
            // ScheduledCount is raised only after the copy is in the timetable, so NextOffset
            // above was read for the previous count.
            Deps.Timetable.AddTrain(trainInstance);

            contract.ScheduledCount = trainOrdinal;
            return trainInstance;
        }

        /// <summary>
        /// Copies a manual time change of one visit from adjustedTrain to the prototype and to
        /// every other train of the same contract, at the same visit index, with the same From and
        /// To deltas and the new platform. adjustedTrain itself is put into the set first and is
        /// skipped. Afterwards the reward is recalculated from adjustedTrain.
        /// </summary>
        public void ApplyStationVisitAdjustment(StationVisit adjustBy, Train.Train adjustedTrain, TimeSpan fromAdjustment, TimeSpan toAdjustment)
        {
            Contract contract = adjustedTrain.Contract;
            if (contract == null)
            {
                return;
            }

            int visitOrdinal = adjustedTrain.ScheduledVisitOrdinal(adjustBy);
            ISet<Train.Train> adjusted = new HashSet<Train.Train>
            {
                adjustedTrain
            };

            // With notBefore null (the prototype) the change always applies. For instances, From
            // moves only when the new From lies after notBefore and after the previous visit's To,
            // and the platform changes with it. To moves only when the new To lies after notBefore
            // and, for a stopping visit, differs from the current From. Example: at 10:00, a visit
            // 10:05–10:07 after a visit ending before 10:08, shifted by +3 min, becomes
            // 10:08–10:10.
            void ApplyAdjustment(Train.Train train, TimeSpan? notBefore)
            {
                if (adjusted.Contains(train))
                {
                    //already adjusted
                    return;
                }

                StationVisit sv = train.ScheduledVisits[visitOrdinal];
                bool nonStop = sv.NonStop;
                bool fromChanged = false;
                bool toChanged = false;

                TimeSpan from = sv.From.Add(fromAdjustment);
                TimeSpan to = sv.To.Add(toAdjustment);
                if (notBefore == null
                    || (notBefore != null && from > notBefore.Value
                        && (visitOrdinal == 0
                            || (visitOrdinal > 0
                                && train.ScheduledVisits[visitOrdinal - 1].To < from))))
                {
                    sv.From += fromAdjustment;
                    sv.Platform = adjustBy.Platform;
                    fromChanged = true;
                }

                if (notBefore == null
                    || (notBefore != null && to > notBefore.Value
                        && ((!nonStop && to != sv.From) || nonStop)))
                {
                    sv.To += toAdjustment;
                    toChanged = true;
                }

                // Results that break the visit's shape are undone: a non-stop visit must keep From
                // equal to To, and a stopping visit must keep From before To. Only trains with a
                // kept change are marked and reported through TrainScheduleChanged.
                if ((nonStop && sv.From != sv.To) || (!nonStop && sv.From >= sv.To))
                {
                    //ignore intransitive results
                    //revert and do not apply for the respective train
                    if (fromChanged)
                    {
                        sv.From -= fromAdjustment;
                    }

                    if (toChanged)
                    {
                        sv.To -= toAdjustment;
                    }

                    fromChanged = toChanged = false;
                }

                if (fromChanged || toChanged)
                {
                    adjusted.Add(train);
                    Ctx.Deps.EventManager.TriggerTrainScheduleChanged(train, sv);
                }
            }

            ApplyAdjustment(contract.Prototype, null);
            foreach (Train.Train train in Deps.TrainRepository.GetTrainsByContract(contract))
            {
                ApplyAdjustment(train, Deps.GameControllers.TimeController.CurrentTime);
            }

            contract.RecalculateRewardFromTrain(adjustedTrain);
        }

        /// <summary>
        /// Applies a vehicle-order reversal to the prototype and to instances that are neither on
        /// board nor disposed, so later dispatches get the new order while running and finished
        /// trains keep theirs.
        /// </summary>
        public void ApplyVehiclesReversingAdjustment(Train.Train adjustedTrain)
        {
            Contract contract = adjustedTrain.Contract;
            if (contract == null)
            {
                return;
            }

            ISet<Train.Train> adjusted = new HashSet<Train.Train>
            {
                adjustedTrain
            };

            void ApplyAdjustment(Train.Train train, bool notDispatchedOnly)
            {
                if (adjusted.Contains(train))
                {
                    //already adjusted
                    return;
                }

                if (notDispatchedOnly)
                {
                    if (train.OnBoard || train.Disposed)
                    {
                        return;
                    }
                }

                train.Vehicles.Reverse();
                adjusted.Add(train);
            }

            ApplyAdjustment(contract.Prototype, false);
            foreach (Train.Train train in Deps.TrainRepository.GetTrainsByContract(contract))
            {
                ApplyAdjustment(train, true);
            }
        }


        /// <summary>
        /// The dwell is the scheduled time between the visit's From and To.
        /// </summary>
        private static ContractedStationVisit ContractedVisitFromStationVisit(StationVisit originVisit)
        {
            return new ContractedStationVisit(originVisit.Station, originVisit.To - originVisit.From,
                    originVisit.Terminus);
        }

        /// <summary>
        /// When a train of an ACCEPTED contract spawns, the contract becomes MANDATORY; other
        /// statuses are left unchanged.
        /// </summary>
        private void TrainSpawned(object[] args)
        {
            Train.Train train = (Train.Train)args[0];
            Contract contract = train.Contract;
            if (contract != null && contract.Status == ContractStatus.ACCEPTED)
            {
                contract.Status = ContractStatus.MANDATORY;
            }
        }

        /// <summary>
        /// Rejection runs in this order: constraint check, IsRejectable, release of the urban
        /// coach-yard slot reserved in NewContract, capture of both end coach-yard balances,
        /// removal from the list, REJECTED status, timetable and train cleanup, disposal of a
        /// prototype still in its origin, and finally the ContractRejected event with the old
        /// status and both balances.
        /// </summary>
        public void Reject(Contract contract)
        {
            if (ContractRejectionConstraint != null && !ContractRejectionConstraint(contract))
            {
                ModalDialogUiController.CreateCustom<StopContractRejectionModal>()?.Show();
                return;
            }

            if (!contract.IsRejectable)
            {
                return;
            }

            CoachYard coachYard = contract.Origin.Station.CoachYard;
            if (contract.TrainType == TrainType.URBAN && coachYard != null)
            {
                coachYard.StoredTrainsCount[TrainType.URBAN]--;
                coachYard.BoardCoachYard.Refresh();
            }

            // Read before Remove; a missing prototype, station or coach yard yields null.
            Balance? fromBalance = contract.Prototype?.FirstScheduled.Station?.CoachYard?.Balance;
            Balance? toBalance = contract.Prototype?.LastScheduled.Station?.CoachYard?.Balance;

            Remove(contract);
            ContractStatus oldStatus = contract.Status;
            contract.Status = ContractStatus.REJECTED;

            Deps.Timetable.RemoveTrainsByContract(contract);
            Deps.TrainRepository.GetTrainsByContract(contract).ForEach(t => t.ContractRejected());
            if (contract.PrototypeInOrigin)
            {
                Deps.GameControllers.TrainSpawnController.DisposeTrain(contract.Prototype);
            }

            Deps.EventManager.TriggerEvent(Deps.EventManager.ContractRejected, contract, oldStatus, fromBalance, toBalance);
        }

        /// <summary>
        /// Removal always rebuilds the end stations' balances, so they stop counting this contract.
        /// </summary>
        private void Remove(Contract contract)
        {
            Contracts.Remove(contract);
            UpdateBalances(contract);
        }

        /// <summary>
        /// Used by AddContract for train types not configured as bidirectional; passes origin, the
        /// optional mandatory stop and destination to the game board.
        /// </summary>
        public DistanceMatrix<Station, AutoBlock>.RoutingResult
            DetermineNoShuntingRouting(Contract randomContract)
        {
            return Deps.GameBoard.DetermineNoShuntingRouting(randomContract.Origin.Station,
                randomContract.MandatoryStop?.Station, randomContract.Destination.Station);
        }
        
        public DistanceMatrix<Station, AutoBlock>.RoutingResult DetermineBidirectionalRouting(Contract contract)
        {
            return Deps.GameBoard.DetermineBidirectionalRouting(contract.Origin.Station,
                contract.MandatoryStop?.Station, contract.Destination.Station);
        }

        /// <summary>
        /// Resets state for a new game: balances of the cached stations, the contract list, every
        /// filter flag back to true and both filter values to null. AutoAccept, GenerationEnabled
        /// and disabledReason keep their values.
        /// </summary>
        public void Clear()
        {
            ClearBalances();
            Contracts.Clear();

            RecurrentICEnabled = true;
            RecurrentCommuterEnabled = true;
            RecurrentUrbanEnabled = true;
            OneTimeFreightEnabled = true;
            OneTimeICEnabled = true;
            DirectionThroughEnabled = true;
            DirectionInEnabled = true;
            DirectionOutEnabled = true;

            MinimumReward = null;
            MandatoryStation = null;
        }

        /// <summary>
        /// Starts a contract by building its train. For contract number 123 the train number is the
        /// type prefix followed by 1230, and the train starts at the current time rounded up to the
        /// next minute, with the contracted visits and the default vehicles for its type. Recurrent
        /// contracts enter TRIAL and one-off contracts MANDATORY, and the train is spawned at once.
        /// The detail panel opens on the train, and also on the origin coach yard for reuse
        /// contracts that have one.
        /// </summary>
        public void AcceptContract(Contract contract)
        {
            TrainBuilder builder =
                new TrainBuilder(TrainTypeConfig.Prefix(contract.TrainType) + contract.ContractNumber.ToString() + "0",
                        TimeController.CeilToNextMinute(Deps.GameControllers.TimeController.CurrentTime, TimeSpan.Zero))
                    .ForContract(contract, contract.ContractType == ContractType.Recurrent)
                    .HavingMaxSpeed(contract.MaxSpeed);

            builder.WithContractedStationVisit(contract.Origin);
            if (contract.MandatoryStop != null)
            {
                builder.WithContractedStationVisit(contract.MandatoryStop);
            }

            builder.WithContractedStationVisit(contract.Destination);
            builder.HavingVehicles(TrainBuilder.ConstructVehicles(contract.TrainType));
            Train.Train train = builder.Build();

            Deps.EventManager.TriggerEvent(Deps.EventManager.ContractAccepted, contract);

            contract.Prototype = train;
            contract.CurrentTrain = train;

            if (contract.ContractType == ContractType.Recurrent)
            {
                contract.Status = ContractStatus.TRIAL;
                Deps.EventManager.TriggerEvent(Deps.EventManager.ContractTrialRun, contract);
            }
            else
            {
                contract.Status = ContractStatus.MANDATORY;
            }

            //The trial run
            Deps.GameControllers.TrainSpawnController.TrainFromContract(contract);

            bool reuseToCoachYard = contract.IsReuseType && contract.Origin.Station.CoachYard != null
                                                         && contract.Origin.Station.CoachYard.BoardCoachYard !=
                                                         null;
            if (reuseToCoachYard)
            {
                DetailPanel.ShowTrain(train, false);
                DetailPanel.ShowCoachYard(contract.Origin.Station.CoachYard);
            }
            else
            {
                DetailPanel.ShowTrain(train, true);
            }

            // The ongoing-contracts statistic counts active contracts after this contract's status
            // has changed.
            UpdateBalances(contract);
            Ctx.Deps.AchievementController.UpdateStat(AchievementController.StatIdentifier.StatContractsOngoing,
                IntStatVal.Of(Contracts.Count(con => con.IsActive)));
        }

        /// <summary>
        /// Both end stations rebuild their balances from the whole list; a station without
        /// ContractBalances is skipped.
        /// </summary>
        private void UpdateBalances(Contract contract)
        {
            contract.Origin.Station.ContractBalances?.InitFrom(Contracts);
            contract.Destination.Station.ContractBalances?.InitFrom(Contracts);
        }

        /// <summary>
        /// Only stations in the cached contractStations list are reset.
        /// </summary>
        private void ClearBalances()
        {
            foreach (Station station in contractStations)
            {
                station.ContractBalances.Init();
            }
        }

        /// <summary>
        /// Rebuilds a missing prototype from a live instance. The instance's visits are shifted
        /// back by Period times its ordinal: ordinal 3 with a 1 h period shifts them back 3 h. The
        /// vehicles are deep-copied, and the result is stored as the ordinal-0 prototype with the
        /// saved UUID, if there is one.
        /// </summary>
        private void ReconstructPrototype(Contract contract, Train.Train currentTrain, string uuid = null)
        {
            TimeSpan offset = TimeSpan.Zero;
            for (int i = 0; i < currentTrain.OrdinalInContract; i++)
            {
                offset += contract.Period;
            }

            List<StationVisit> scheduled = new List<StationVisit>();
            foreach (StationVisit visit in currentTrain.ScheduledVisits)
            {
                scheduled.Add(visit.ShiftedCopyForNewTrain(offset.Negate()));
            }

            Train.Train train = new Train.Train(uuid,
                contract.TrainNumber(0), contract.MaxSpeed / 3.6f,
                scheduled, Vehicle.DeepCopy(currentTrain.Vehicles, !currentTrain.VehiclesInOriginalOrder),
                vehiclesInOriginalOrder: true, isPrototype: true,
                contract: contract);
            Deps.TrainRepository.AddTrain(train);
            contract.Prototype = train;
        }

        /// <summary>
        /// For active, non-trial contracts that have a prototype, refreshes the urban routing and
        /// recalculates the reward from the prototype.
        /// </summary>
        public void RecalculateDistancesAndRewards()
        {
            foreach (Contract contract in ActiveContracts)
            {
                if (contract.Status != ContractStatus.TRIAL && contract.Prototype != null)
                {
                    if (contract.TrainType == TrainType.URBAN)
                    {
                        contract.UpdateRoutingResultFromPrototype();
                    }

                    contract.RecalculateRewardFromTrain(contract.Prototype);
                }
            }
        }

        /// <summary>
        /// Serializable snapshot of the controller: saved contracts, AutoAccept, disabledReason and
        /// the auto-manager filters, with the mandatory station kept as a station reference.
        /// </summary>
        [Serializable]
        public class SavedContractController
        {
            private readonly List<Contract.SavedContract> contracts;
            private readonly bool autoAccept;
            private readonly int disableReason;
            /// <summary>
            /// The constructor always writes true; null means the data carried no filter values,
            /// and Load then enables every corresponding filter.
            /// </summary>
            private readonly bool? containsEnableValues;
            private readonly bool? containsDirectionValues;

            private readonly bool recurrentICEnabled;
            private readonly bool recurrentCommuterEnabled;
            private readonly bool recurrentUrbanEnabled;
            private readonly bool oneTimeFreightEnabled;
            private readonly bool oneTimeICEnabled;
            private readonly bool directionThroughEnabled;
            private readonly bool directionInEnabled;
            private readonly bool directionOutEnabled;
            private readonly int? minimumReward;
            private readonly SavedStationReference mandatoryStation;

            private SavedContractController()
            {
                //For serialization
            }

            public SavedContractController(ContractController contractController)
            {
                contracts = contractController.Contracts
                    .Select(contract => new Contract.SavedContract(contract)).ToList();
                autoAccept = contractController.AutoAccept;
                disableReason = contractController.disabledReason;

                recurrentICEnabled = contractController.RecurrentICEnabled;
                recurrentCommuterEnabled = contractController.RecurrentCommuterEnabled;
                recurrentUrbanEnabled = contractController.RecurrentUrbanEnabled;
                oneTimeFreightEnabled = contractController.OneTimeFreightEnabled;
                oneTimeICEnabled = contractController.OneTimeICEnabled;
                directionThroughEnabled = contractController.DirectionThroughEnabled;
                directionInEnabled = contractController.DirectionInEnabled;
                directionOutEnabled = contractController.DirectionOutEnabled;

                minimumReward = contractController.MinimumReward;
                mandatoryStation = contractController.MandatoryStation == null
                    ? null
                    : new SavedStationReference(contractController.MandatoryStation);

                containsEnableValues = true;
                containsDirectionValues = true;
            }

            /// <summary>
            /// Replaces the contract list with the saved contracts that are offered or active,
            /// leaving out fulfilled one-off contracts, and adds each through AddContract. It then
            /// recreates the generator and restores the flags. initialized is set, so FixedUpdate
            /// skips its initialization block.
            /// </summary>
            public void Load(ContractController contractController)
            {
                contractController.Contracts.Clear();
                contractController.initialized = true;
                contractController.Contracts = new List<Contract>();
                contracts.Select(savedContract => savedContract.Load())
                    .Where(contract => contract.IsOffered || contract.IsActive)
                    .Where(contract => contract.ContractType != ContractType.OneOff
                                       || contract.Status != ContractStatus.FULFILLED)
                    .ForEach(contract => contractController.AddContract(contract));
                contractController.ContractGenerator = new ContractGenerator(contractController);
                contractController.AutoAccept = autoAccept;
                contractController.disabledReason = disableReason;

                contractController.RecurrentICEnabled = containsEnableValues == null || recurrentICEnabled;
                contractController.RecurrentCommuterEnabled = containsEnableValues == null || recurrentCommuterEnabled;
                contractController.RecurrentUrbanEnabled = containsEnableValues == null || recurrentUrbanEnabled;
                contractController.OneTimeFreightEnabled = containsEnableValues == null || oneTimeFreightEnabled;
                contractController.OneTimeICEnabled = containsEnableValues == null || oneTimeICEnabled;
                contractController.DirectionThroughEnabled = containsDirectionValues == null || directionThroughEnabled;
                contractController.DirectionInEnabled = containsDirectionValues == null || directionInEnabled;
                contractController.DirectionOutEnabled = containsDirectionValues == null || directionOutEnabled;
                contractController.MinimumReward = minimumReward;
                contractController.MandatoryStation = mandatoryStation?.Load();
            }

            /// <summary>
            /// Attaches trains to loaded recurrent, active contracts: the prototype comes from the
            /// save, and the current train from currentTrain or else currentBaseTrain. A contract
            /// with neither prototype nor current train, or with no saved scheduledCount and no
            /// current train, is removed and counted as an error; the count is reported in one side
            /// notification.
            /// </summary>
            public void LoadTrains(ContractController contractController)
            {
                int errors = 0;
                contracts.ForEach(savedContract =>
                {
                    Contract loadedContract = savedContract.GetLoaded();

                    if (loadedContract == null)
                    {
                        return; //not loaded, not active (OneOff) or missing prototype (obsolete savegame)
                    }

                    if (loadedContract.ContractType == ContractType.OneOff)
                    {
                        return;
                    }

                    if (!loadedContract.IsActive)
                    {
                        return;
                    }

                    if (savedContract.prototype != null)
                    {
                        loadedContract.Prototype = savedContract.prototype.Load();
                    }

                    loadedContract.CurrentTrain = savedContract.currentTrain?.Load()
                                                  ?? savedContract.currentBaseTrain?.Load();

                    if (loadedContract.Prototype == null && loadedContract.CurrentTrain == null
                        || savedContract.scheduledCount == null && loadedContract.CurrentTrain == null)
                    {
                        contractController.Remove(loadedContract);
                        errors++;
                        return;
                    }

                    // Without a saved scheduledCount the current train's ordinal is used; the
                    // check above guarantees a current train in that case.
                    loadedContract.ScheduledCount = savedContract.scheduledCount ?? loadedContract.CurrentTrain.OrdinalInContract!.Value;

                    if (loadedContract.Prototype != null)
                    {
                        return; //normal case
                    }

                    // Reached only when the prototype is missing but a current train exists; the
                    // prototype is rebuilt from that train.
                    contractController.ReconstructPrototype(loadedContract, loadedContract.CurrentTrain, savedContract.prototype?.Uuid);
                });

                if (errors > 0)
                {
                    contractController.Deps.NotificationController.CreateSideNotification()
                        .Text(contractController.LsContractLoadErrors, errors)
                        .CanBeDismissed(true)
                        .OnClickCallback(item => contractController.GameButtons.ShowActiveContracts());
                }
            }
        }

        /// <summary>
        /// Localized texts for the dialogs and notifications above; each use passes its own
        /// formatting arguments.
        /// </summary>
        public Utils.CachedLocalizedString LsContractRevoked;
        public Utils.CachedLocalizedString LsContractRevokedPeriodExceeded;
        public Utils.CachedLocalizedString LsContractRevokedUrbanScheduleShort;
        public Utils.CachedLocalizedString LsContractAutoAcceptedNotification;
        public Utils.CachedLocalizedString LsEditorTrialContractRevoked;
        public Utils.CachedLocalizedString LsEditor;
        public Utils.CachedLocalizedString LsContinue;
        public Utils.CachedLocalizedString LsContractLoadErrors;

        public Utils.CachedLocalizedString LsTrialFailOmittedStation;
    }
}
