/*
 * Plays an endless Economy version of the two-station level to check contracts and the panels
 * around them. StartEconomyTwoStations rewrites the level text before playing it. Each test then
 * runs the clock with Time25 and waits a bounded number of frames for offers, waiting trains or
 * notifications, then acts through the contracts panels, the overview, a train's detail and the
 * hints dialog. TimeZero stops the clock wherever offers or the schedule must stay as they are.
 * The private helpers find a train's overview row, a schedule shift button and the hint content
 * pieces that are showing, and EventHint registers a hint that a game event brings up.
 */
using System;
using System.Linq;
using System.Threading;
using Game;
using Game.Context;
using Game.Contract;
using Game.Hints;
using Game.Hud;
using Game.Hud.Detail;
using Game.Hud.Detail.Overview;
using Game.Hud.Detail.TrainPanel;
using Game.Hud.LeftPanel;
using Game.Hud.Menu;
using Game.Railroad;
using Game.Schedule;
using Game.Time;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Research = Game.ResearchController.Research;

namespace Tests
{
    public class EconomyTests : GameTest
    {
        [Fact]
        public void AnOfferedContractsTrialRunEndsInItsAutoAcceptedNotificationBesideTheBoardWhichOpensTheContractAndIsDismissed()
        {
            IControllers deps = StartEconomyTwoStations();
            var contracts = (ContractController)deps.GameControllers.ContractController;
            var spawn = (TrainSpawnController)deps.GameControllers.TrainSpawnController;
            ((TimeController)deps.GameControllers.TimeController).Time25();
            // Up to 60000 frames are allowed for the first offer to appear.
            EngineLoop.RunUntil(() => contracts.OfferedContracts.Any(), 60000);
            Contract offered = contracts.OfferedContracts.First();

            // Rows are built after the panel opens, so the offer's row is looked for over up to 40
            // frames; the assignment inside the condition keeps the row that was found.
            PointerClick(Element((GameButtons)deps.GameButtons, nameof(GameButtons.ShowContracts)));
            NewContractItem row = null;
            EngineLoop.RunUntil(() => (row = UnityEngine.Object.FindObjectsOfType<NewContractItem>().FirstOrDefault(r => r.Item == offered)) != null, 40);
            Assert.True(row.AcceptButton.interactable);
            PointerClick(row.AcceptButton);
            // Accepting an offer puts it on trial rather than accepting it outright.
            Assert.Equal(ContractStatus.TRIAL, offered.Status);

            EngineLoop.RunUntil(() => spawn.WaitingTrains.Any(t => t.Contract == offered), 2000);
            Game.Train.Train train = spawn.WaitingTrains.First(t => t.Contract == offered);
            SelectWaitingTrain(train);
            // The trial train is selected and taken in at its first scheduled station. The
            // platform is the one its first stop names, or platform 1 when it names none.
            Click(PlatformMiddle(train.FirstScheduled.Station.Tracks[train.FirstScheduled.PlatformNumber ?? 1]), 10);
            Assert.True(train.OnBoard);

            // Its exit signal clicked, the trial runs to the other station and leaves; the level confirms no contract, so it is accepted with a side notification.
            var exit = ExitSignal(train);
            Click(exit.GetBoardNode().transform.position);
            Game.Hud.Notification.NotificationItem note = null;
            // Up to 20000 frames are allowed for the run to finish and a notification to appear.
            EngineLoop.RunUntil(() => (note = UnityEngine.Object.FindObjectOfType<Game.Hud.Notification.NotificationItem>()) != null, 20000);
            Assert.Equal(ContractStatus.ACCEPTED, offered.Status);

            // The notification lies beside the board: the exit signal in the screen's middle takes a click.
            Click(exit.GetBoardNode().transform.position);
            Assert.Equal(Node.State.Allocated, exit.AllocationState);
            // A click on its text opens the contract; its dismiss button removes it.
            UiClick(note.MainText.transform.position, note.ClickButton.gameObject);
            var buttons = (GameButtons)deps.GameButtons;
            Assert.True(buttons.ActiveContractsPanel.IsShown());
            // The active contracts list opens already filtered by the contract's number.
            Assert.Equal(offered.ContractNumber.ToString(), buttons.ActiveContractsPanel.GetComponent<ActiveContractsPanel>().ReportingNumberFilterField.text);
            PointerClick(note.DismissButton.GetComponent<UnityEngine.UI.Button>());
            // The dismissed item is destroyed, which Unity's overloaded null check reports as
            // null.
            Assert.True(note == null);
        }

        [Fact]
        public void ResearchPointsSpentOnOfferedContractsLetMoreContractsBeOffered()
        {
            IControllers deps = StartEconomyTwoStations();
            var contracts = (ContractController)deps.GameControllers.ContractController;
            var time = (TimeController)deps.GameControllers.TimeController;
            IResearchController research = deps.ResearchController;
            time.Time25();
            // The clock runs until the offer limit is reached, then stops so the game's time
            // starts no new offer.
            EngineLoop.RunUntil(() => contracts.LimitReached, 60000);
            time.TimeZero();
            // Offers are generated off the main thread: those under way may overshoot the limit and are turned down with their Reject button.
            for (int i = 0; i < 50; i++)
            {
                // Fifty short sleeps, each with a frame, give offers started on other threads time
                // to arrive.
                Thread.Sleep(10);
                EngineLoop.Frame();
            }
            PointerClick(((GameButtons)deps.GameButtons).ContractsButton);
            // Keeps the first three offers and rejects each one beyond them through its row's
            // button. The loop runs over a copy made by ToList, so rejections cannot disturb it.
            foreach (Contract extra in contracts.OfferedContracts.Skip(3).ToList())
            {
                PointerClick(UnityEngine.Object.FindObjectsOfType<NewContractItem>().Single(r => r.Item == extra).RejectButton);
            }
            time.Time25();
            // With the clock running again for 2000 frames the count stays at three, which is the
            // limit before the research.
            EngineLoop.Run(2000);
            Assert.Equal(3, contracts.OfferedContracts.Count());

            ResearchController.ResearchItem item = research.GetResearchItem(Research.OfferedContracts);
            // Not researchable without points; adding exactly PrimaryPointsNeeded makes it
            // researchable.
            Assert.False(research.CanResearch(Research.OfferedContracts));
            // A contract train run on time pays its points this way.
            deps.GameControllers.Wallet.AddResearchPointsPrimary(item.PrimaryPointsNeeded);
            Assert.True(research.CanResearch(Research.OfferedContracts));
            // What the research detail's Upgrade button does (ResearchDetail.ResearchClicked).
            deps.GameControllers.Wallet.AddResearchPointsPrimary(-item.PrimaryPointsNeeded);
            research.CompleteResearch(Research.OfferedContracts);

            // After the research more than three offers appear, within 30000 frames.
            EngineLoop.RunUntil(() => contracts.OfferedContracts.Count() > 3, 30000);
            Assert.True(contracts.OfferedContracts.Count() > 3);
        }

        [Fact]
        public void TheOverviewShowsAContractsNextRunsBeforeTheyEnterAndASlotOpensItsRunsDetail()
        {
            IControllers deps = StartEconomyTwoStations();
            // A few frames let the overview fill its upcoming-train slots.
            EngineLoop.Run(5);
            DetailPanel detail = deps.GameControllers.DetailPanel;
            var upcoming = detail.OverviewPanel.GetComponentInChildren<OverviewUpcomingTrain>();
            // The timetable holds two runs to prepare. They fill the first two slots in order, and
            // the third slot stays hidden.
            Game.Train.Train[] runs = deps.Timetable.GetNextTrainToPrepare().ToArray();
            Assert.Equal(2, runs.Length);
            Assert.Equal(runs[0].ReportingNumber, upcoming.NextTrain.Number.text);
            Assert.Equal(runs[1].ReportingNumber, upcoming.NextTrain2.Number.text);
            Assert.False(upcoming.NextTrain3.gameObject.activeSelf);

            // Clicking the second slot opens that run's detail.
            PointerClick(upcoming.NextTrain2.ItemButton);
            Assert.True(detail.TrainDetail.IsShown());
            Assert.Equal(runs[1], detail.TrainDetail.Train);
        }

        [Fact]
        public void TheOverviewListsAWaitingRunThenOnTheBoardAndItsDetailMovesToTheContractsNextRun()
        {
            IControllers deps = StartEconomyTwoStations();
            DetailPanel detail = deps.GameControllers.DetailPanel;
            Game.Train.Train run = WaitingTrain();
            // Twenty frames let the overview list refresh before the row is looked up; Row throws
            // unless exactly one row shows the run.
            EngineLoop.Run(20);
            OverviewTrainItem row = Row(detail, run);
            Assert.Equal(row.LsTrainWaitingToEnter.GetLocalizedString(), row.State.text);

            PointerClick(row.ItemButton);
            Assert.True(detail.TrainDetail.IsShown());
            Assert.Equal(run, detail.TrainDetail.Train);
            // The navigator's next button moves to the run of the same contract whose ordinal is
            // one higher.
            var navigator = detail.TrainDetail.TrainInstancesNavigator;
            Assert.True(navigator.PreviousInstance.gameObject.activeSelf);
            PointerClick(navigator.NextInstance);
            Game.Train.Train next = detail.TrainDetail.Train;
            Assert.Equal(run.Contract, next.Contract);
            Assert.Equal(run.OrdinalInContract + 1, next.OrdinalInContract);
            // The contract has no later run yet: the next button refuses and says so.
            Assert.False(navigator.NextInstance.interactable);
            Assert.True(navigator.HasNotNextInstance.enabled);
            PointerClick(navigator.NextInstance);
            Assert.Equal(next, detail.TrainDetail.Train);

            // Back on the waiting run, taken in by the detail's platform button; the overview lists it on the board.
            PointerClick(navigator.PreviousInstance);
            // The first track button of the enter panel takes the run onto the board.
            PointerClick(detail.TrainDetail.TrainEnterPanel.TrackSelector.TrackButtons[0]);
            Assert.True(run.OnBoard);
            // A click on the empty board goes back to the overview.
            Click(Cell(8, 3), 20);
            Assert.True(detail.OverviewPanel.IsShown());
            // The row now shows a state other than waiting to enter.
            Assert.NotEqual(row.LsTrainWaitingToEnter.GetLocalizedString(), Row(detail, run).State.text);
        }

        [Fact]
        public void AContractRunsTimesShiftAMinuteEitherWayAndAShiftIntoThePastOrTheNextVisitIsRefusedWithItsReason()
        {
            IControllers deps = StartEconomyTwoStations();
            deps.ResearchController.CompleteResearch(Research.BasicContractMgmt);
            // The first run waits to enter at 08:00, a minute before its first arrival; the clock stands there.
            Game.Train.Train run = WaitingTrain();
            ((TimeController)deps.GameControllers.TimeController).TimeZero();
            DetailPanel detail = deps.GameControllers.DetailPanel;
            EngineLoop.Run(20);
            PointerClick(Row(detail, run).ItemButton);
            // Before any shift Alpha's stop is 08:01-08:02 and Beta's 08:10-08:11; the one-minute
            // shift below moves them to 08:02-08:03 and 08:11-08:12.
            StationVisit alpha = run.ScheduledVisits[0], beta = run.ScheduledVisits[1];
            Assert.Equal(TimeSpan.Parse("08:01"), alpha.From);
            PointerClick(detail.TrainDetail.AdjustTimetable);

            // The whole schedule: a minute earlier would put the first arrival before the clock.
            ShiftScheduleButton earlier = Shift<ShiftAllEarlierButton>(detail);
            Assert.False(earlier.Button.interactable);
            // The pointer rests on the disabled button for 60 frames, and the hover panel's text
            // is checked against the tooltip's name.
            EventSystem.PointerMove(earlier.Button.transform.position);
            EngineLoop.Run(60);
            Assert.Equal(nameof(ShiftScheduleButton.PastProtectionActiveTooltip), MainControllerHolder.Current.GetHoverPanel().Text.text);
            // Clicking the disabled button changes nothing.
            PointerClick(earlier.Button);
            Assert.Equal(TimeSpan.Parse("08:01"), alpha.From);
            PointerClick(Shift<ShiftAllLaterButton>(detail).Button);
            Assert.Equal((TimeSpan.Parse("08:02"), TimeSpan.Parse("08:03"), TimeSpan.Parse("08:11"), TimeSpan.Parse("08:12")), (alpha.From, alpha.To, beta.From, beta.To));

            // Beta's stop, picked in the train's stops: a minute's stop can't arrive later.
            PointerClick(detail.TrainDetail.Destinations.DestinationHolder.GetComponentsInChildren<Destination>()[1].ClickButton);
            Assert.Equal(beta, detail.TrainDetail.VisitEditorPanel.StationVisit);
            ShiftScheduleButton arriveLater = Shift<ArriveLaterButton>(detail);
            // Beta now arrives at 08:11 and departs at 08:12, and arriving later is refused with
            // the other-visit conflict tooltip showing.
            Assert.False(arriveLater.Button.interactable);
            Assert.True(arriveLater.OtherVisitConflictTooltip.enabled);
            // Trace: arrive earlier gives 08:10-08:12 and depart later 08:10-08:13; then arrive
            // later gives 08:11-08:13 and depart earlier 08:11-08:12, where Beta began.
            PointerClick(Shift<ArriveEarlierButton>(detail).Button);
            PointerClick(Shift<DepartLaterButton>(detail).Button);
            Assert.Equal((TimeSpan.Parse("08:10"), TimeSpan.Parse("08:13")), (beta.From, beta.To));
            PointerClick(arriveLater.Button);
            PointerClick(Shift<DepartEarlierButton>(detail).Button);
            Assert.Equal((TimeSpan.Parse("08:11"), TimeSpan.Parse("08:12")), (beta.From, beta.To));
        }

        [Fact]
        public void AContractNumberTypedIntoTheFilterNarrowsTheActiveContractsAndOneTypedForANewContractMakesIt()
        {
            IControllers deps = StartEconomyTwoStations();
            var contracts = (ContractController)deps.GameControllers.ContractController;
            var buttons = (GameButtons)deps.GameButtons;
            var time = (TimeController)deps.GameControllers.TimeController;
            // The level starts with exactly one active contract.
            Contract level = contracts.ActiveContracts.Single();
            time.Time25();
            EngineLoop.RunUntil(() => contracts.OfferedContracts.Any(), 60000);
            // The clock stops once an offer exists, so the offer list stays as it is while the
            // test works on it.
            time.TimeZero();
            Contract offered = contracts.OfferedContracts.First();
            PointerClick(buttons.ContractsButton);
            NewContractItem offer = null;
            EngineLoop.RunUntil(() => (offer = UnityEngine.Object.FindObjectsOfType<NewContractItem>().FirstOrDefault(r => r.Item == offered)) != null, 40);
            PointerClick(offer.AcceptButton);

            // The level's contract and the accepted offer, narrowed by their numbers typed into the filter.
            PointerClick(buttons.ContractsButton);
            PointerClick(Element(buttons.ContractsPanel, nameof(NewContractsPanel.ActiveContractsClicked)));
            var panel = buttons.ActiveContractsPanel.GetComponent<ActiveContractsPanel>();
            // The list refreshes its rows every 20 frames.
            Contract[] Listed(string number)
            {
                Type(panel.ReportingNumberFilterField, number);
                EngineLoop.Run(20);
                return panel.ItemList.GetComponentsInChildren<ActiveContractItem>().Select(r => r.Item).ToArray();
            }
            // An empty filter lists both contracts, and the offer's number lists only the offer.
            // The level's number with a 0 appended matches nothing, and the level's number alone
            // lists only the level's contract.
            Assert.Equal(2, Listed("").Length);
            Assert.Equal(new[] { offered }, Listed(offered.ContractNumber.ToString()));
            Assert.Empty(Listed(level.ContractNumber + "0"));
            Assert.Equal(new[] { level }, Listed(level.ContractNumber.ToString()));

            // A custom commuter contract from Alpha to Beta: two digits are refused, three make it.
            deps.ResearchController.CompleteResearch(Research.CommuterContractsMgmt);
            PointerClick(buttons.ContractsButton);
            NewContractUI custom = buttons.ContractsPanel.NewContractUI;
            PointerClick(custom.NewContractButton);
            // The new-contract button starts picking the origin, and a click on Alpha's sign moves
            // on to picking the destination.
            Assert.True(custom.SelectOrigin.IsSelecting());
            Sign("Alpha", 3);
            Assert.True(custom.SelectDestination.IsSelecting());
            Sign("Beta", 3);
            // A two-digit number is refused with the at-least message.
            Type(custom.ContractNumber, "12");
            PointerClick(custom, nameof(NewContractUI.NewContract));
            Assert.Equal(custom.LsContractNumberAtLeast.GetLocalizedString(), custom.ErrorMessage.text);
            // Three digits that no drawn contract holds (they are drawn from 100 to 998).
            int free = Enumerable.Range(123, 10).First(n => contracts.Contracts.All(c => c.ContractNumber != n));
            Type(custom.ContractNumber, free.ToString());
            PointerClick(custom, nameof(NewContractUI.NewContract));
            // The new contract is listed under the typed number, and its panel closes.
            Assert.Contains(contracts.Contracts, c => c.ContractNumber == free);
            Assert.False(custom.NewContractPanel.activeSelf);
        }

        [Fact]
        public void AModsEventHintsShowInTheHintsDialogWhichTheHudsButtonClosesAndOpensWithItsMenuOfSeenHints()
        {
            IControllers deps = StartEconomyTwoStations();
            HintsController hints = deps.GameControllers.HintsController;
            // Each hint's content is registered at the address its MessageAddress gives, as a
            // prefab named after the hint; once shown it appears under Unity's (Clone) name.
            foreach (string id in new[] { "Spawned", "Stopped" })
            {
                UnityEngine.AddressableAssets.Addressables.StandInRegister("Hints/" + id, EngineLoop.CreatePrefab(id, typeof(RectTransform)));
            }
            // Spawned comes up on the TrainSpawned event, and Stopped on TrainStoppedAtSemaphore.
            hints.RegisterHint(new EventHint(hints, "Spawned", deps.EventManager.TrainSpawned));
            hints.RegisterHint(new EventHint(hints, "Stopped", deps.EventManager.TrainStoppedAtSemaphore));

            // A train taken in shows the first hint; stopped at its exit signal, the second.
            AcceptTrain(10);
            var modal = UnityEngine.Object.FindObjectOfType<HintsModal>();
            Assert.Equal(new[] { "Spawned(Clone)" }, ShownContent(modal));
            // While hints come up one by one, the dialog shows no category menu.
            Assert.False(modal.CategoryMenu.activeSelf);
            // Up to 5000 frames are allowed for the train to stop and the second hint to be seen;
            // the dialog then shows that hint alone.
            EngineLoop.RunUntil(() => hints.HasSeen("Stopped"), 5000);
            Assert.Equal(new[] { "Stopped(Clone)" }, ShownContent(modal));

            // The HUD's button closes the dialog, then opens it on the first hint with the menu of seen hints.
            var button = hints.HintsMainButton.GetComponent<UnityEngine.UI.Button>();
            PointerClick(button);
            Assert.True(modal == null);
            PointerClick(button);
            modal = UnityEngine.Object.FindObjectOfType<HintsModal>();
            Assert.Equal(new[] { "Spawned(Clone)" }, ShownContent(modal));
            // The menu lists both seen hints, Spawned first. Clicking the second row's text shows
            // its content.
            HintMenuItem[] rows = modal.CategoryMenu.GetComponentsInChildren<HintMenuItem>();
            Assert.Equal(new[] { "Spawned", "Stopped" }, rows.Select(r => r.HintId));
            UiClick(rows[1].Text.transform.position, rows[1].Button.gameObject);
            Assert.Equal(new[] { "Stopped(Clone)" }, ShownContent(modal));
            // The do-not-show control sets the controller's DoNotShowAgain flag.
            PointerClick(modal.DoNotShow);
            Assert.True(hints.DoNotShowAgain);
        }

        // A hint as a mod registers it: its event shows it, with its content at its address.
        private class EventHint : AbstractEventHint
        {
            private readonly string id, eventName;

            /// <summary>
            /// The id also serves as title, icon name and the tail of the content address, and
            /// eventName is returned through Event.
            /// </summary>
            public EventHint(HintsController controller, string id, string eventName) : base(controller)
            {
                this.id = id;
                this.eventName = eventName;
            }

            public override string Id => id;
            public override string Title => id;
            public override string Icon => id;
            public override string MessageAddress => "Hints/" + id;
            protected override string Event => eventName;

            /// <summary>
            /// When the event fires, the hint asks the controller to show it by its own id,
            /// whatever the event's arguments.
            /// </summary>
            protected override void OnEvent(object[] args) => HintsController.ShowHint(Id);
        }

        /// <summary>
        /// Names of the hint content pieces currently active under HintsContent, in child order.
        /// </summary>
        private static string[] ShownContent(HintsModal modal) =>
            modal.HintsContent.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray();

        /// <summary>
        /// Finds the shift button of type T inside the train detail's visit editor.
        /// </summary>
        private static ShiftScheduleButton Shift<T>(DetailPanel detail) where T : ShiftScheduleButton =>
            detail.TrainDetail.VisitEditorPanel.GetComponentInChildren<T>();

        // The overview's row that shows a train.
        private static OverviewTrainItem Row(DetailPanel detail, Game.Train.Train train) =>
            detail.OverviewPanel.OverviewTrainList.ItemList.GetComponentsInChildren<OverviewTrainItem>().Single(r => r.Item == train);

        /// <summary>
        /// Boots, plays the edited level text, buys station tracks and returns the controllers.
        /// Each Replace changes nothing if its exact text is absent, so a setting written
        /// differently keeps its old value.
        /// </summary>
        private static IControllers StartEconomyTwoStations()
        {
            Boot();
            // An endless Economy level with contracts; the stations draw IC contracts.
            PlayText(MainLevelText("two-stations")
                .Replace("\"ContractsEnabled\":false", "\"ContractsEnabled\":true")
                .Replace("\"Endless\":false", "\"Endless\":true")
                .Replace("\"ScoringModel\":0", "\"ScoringModel\":1")
                .Replace("A = Alpha", "A = Alpha | 0 0 | 0 1 0 0")
                .Replace("B = Beta", "B = Beta | 0 0 | 0 1 0 0"));
            BuyStationTracks();
            return Ctx.Deps;
        }
    }
}
