/*
 * Plays a started Economy level through the HUD's buttons in the engine. It builds and bulldozes
 * track, a signal, two sensors, a tunnel and a wall, checking that money comes back; buys a
 * research with points; and accepts, lists, filters and rejects contracts. It also places, drags
 * and resizes a rectangle decoration, and sees the floating cost text go back to its pool. Each
 * test starts from Start, which boots, plays the level text and runs a few frames before handing
 * back the dependencies. The asserts then read the repositories, the wallet and objects found in
 * the scene.
 */
using System.Linq;
using Game;
using Game.Board;
using Game.Board.Build;
using Game.Context;
using Game.Contract;
using Game.Hud.LeftPanel;
using Game.Hud.Menu;
using Game.Placeables.Construction;
using Game.Placeables.Items;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Score;
using Game.Time;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Research = Game.ResearchController.Research;

namespace Tests
{
    public class GameButtonsTests : GameTest
    {
        // Two-stations as an endless Economy level with contracts and money to build with.
        internal static readonly string EconomyLevel = MainLevelText("two-stations")
            .Replace("\"ContractsEnabled\":false", "\"ContractsEnabled\":true")
            .Replace("\"Endless\":false", "\"Endless\":true")
            .Replace("\"ScoringModel\":0", "\"ScoringModel\":1")
            .Replace("\"InitialScore\":10000", "\"InitialScore\":100000");

        [Fact]
        public void ABranchASignalTwoSensorsATunnelAndAWallAreBulldozedFromTheBuildBarWithRefunds()
        {
            IControllers deps = Start(EconomyLevel);
            var buttons = (GameButtons)deps.GameButtons;
            var wallet = (CryptoCurrencyWallet)deps.GameControllers.Wallet;
            // These researches are completed directly, without points, for the tunnel and the two
            // sensors chosen later in the test.
            deps.ResearchController.CompleteResearch(Research.Tunnels);
            deps.ResearchController.CompleteResearch(Research.RoutingSensor);
            deps.ResearchController.CompleteResearch(Research.ArrivalSensor);
            // The node count and money are taken before building, so the asserts after the
            // bulldozer can show a full refund: the same nodes and the same amount of money.
            int nodes = deps.NodeRepository.GetNodes().Count;
            int money = wallet.MoneyAmount;

            PointerClick(buttons.BuildButton);
            EngineLoop.Run(3);
            Assert.Equal(GameGrid.TypeToBuild.Track, deps.GameGrid.CurrentTypeToBuild);
            // These three clicks lay track that forms exactly one Switch, which Assert.Single
            // requires.
            Click(Cell(7, 0), 1);
            Click(Cell(8, 1), 1);
            Click(Cell(10, 1), 1);
            Assert.Single(deps.NodeRepository.GetNodes().OfType<Switch>());
            PointerClick(buttons.BuildButtons.Bulldoze);
            Click(Cell(10, 1), 1);
            // Bulldozing the end at (10,1) and then (7,0) removes the switch and its track, so the
            // node count and money return to the values taken at the start.
            Click(Cell(7, 0), 5);
            Assert.Empty(deps.NodeRepository.GetNodes().OfType<Switch>());
            Assert.Equal(nodes, deps.NodeRepository.GetNodes().Count);
            Assert.Equal(money, wallet.MoneyAmount);

            // Two tracks that end facing each other, for a tunnel between them and a sensor on each.
            PointerClick(buttons.BuildButtons.Tracks);
            Choose("track0");
            Click(Cell(4, 1), 1);
            Click(Cell(6, 1), 1);
            Choose("track0");
            Click(Cell(8, 1), 1);
            Click(Cell(10, 1), 1);
            // The semaphore count and money are read again after the two tracks are bought, so the
            // next checks cover only the signal, the sensors and the tunnel.
            int semaphores = deps.NodeRepository.GetSemaphores().Count();
            money = wallet.MoneyAmount;
            PointerClick(buttons.BuildButtons.Controls);
            Choose("manualSignal");
            Click(Cell(7, 0), 1);
            Choose("routingSensor");
            Click(Cell(9, 1), 1);
            Choose("arrivalSensor");
            Click(Cell(5, 1), 1);
            PointerClick(buttons.BuildButtons.Tracks);
            Choose("tunnel");
            // Selected cells shown red: a right click drops the picked tunnel end.
            deps.GameGrid.GridColors.SelectedColor = Color.red;
            Click(Cell(6, 1), 1);
            Press(deps.InputActions.GameControls.SecondaryAction, Cell(8, 1), 1);
            Assert.NotEqual(Color.red, Object.FindObjectsOfType<BoardGridCell>().Single(c => c.transform.position == Cell(6, 1)).Background.color);
            // After the dropped pick, the two facing track ends at (6,1) and (8,1) are clicked
            // again to lay the tunnel.
            Click(Cell(6, 1), 1);
            Click(Cell(8, 1), 1);
            // The manual signal is the only new semaphore, hence the previous count plus one.
            Assert.Equal(semaphores + 1, deps.NodeRepository.GetSemaphores().Count());
            Assert.Single(deps.NodeRepository.GetNodes().OfType<RoutingSensor>());
            Assert.Single(deps.NodeRepository.GetNodes().OfType<ArrivalSensor>());
            Assert.Single(deps.NodeRepository.GetNodes().OfType<Tunnel>());

            PointerClick(buttons.BuildButtons.Bulldoze);
            Click(Cell(7, 0), 5);
            Click(Cell(9, 1), 5);
            Click(Cell(5, 1), 5);
            // Clicking the tunnel's end at (8,1) is enough to remove the tunnel.
            Click(Cell(8, 1), 5);
            Assert.Equal(semaphores, deps.NodeRepository.GetSemaphores().Count());
            Assert.Empty(deps.NodeRepository.GetNodes().OfType<RoutingSensor>());
            Assert.Empty(deps.NodeRepository.GetNodes().OfType<ArrivalSensor>());
            Assert.Empty(deps.NodeRepository.GetNodes().OfType<Tunnel>());
            // Money must equal the value taken after the tracks, so each removed control and the
            // tunnel gave back its whole price.
            Assert.Equal(money, wallet.MoneyAmount);

            // The walls category opens on its first button, Build wall.
            PointerClick(buttons.BuildButtons.Walls);
            Click(Cell(13, 1), 1);
            Assert.True(deps.GameGrid.GetGridCell(13, 1).IsVisibleWall());
            // Removing a wall needs its own button; a click with the build wall tool still chosen
            // would not take it away.
            PointerClick(buttons.BuildButtons.RemoveWallButton.Button);
            Click(Cell(13, 1), 1);
            Assert.False(deps.GameGrid.GetGridCell(13, 1).IsVisibleWall());
            // The wall must also be gone from the scene as a BoardWall object, not just hidden on
            // its grid cell.
            Assert.Empty(Object.FindObjectsOfType<BoardWall>());
        }

        [Fact]
        public void AResearchChosenOnTheResearchScreenIsBoughtWithPointsAndUnlocksItsBuildingButton()
        {
            IControllers deps = Start(EconomyLevel);
            var buttons = (GameButtons)deps.GameButtons;
            var wallet = (CryptoCurrencyWallet)deps.GameControllers.Wallet;
            PointerClick(buttons.BuildButton);
            EngineLoop.Run(3);
            GameButton coachYard = Object.FindObjectsOfType<BuildingButton>().Single(b => b.BuildingItem.Id == "coachYard").GetComponent<GameButton>();
            // Before the research, the coach yard's building button cannot be clicked.
            Assert.False(coachYard.Button.interactable);

            PointerClick(buttons.ResearchButton);
            EngineLoop.Run(3);
            Assert.True(buttons.ResearchPanel.ContractResearch.IsShown());
            ResearchPanelItem item = Object.FindObjectsOfType<ResearchPanelItem>().Single(i => i.Item.Research == Research.CoachYard);
            // Clicking an item opens its detail; with no points in the wallet, its research button
            // is disabled and shows the not-enough-points text.
            PointerClick(item.ResearchButton, 2);
            ResearchDetail detail = buttons.ResearchPanel.ResearchDetail;
            Assert.Equal(item.Item.Title, detail.DetailHeader.text);
            Assert.False(detail.DetailResearchButton.interactable);
            Assert.Equal(detail.LsNotEnoughPoints.GetLocalizedString(), detail.DetailResearchButtonText.text);
            PointerClick(detail.DetailResearchButton);
            // Clicking the disabled button changes nothing: the research stays unbought.
            Assert.False(deps.ResearchController.HasResearched(Research.CoachYard));

            // A contract train run on time pays its points this way.
            wallet.AddResearchPointsPrimary(item.Item.PrimaryPointsNeeded);
            // Exactly the points needed are added. If PrimaryPointsNeeded is N, the primary points
            // go 0 → N, and buying takes them back to the 0 asserted below.
            wallet.AddResearchPointsSecondary(item.Item.SecondaryPointsNeeded);
            // The button becomes interactable only after frames run, not at the moment the points
            // are added.
            EngineLoop.Run(2);
            Assert.True(detail.DetailResearchButton.interactable);
            PointerClick(detail.DetailResearchButton);
            Assert.True(deps.ResearchController.HasResearched(Research.CoachYard));
            Assert.Equal(0, wallet.ResearchPointsPrimary);
            Assert.True(detail.DetailResearchUpgradedButton.gameObject.activeSelf);
            Assert.True(coachYard.Button.interactable);
            // What it unlocks is told in a dialog, until it is closed.
            var unlocked = Object.FindObjectOfType<Game.Hud.Modals.UpgradeInstallationModal>();
            Assert.Equal(item.Item.Title, unlocked.Title.text);
            PointerClick(unlocked, nameof(unlocked.Hide));
            Assert.Null(Object.FindObjectOfType<Game.Hud.Modals.UpgradeInstallationModal>());

            // Closed, the research screen leaves nothing of it under the pointer.
            PointerClick(buttons.ResearchButton);
            // The engine's click at the button's old position must land on some other object,
            // because the closed panel no longer covers it.
            Assert.NotEqual(item.ResearchButton.gameObject, EventSystem.PointerClick(item.ResearchButton.transform.position));
        }

        [Fact]
        public void AnAcceptedOfferIsListedAmongTheActiveContractsAndRejectedWithItsConfirmationAndTheAutoManagerSetsWhatIsAccepted()
        {
            // Both station lines get extra fields before the level starts.
            IControllers deps = Start(EconomyLevel
                .Replace("A = Alpha", "A = Alpha | 0 0 | 0 1 0 0")
                .Replace("B = Beta", "B = Beta | 0 0 | 0 1 0 0"));
            BuyStationTracks();
            var buttons = (GameButtons)deps.GameButtons;
            var contracts = (ContractController)deps.GameControllers.ContractController;
            ((TimeController)deps.GameControllers.TimeController).Time25();
            // The test waits, up to a limit of 60000, for the first offer.
            EngineLoop.RunUntil(() => contracts.OfferedContracts.Any(), 60000);
            Contract offered = contracts.OfferedContracts.First();
            // The offer's badge on the contracts button goes when the panel opens, and the next offer brings it back.
            TMPro.TextMeshProUGUI badge = buttons.ContractsButtonHolder.Badge;
            EngineLoop.Run(1);
            Assert.True(badge.gameObject.activeInHierarchy);
            Assert.Equal("1", badge.text);

            PointerClick(buttons.ContractsButton);
            Assert.False(badge.gameObject.activeInHierarchy);
            NewContractItem offer = null;
            // The offer's row may not exist just after the panel opens, so the test polls for it
            // for up to 40.
            EngineLoop.RunUntil(() => (offer = Object.FindObjectsOfType<NewContractItem>().FirstOrDefault(r => r.Item == offered)) != null, 40);
            PointerClick(offer.AcceptButton);
            // Accepting an offer closes the contracts panel.
            Assert.False(buttons.ContractsPanel.IsShown());
            EngineLoop.RunUntil(() => badge.gameObject.activeInHierarchy, 60000);
            Assert.Equal("1", badge.text);

            PointerClick(buttons.ContractsButton);
            EngineLoop.Run(2);
            // The active contracts tab is reached through the panel's own click handler, which
            // closes the new contracts panel.
            PointerClick(Element(buttons.ContractsPanel, nameof(NewContractsPanel.ActiveContractsClicked)));
            ActiveContractItem row = null;
            EngineLoop.RunUntil(() => (row = Object.FindObjectsOfType<ActiveContractItem>().FirstOrDefault(r => r.Item == offered)) != null, 40);
            EngineLoop.Run(2);
            Assert.False(buttons.ContractsPanel.IsShown());
            Assert.Equal(offered.ContractNumber.ToString(), row.Title.text);
            Assert.Equal(offered.Origin.Station.Name, row.From.text);
            Assert.Equal(offered.Destination.Station.Name, row.To.text);
            // The reward uses the n0 format, with group separators and no decimals in the current
            // culture; for example 12345 reads "12,345" in an English culture.
            Assert.Equal($"{offered.PaymentPerTrainActual:n0}", row.Reward.text);
            // A newly accepted contract has run no trains yet, so it shows 0 out of its mandatory
            // count.
            Assert.Equal($"0 / {offered.MandatoryCount}", row.TrainCount.text);

            // Shown from elsewhere (a notification), the panel is filtered to that contract.
            buttons.ShowContract(offered);
            EngineLoop.Run(3);
            // Single fails unless the filter leaves exactly one row.
            row = Object.FindObjectsOfType<ActiveContractItem>().Single();
            Assert.Equal(offered, row.Item);

            PointerClick(row.RejectButton);
            // Rejecting takes two clicks: the first only shows the Reject confirmation, and the
            // confirm handler removes the contract.
            Assert.True(row.Reject.activeSelf);
            PointerClick(Element(row, nameof(ActiveContractItem.RejectConfirmClicked)));
            Assert.DoesNotContain(offered, contracts.ActiveContracts);

            PointerClick(buttons.ContractsButton);
            PointerClick(Element(buttons.ContractsPanel, nameof(NewContractsPanel.AutoContractsManagerClicked)));
            // The flag is compared with its own earlier value, so the check holds whatever its
            // default is.
            bool commuter = contracts.RecurrentCommuterEnabled;
            PointerClick(buttons.AutoContractsManagerPanel.toggleRecurrentCommuter);
            Assert.Equal(!commuter, contracts.RecurrentCommuterEnabled);
        }

        [Fact]
        public void ARectangleDecorationFollowsThePointerIsPlacedWithAClickAndIsDraggedByItsMover()
        {
            BoardRectanglePlaceable placeable = ChooseRectangle();
            // At is true when the rectangle lies within one world unit of the given column's cell
            // in row 1.
            bool At(int column) => Vector2.Distance(Cell(column, 1), placeable.transform.position) < 1f;
            Assert.True(At(12));

            Click(Cell(12, 1), 1);
            Point(Cell(5, 1));
            EngineLoop.Run(1);
            // Once placed by the click, the rectangle stays at column 12 when the pointer moves to
            // column 5, and it now holds its Placeable.
            Assert.True(At(12));
            Assert.NotNull(placeable.Placeable);

            // The drag starts once the pointer has moved a cell and carries the rectangle a cell further.
            Drag(Cell(12, 1), Cell(11, 1), Cell(10, 1));
            Assert.True(At(11));
        }

        [Fact]
        public void APlacedRectangleShowsItsHandlesUnderThePointerAndADragOfItsRightHandleResizesIt()
        {
            BoardRectanglePlaceable placeable = ChooseRectangle();
            Click(Cell(12, 1), 1);
            // Passing true also collects inactive handles, which are hidden while the pointer is
            // away.
            PlaceableResizer[] handles = placeable.GetComponentsInChildren<PlaceableResizer>(true);
            // Its handles hide when the pointer leaves it and show when the pointer is over it again.
            EventSystem.PointerMove(Point(Cell(12, 1)));
            EventSystem.PointerMove(Point(Cell(5, 1)));
            Assert.All(handles, h => Assert.False(h.gameObject.activeSelf));
            EventSystem.PointerMove(Point(Cell(12, 1)));
            // With the pointer over the rectangle, all eight handles show.
            Assert.Equal(8, handles.Count(h => h.gameObject.activeSelf));

            // The drag starts a third of a cell out from the handle, still on it: from there, half a cell further
            // makes it a cell wider (it grows on both sides); far to the left, it keeps half a cell.
            SpriteRenderer sprite = placeable.GetComponent<SpriteRenderer>();
            Transform right = handles.Single(h => h.PivotPoint == Vector2.right).transform;
            // The offsets are world units. 32 is the third of a cell and 80 − 32 = 48 the further
            // half cell, so a cell here is 96 wide, and the 192 asserted is one cell over the
            // starting width.
            Drag(right.position, right.position + new Vector3(32f, 0f), right.position + new Vector3(80f, 0f));
            Assert.Equal(192f, sprite.size.x, 1);
            // right.position is read again, because the first drag moved the handle outward with
            // the wider sprite.
            Drag(right.position, right.position + new Vector3(32f, 0f), Cell(5, 1));
            // Precision 1 compares the widths rounded to one decimal place.
            Assert.Equal(48f, sprite.size.x, 1);
        }

        [Fact]
        public void ATextShownOverTheBoardWhenATrackIsBoughtGoesBackToItsPoolAfterItsScroll()
        {
            IControllers deps = Start(EconomyLevel);
            var wallet = (CryptoCurrencyWallet)deps.GameControllers.Wallet;
            int money = wallet.MoneyAmount;
            PointerClick(((GameButtons)deps.GameButtons).BuildButton);
            Click(Cell(7, 0), 1);
            Click(Cell(8, 1), 1);

            ScrollText shown = Object.FindObjectsOfType<ScrollText>().Single();
            // The text is the amount spent, the money before minus the money after, with a minus
            // sign in front.
            Assert.Equal("-" + (money - wallet.MoneyAmount), shown.Text.text);
            EngineLoop.Run(60);
            Assert.True(shown.gameObject.activeInHierarchy);
            // Still shown after 60 frames and hidden after 130, so the scroll ends somewhere in
            // between.
            EngineLoop.Run(70);
            Assert.False(shown.gameObject.activeInHierarchy);
            // Once hidden, the text sits under an ObjectPool, to be used again.
            Assert.NotNull(shown.transform.parent.GetComponent<Pool.ObjectPool>());
        }

        private static IControllers Start(string level)
        {
            // Every call boots a new game, so each test starts from its own fresh level.
            Boot();
            PlayText(level);
            // The level's start shows the buttons it allows.
            EngineLoop.Run(5);
            return Ctx.Deps;
        }

        // The build bar's rectangle decoration, chosen and following the pointer to a cell.
        private static BoardRectanglePlaceable ChooseRectangle()
        {
            // ChooseRectangle starts its own Economy level, so callers must not call Start first.
            var buttons = (GameButtons)Start(EconomyLevel).GameButtons;
            PointerClick(buttons.BuildButton);
            // The first GameButton under the decorations content is taken as the rectangle
            // decoration.
            PointerClick(buttons.BuildButtons.DecorationsContent.GetComponentInChildren<GameButton>().Button, 1);
            Point(Cell(12, 1));
            // One frame lets the chosen rectangle move to the pointer at (12,1) before it is
            // looked up.
            EngineLoop.Run(1);
            return Object.FindObjectOfType<BoardRectanglePlaceable>();
        }

        // Pressed at a point, moved through another (where the drag starts) to the last, and released there.
        private static void Drag(Vector3 from, Vector3 via, Vector3 to)
        {
            EventSystem.PointerDown(Point(from));
            EventSystem.PointerMove(Point(via));
            // A frame runs after each move, so the engine handles that move before the next event
            // arrives.
            EngineLoop.Frame();
            EventSystem.PointerMove(Point(to));
            EngineLoop.Frame();
            EventSystem.PointerUp(Point(to));
            EngineLoop.Frame();
        }

        /// <summary>
        /// Single throws unless exactly one active BuildingButton has this Id, so the category that
        /// shows it must be open first.
        /// </summary>
        private static void Choose(string item) =>
            PointerClick(Object.FindObjectsOfType<BuildingButton>().Single(b => b.BuildingItem.Id == item).GetComponent<GameButton>().Button);
    }
}
