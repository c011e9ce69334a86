/*
 * Tracks the player's money, research points and per-cycle accounting for a railroad game, and
 * prices each construction action. Enable subscribes handlers to game events that pay rewards or
 * take fines: schedule finished, station visit logged, contract accepted or rejected, run-through,
 * occupied segment entered and cycle finished. Disable removes the same subscriptions. Building,
 * bulldozing, connection and semaphore changes funnel into the private Build(int) and
 * Bulldoze(int), which move MoneyAmount through Plus/Minus and record the amount in
 * CurrentCycleBalance; inventory items are used before money is charged. SavedWallet copies this
 * state out for saving and writes it back on load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Railroad;
using UnityEngine;

namespace Game.Score
{
    /// <summary>
    /// Money only moves while EconomyEnabled is true, because Plus and Minus return early
    /// otherwise. The CurrentCycleBalance adjustments next to them still run, so the cycle records
    /// change even with the economy off.
    /// </summary>
    public class CryptoCurrencyWallet : Wallet
    {
        /// <summary>
        /// Per-track price of raising a connection by one speed step, indexed by its current
        /// MaxSpeedIdx. ConnectionDowngradeReward refunds the entry one below the index it steps
        /// down from.
        /// </summary>
        public static readonly int[] ConnectionUpgradeUnitPrice = { 600, 1500, 2500 };
        /// <summary>
        /// Only ConnectionBuyPrice uses this, scaling it by connection length over 100000.
        /// </summary>
        private const int ConnectionBuyUnitPrice = 4000;
        public Board.ScrollText ScrollTextPrefab;
        public Utils.CachedLocalizedString LsComplete;
        public Utils.CachedLocalizedString LsDelay;
        public Utils.CachedLocalizedString LsBadPlatform;
        public Utils.CachedLocalizedString LsFee;
        public Utils.CachedLocalizedString LsRunThrough;
        public Utils.CachedLocalizedString LsOccupiedSegment;
        public FMODUnity.EventReference MoneyPenaltySound;
        /// <summary>
        /// When false, Plus and Minus leave MoneyAmount untouched and CanSpend refuses any nonzero
        /// amount outside the editor. Enable and Disable set it together with the event
        /// subscriptions.
        /// </summary>
        public bool EconomyEnabled;
        public Transform UIHolder;
        public FloatingText FloatingMoneyPrefab;
        public FloatingText FloatingResearchPrefab;
        /// <summary>
        /// Counts contract trains rewarded with all visits on time; SavedWallet stores it in its
        /// experiencePoints field.
        /// </summary>
        public int TrainsOnTime { get; private set; }
        public int ResearchPointsPrimary { get; private set; }
        public int ResearchPointsSecondary { get; private set; }
        /// <summary>
        /// Set only by RecordCheating, cleared by InitWallet, and carried through saves.
        /// </summary>
        public bool HasCheated { get; private set; }


        /// <summary>
        /// Resets money and research points for a new level and starts an empty history with a
        /// balance for the time controller's current cycle ordinal. TrainsOnTime and EconomyEnabled
        /// are not touched here.
        /// </summary>
        public void InitWallet(int initialAmount)
        {
            MoneyAmount = initialAmount;
            ResearchPointsPrimary = 0;
            ResearchPointsSecondary = 0;
            CurrentCycleBalance = new CycleBalance(Context.Ctx.Deps.GameControllers.TimeController.CurrentCycleOrdinal);
            CycleBalancesHistory = new List<CycleBalance>();
            HasCheated = false;
        }

        public void Enable()
        {
            EconomyEnabled = true;
            Context.Ctx.Deps.EventManager.TimeCycleFinished += CycleFinished;
            Deps.EventManager.StartListening(Deps.EventManager.StationVisitLogged, PenalizeAfterTrainStopped);
            Deps.EventManager.StartListening(Deps.EventManager.TrainScheduleFinished, RewardAfterTrainScheduleFinished);
            Deps.EventManager.ContractConditionsAccepted += RewardAfterContractConditionsAccepted;
            Deps.EventManager.StartListening(Deps.EventManager.ContractRejected, ContractRejected);
            Deps.EventManager.StartListening(Deps.EventManager.RunThrough, RunThrough);
            Deps.EventManager.StartListening(Deps.EventManager.OccupiedSegmentEntered, OccupiedSegmentEntered);

            // Each localized string used in the handlers' messages is requested once here, when
            // the economy is switched on.
            LsOccupiedSegment.GetLocalizedString();
            LsComplete.GetLocalizedString();
            LsDelay.GetLocalizedString();
            LsBadPlatform.GetLocalizedString();
            LsFee.GetLocalizedString();
            LsRunThrough.GetLocalizedString();
        }

        /// <summary>
        /// Must mirror Enable handler for handler; any subscription left in place would keep
        /// charging or paying after the economy is switched off.
        /// </summary>
        public override void Disable()
        {
            EconomyEnabled = false;
            Context.Ctx.Deps.EventManager.TimeCycleFinished -= CycleFinished;
            Deps.EventManager.StopListening(Deps.EventManager.StationVisitLogged, PenalizeAfterTrainStopped);
            Deps.EventManager.StopListening(Deps.EventManager.TrainScheduleFinished, RewardAfterTrainScheduleFinished);
            Deps.EventManager.ContractConditionsAccepted -= RewardAfterContractConditionsAccepted;
            Deps.EventManager.StopListening(Deps.EventManager.ContractRejected, ContractRejected);
            Deps.EventManager.StopListening(Deps.EventManager.RunThrough, RunThrough);
            Deps.EventManager.StopListening(Deps.EventManager.OccupiedSegmentEntered, OccupiedSegmentEntered);
        }

        /// <summary>
        /// Runs on TimeCycleFinished. It archives the finished balance (cycle 0 is not archived),
        /// then submits a score. After that it opens a new balance for the current ordinal and only
        /// then announces that the cycle report is ready, so listeners see the finished cycle in
        /// CycleBalancesHistory.
        /// </summary>
        private void CycleFinished()
        {
            //Save history
            var lastOrdinal = Context.Ctx.Deps.GameControllers.TimeController.CurrentCycleOrdinal;
            if (CurrentCycleBalance != null && CurrentCycleBalance.Cycle > 0)
                CycleBalancesHistory.Add(CurrentCycleBalance);

            // Only cycles numbered above 10 submit their OperationalTurnover (Rewards +
            // Penalties); for example, cycle 11 submits and cycles 1 to 10 are only archived.
            if (CurrentCycleBalance.Cycle > 10)
            {
                Level.StorageController.SubmitScore(Deps.LevelController.CurrentLevel.LevelDefinition, null,
                    CurrentCycleBalance.OperationalTurnover);
            }

            //New one
            CurrentCycleBalance = new CycleBalance(lastOrdinal);
            Context.Ctx.Deps.EventManager.TriggerCycleReportReady();
        }

        /// <summary>
        /// Charges a flat 500 when a train enters an occupied segment. The arguments need at least
        /// two entries, and the second must be the semaphore, whose board position places the sound
        /// and the floating text.
        /// </summary>
        private void OccupiedSegmentEntered(object[] arg)
        {
            if(arg.Length < 2)
                return;
            var fine = 500;

            Minus(fine);
            // AdjustPenalties subtracts, so this moves the cycle's Penalties down by 500.
            CurrentCycleBalance?.AdjustPenalties(fine);

            var sem = (Railroad.Semaphore)arg[1];

            FMODUnity.RuntimeManager.PlayOneShot(MoneyPenaltySound, sem.GetBoardNode().GetPosition());
            Board.ScrollText.ShowText(ScrollTextPrefab, "-" + fine + " <size=80%>(" + LsOccupiedSegment.GetLocalizedString() + ")</size>",
                sem.GetBoardNode().GetPosition(), Board.ScrollText.Type.Alert);
        }

        //Buy
        public override int AmountToPay(Building.IBuilder builder)
        {
            // A fixed amount from the builder bypasses item pricing. Otherwise, inventory-covered
            // items are free and the rest cost BuyPrice each; with the economy on, the value of
            // replaced items is then deducted. Example: 5 items at 100 with 2 in inventory,
            // refunding 1 at 100, gives 3*100 - 100 = 200. A refund larger than the purchase gives
            // a negative result.
            if (builder.AmountToPay() != null) return (int)builder.AmountToPay();
            if (builder.ItemsToBuy() == null) return 0;
            var (buildingItem, count) = builder.ItemsToBuy();
            
            var fromInventory = FromInventory(buildingItem, count);
            count -= fromInventory;
            if (count <= 0)
                return 0;
            
            var amountToPay = count * (int) buildingItem.BuyPrice;
            // With the economy off no refund is deducted, consistent with AmountToRefund returning
            // 0 in that case.
            if (!EconomyEnabled)
                return amountToPay;
            
            //Refund prepaid
            if (builder.ItemsToRefund() == null)
                return amountToPay;
            
            var (itemToRefund, countToRefund) = builder.ItemsToRefund();
            var refundToDeduct = countToRefund * (int) itemToRefund.BuyPrice;
            return amountToPay - refundToDeduct;
        }

        public override int AmountToRefund(Building.IBulldozer bulldozer)
        {
            // Mirrors AmountToPay: a fixed amount wins, otherwise the refund is count times
            // BuyPrice, and with the economy off nothing is refunded.
            if (bulldozer.AmountToRefund() != null) return (int) bulldozer.AmountToRefund();
            if (bulldozer.ItemsToRefund() == null) return 0;
            
            if (!EconomyEnabled)
                return 0;
            if (bulldozer.ItemsToRefund() == null) return 0;
            var (itemToRefund, countToRefund) = bulldozer.ItemsToRefund();
            return countToRefund * (int) itemToRefund.BuyPrice;
        }
        
        //State
        private bool CanSpend(int amount)
        {
            // A zero amount and editor mode always pass; otherwise the economy must be on and the
            // balance must cover the amount.
            return amount == 0 || Deps.CurrentMode == Game.Context.GameMode.Editor || EconomyEnabled && MoneyAmount >= amount;
        }

        /// <summary>
        /// Checks the net price from AmountToPay, so inventory stock and refunds of replaced items
        /// are counted.
        /// </summary>
        public override bool CanBuild(Building.IBuilder builder)
        {
            return CanSpend(AmountToPay(builder));
        }

        public override bool CanBuild(Building.IBuildingItem buildingItem)
        {
            return CanBuild(buildingItem, 1);
        }

        /// <summary>
        /// Only the part not covered by inventory is checked against the balance; refunds are not
        /// considered here.
        /// </summary>
        public override bool CanBuild(Building.IBuildingItem buildingItem, int count)
        {
            var fromInventory = FromInventory(buildingItem, count);
            count -= fromInventory;
            return CanSpend(count * (int)buildingItem.BuyPrice);
        }

        /// <summary>
        /// The refund runs before the purchase, so refunded money is already in MoneyAmount when
        /// Build(int) checks CanSpend. The two changes are then summed into one BalanceChange.
        /// </summary>
        public override BalanceChange Build(Building.IBuilder builder)
        {
            if (builder.AmountToPay() != null) return Build((int) builder.AmountToPay());
            //Item refund
            BalanceChange bulldozing;
            if (builder.ItemsToRefund() == null)
                bulldozing = new BalanceChange(0);
            else
            {
                var (buildingItem, count) = builder.ItemsToRefund();
                bulldozing = Bulldoze(buildingItem, count);
            }

            //Item build
            BalanceChange building;
            if (builder.ItemsToBuy() == null)
                building = new BalanceChange(0);
            else
            {
                var (buildingItem, count) = builder.ItemsToBuy();
                building = Build(buildingItem, count);
            }

            return bulldozing + building;
        }

        public override BalanceChange Build(Building.IBuildingItem buildingItem)
        {
            return Build(buildingItem, 1);
        }

        /// <summary>
        /// Inventory items are used first and removed through the inventory controller, and only
        /// the remainder is priced. The returned change carries both the money spent and the
        /// negative inventory delta.
        /// </summary>
        public override BalanceChange Build(Building.IBuildingItem buildingItem, int count)
        {
            var fromInventory = FromInventory(buildingItem, count);
            if (fromInventory > 0)
            {
                Deps.InventoryController.RemoveItem(buildingItem, fromInventory);
                count -= fromInventory;
            }

            var change = Build(count * (int) buildingItem.BuyPrice);
            change.UpdateInventoryChanges(buildingItem, -fromInventory);
            return change;
        }

        /// <summary>
        /// When CanSpend refuses, nothing is charged and a zero change is returned. Otherwise the
        /// spend is taken from the balance and recorded as negative Building in the cycle balance.
        /// </summary>
        private BalanceChange Build(int amount)
        {
            if (!CanSpend(amount))
                return new BalanceChange(0);
            Minus(amount);
            CurrentCycleBalance?.AdjustBuilding(amount);
            return new BalanceChange(-amount);
        }

        /// <summary>
        /// Returns 0 on levels without an inventory, otherwise the smaller of the stock and the
        /// requested count; for example, 3 in stock and 5 requested gives 3.
        /// </summary>
        private int FromInventory(Building.IBuildingItem buildingItem, int requiredCount)
        {
            if (!Deps.LevelController.CurrentLevel.LevelDefinition.HasInventory)
                return 0;
            return Math.Min(Deps.InventoryController.GetAmountInInventory(buildingItem), requiredCount);
        }

        /// <summary>
        /// A fixed refund amount wins; otherwise the bulldozer's items are refunded, so the
        /// bulldozer must supply one or the other.
        /// </summary>
        public override BalanceChange Bulldoze(Building.IBulldozer bulldozer)
        {
            if (bulldozer.AmountToRefund() != null) return Bulldoze((int) bulldozer.AmountToRefund());
            var (buildingItem, count) = bulldozer.ItemsToRefund();
            return Bulldoze(buildingItem, count);
        }

        public override BalanceChange Bulldoze(Building.IBuildingItem buildingItem)
        {
            return Bulldoze(buildingItem, 1);
        }

        /// <summary>
        /// On inventory levels with the economy off, removed items go back into inventory and the
        /// change records items instead of money; otherwise their full BuyPrice is refunded.
        /// </summary>
        public override BalanceChange Bulldoze(Building.IBuildingItem buildingItem, int count)
        {
            if (Deps.LevelController.CurrentLevel.LevelDefinition.HasInventory
                && !EconomyEnabled)
            {
                Deps.InventoryController.AddItem(buildingItem, count);
                return new BalanceChange(buildingItem, count);
            }

            return Bulldoze(count * (int) buildingItem.BuyPrice);
        }

        /// <summary>
        /// Refunds are recorded as bulldozing income in the cycle balance.
        /// </summary>
        private BalanceChange Bulldoze(int amount)
        {
            Plus(amount);
            CurrentCycleBalance?.AdjustBulldozing(amount);
            return new BalanceChange(amount);
        }

        /// <summary>
        /// Refuses only when the economy is on and the balance falls short. With the economy off it
        /// returns true, and Minus takes nothing.
        /// </summary>
        public override bool BuyStation(int boughtStationCount)
        {
            var cost = NextStationCost(boughtStationCount);
            if (EconomyEnabled && MoneyAmount < cost)
            {
                return false;
            }

            Minus(cost);
            CurrentCycleBalance?.AdjustBuilding(cost);
            return true;
        }

        /// <summary>
        /// Cost grows linearly with the number of stations already bought: the first (0 bought) is
        /// free, and the fourth (3 bought) costs 1500.
        /// </summary>
        public static int NextStationCost(int boughtStationCount)
        {
            return 500 * boughtStationCount;
        }

        /// <summary>
        /// Prices the block by length like any connection and books the cost as building spend.
        /// </summary>
        public override bool BuyAutoBlock(Railroad.AutoBlock autoBlock)
        {
            var cost = ConnectionBuyPrice(autoBlock);
            if (EconomyEnabled && MoneyAmount < cost)
            {
                return false;
            }

            Minus(cost);
            CurrentCycleBalance?.AdjustBuilding(cost);
            return true;
        }

        /// <summary>
        /// Length times the unit price over 100000, rounded up and counted in hundreds. For
        /// example, a length of 3000 (three blocks) gives ceil(4000*3000/100000)*100 = 12000.
        /// </summary>
        public static int ConnectionBuyPrice(Railroad.Connection connection)
        {
            // Dividing by a float keeps fractions before rounding up, so any positive length costs
            // at least 100.
            return (int) Math.Ceiling(ConnectionBuyUnitPrice * connection.Length / 100000f) *
                   100;
        }
        
        //Connection upgrade
        
        public override bool CanUpgradeConnection(Railroad.Connection connection)
        {
            // A connection that is not upgradable is refused even with the economy off. Otherwise
            // only a shortfall with the economy on refuses.
            if(!connection.Upgradable)
                return false;
            return !EconomyEnabled || !(MoneyAmount < ConnectionUpgradeCost(connection));
        }

        /// <summary>
        /// Cost of one speed step: the unit price for the current MaxSpeedIdx times a track count.
        /// A board track uses its grid-track count, and any other connection uses its length
        /// divided by TenCentimetrosInMilimeters. Example: 4 grid tracks at index 1 cost 1500*4 =
        /// 6000, rounded up to a whole number.
        /// </summary>
        public override int ConnectionUpgradeCost(Railroad.Connection connection)
        {
            float trackCount;
            if (connection is Railroad.Track track)
            {
                trackCount = track.BoardTrack.GetGridTracksCount();
            }
            else
            {
                trackCount = connection.Length / Railroad.Connection.TenCentimetrosInMilimeters;
            }

            return (int) Math.Ceiling(ConnectionUpgradeUnitPrice[connection.MaxSpeedIdx] * trackCount);
        }

        /// <summary>
        /// Charges without checking affordability, so CanUpgradeConnection has to be consulted
        /// first.
        /// </summary>
        public override BalanceChange ConnectionUpgrade(Railroad.Connection connection)
        {
            var cost = ConnectionUpgradeCost(connection);
            Minus(cost);
            CurrentCycleBalance?.AdjustBuilding(cost);
            return new BalanceChange(-cost);
        }

        /// <summary>
        /// Refunds the upgrade price of each step from the current speed index down to toSpeedIdx.
        /// Step i returns the unit price at i - 1, the price paid to go from i - 1 to i. Example:
        /// from index 2 down to 0 on 4 tracks gives 1500*4 + 600*4 = 8400.
        /// </summary>
        public override int ConnectionDowngradeReward(Railroad.Connection connection, int? toSpeedIdx = null)
        {
            float trackCount;
            if (connection is Railroad.Track track)
            {
                trackCount = track.BoardTrack.GetGridTracksCount();
            }
            else
            {
                trackCount = connection.Length / Railroad.Connection.TenCentimetrosInMilimeters;
            }

            // Defaults to one step down. A target at or above MaxSpeedIdx skips the loop and
            // yields 0.
            toSpeedIdx ??= connection.MaxSpeedIdx - 1;
            var cost = 0;
            for (var i = connection.MaxSpeedIdx; i > toSpeedIdx; i--)
            {
                cost += (int) Math.Ceiling(ConnectionUpgradeUnitPrice[i - 1] * trackCount);
            }

            return cost;
        }
        
        /// <summary>
        /// Refunds one speed step and records it as bulldozing income.
        /// </summary>
        public override BalanceChange ConnectionDowngrade(Railroad.Connection connection)
        {
            var profit = ConnectionDowngradeReward(connection);
            Plus(profit);
            CurrentCycleBalance?.AdjustBulldozing(profit);
            return new BalanceChange(profit);
        }
        
        //Semaphore upgrade
        
        public override bool CanUpgradeSemaphore(Building.IBuildingItem oldType, Building.IBuildingItem newType)
        {
            // Moving to a cheaper type gives a negative difference, which is a refund rather than
            // a spend.
            var diff = SemaphoreUpgradeCost(oldType, newType);
            return CanSpend(diff);
        }
        
        /// <summary>
        /// A positive difference is charged through Build(int), and a zero or negative one is
        /// refunded through Bulldoze(int). The signed difference is returned; for example, going
        /// from price 300 to 200 returns -100 and refunds 100.
        /// </summary>
        public override int UpgradeSemaphore(Building.IBuildingItem oldType, Building.IBuildingItem newType)
        {
            var diff = SemaphoreUpgradeCost(oldType, newType);
            if (diff > 0)
                Build(diff);
            else
                Bulldoze(-diff);

            return diff;
        }
        
        private static int SemaphoreUpgradeCost(Building.IBuildingItem oldType, Building.IBuildingItem newType)
        {
            var oldPrice = (int)oldType.BuyPrice;
            var newPrice = (int)newType.BuyPrice;
            return newPrice - oldPrice;
        }


        /// <summary>
        /// The first argument is the train; only eligible trains are paid.
        /// </summary>
        private void RewardAfterTrainScheduleFinished(object[] args)
        {
            var train = (Train.Train)args[0];
            if (!IsEligibleForXPPointsAndPenalties(train))
                return;
            RewardContractTrain(train);
        }

        /// <summary>
        /// Pays for the contract's prototype train when conditions are accepted. This path does not
        /// go through IsEligibleForXPPointsAndPenalties.
        /// </summary>
        private void RewardAfterContractConditionsAccepted(Game.Contract.Contract contract)
        {
            RewardContractTrain(contract.Prototype);
        }

        /// <summary>
        /// The payment is the contract's actual per-train payment minus the delay penalty for the
        /// last visit, clamped between 0 and the full payment. Example: a payment of 1000 and a
        /// 3-minute delay at 50 per minute pay 850, and a penalty above 1000 pays 0. Research
        /// points and the on-time count are only granted when every visit was on time.
        /// </summary>
        private void RewardContractTrain(Train.Train train)
        {
            var delayPenalty = ComputeDelayPenalty(train, train.LastVisited, train.LastScheduled);
            var reward = Mathf.Clamp(train.Contract.PaymentPerTrainActual - delayPenalty, 0,
                train.Contract.PaymentPerTrainActual);


            var primaryResearchPointsAwarded = 0;
            var secondaryResearchPointsAwarded = 0;
            if (train.AllVisitsOnTime)
            {
                primaryResearchPointsAwarded = train.Contract.PrimaryResearchAward;
                secondaryResearchPointsAwarded = train.Contract.SecondaryResearchAward;
                TrainsOnTime += 1;
                AddResearchPointsPrimary(primaryResearchPointsAwarded);
                AddResearchPointsSecondary(secondaryResearchPointsAwarded);
            }

            // Each research award is appended with its own color tag only when it is positive.
            var message = LsComplete.GetLocalizedString() + $" +{reward}";
            if (primaryResearchPointsAwarded > 0)
                message += $" <color=#278000><font=\"Font Awesome Pro-Regular-400 SDF\">\uf238</font> +{primaryResearchPointsAwarded}</color>";
            if (secondaryResearchPointsAwarded > 0)
                message += $" <color=#A4031F><font=\"Font Awesome Pro-Regular-400 SDF\">\uf238</font> +{secondaryResearchPointsAwarded}</color>";
            // Shown through a coroutine so messages for the same train can be spaced out in time.
            StartCoroutine(
                NewMessage(
                    train,
                    message,
                    Board.ScrollText.Type.Default));
            // Plus credits nothing with the economy off, but the reward is still recorded in the
            // cycle balance.
            Plus(reward);
            CurrentCycleBalance?.AdjustRewards(reward);
        }

        /// <summary>
        /// Primary points also raise PrimaryExperiencePointAwarded with the count; secondary points
        /// raise no event.
        /// </summary>
        public void AddResearchPointsPrimary(int count)
        {
            ResearchPointsPrimary += count;
            Deps.EventManager.TriggerEvent(Deps.EventManager.PrimaryExperiencePointAwarded, count);
        }

        public void AddResearchPointsSecondary(int count)
        {
            ResearchPointsSecondary += count;
        }

        /// <summary>
        /// Compares the logged visit with the last stop the schedule expected. Prototypes, trains
        /// without a scheduled stop, and non-stop stations other than the train's last scheduled
        /// stop are skipped. A delay shows a message, clears AllVisitsOnTime and plays the penalty
        /// sound, and a wrong platform shows its own message.
        /// </summary>
        private void PenalizeAfterTrainStopped(object[] args)
        {
            var train = (Train.Train)args[0];
            if (!IsEligibleForXPPointsAndPenalties(train))
                return;

            if (train.IsPrototype)
                return;

            var scheduledStop = train.LastStationBySchedule();
            if (scheduledStop == null)
                return;
            var actualStop = train.LastVisited;

            if (scheduledStop.NonStop && scheduledStop != train.LastScheduled)
                return;

            var delayPenalty = ComputeDelayPenalty(train, actualStop, scheduledStop);
            var minutes = actualStop.From.Subtract(scheduledStop.From);
            if (delayPenalty > 0 && minutes.Minutes > 0)
            {
                // The localized delay text receives the minute count, and the filled string is
                // handed to a message coroutine.
                LsDelay.FillLocalizedStringOnce(delay => StartCoroutine(NewMessage(train, delay, Board.ScrollText.Type.Alert)), minutes.Minutes);
                train.AllVisitsOnTime = false;
                FMODUnity.RuntimeManager.PlayOneShot(MoneyPenaltySound, train.BoardTrain.transform.position);
            }

            var badPlatform = ComputeBadPlatformPenalty(train, actualStop, scheduledStop);
            if (badPlatform > 0)
            {
                StartCoroutine(NewMessage(train, LsBadPlatform.GetLocalizedString() + $" -{badPlatform}", Board.ScrollText.Type.Alert));
            }

            var penalty = delayPenalty + badPlatform;
            if (penalty > 0)
            {
                Minus(badPlatform);
                CurrentCycleBalance?.AdjustPenalties(penalty);
            }
        }

        /// <summary>
        /// Rewards, research points and penalties apply only with the economy on, and only to
        /// non-prototype trains that have a contract.
        /// </summary>
        private bool IsEligibleForXPPointsAndPenalties(Train.Train train)
        {
            if (!EconomyEnabled)
                return false;
            if (train.Contract == null)
                return false;
            if (train.IsPrototype)
                return false;
            return true;
        }

        /// <summary>
        /// The arguments are the contract, then its status. Only rejecting a mandatory contract
        /// costs its RejectPenalization.
        /// </summary>
        private void ContractRejected(object[] args)
        {
            var contract = (Game.Contract.Contract)args[0];
            var status = (ContractStatus)args[1];
            if (status != ContractStatus.MANDATORY)
                return;

            Minus(contract.RejectPenalization);
            CurrentCycleBalance?.AdjustPenalties(contract.RejectPenalization);
        }

        /// <summary>
        /// Keeps messages for one train at least a second apart. If the previous message was under
        /// a second ago, the train's timestamp moves one second ahead and this message waits a
        /// second; otherwise the timestamp becomes now. The target node is read before waiting, and
        /// the text is shown only if that node has a board node.
        /// </summary>
        private IEnumerator NewMessage(Train.Train train, string message, Board.ScrollText.Type type)
        {
            var targetNode = train.OccupiedNodes.FirstOrDefault();

            // Example: a previous message at 10.0 and now 10.4 sets the timestamp to 11.4, and
            // this text appears after a one-second wait.
            if (train.LastMessageTime + 1f > UnityEngine.Time.fixedUnscaledTime)
            {
                train.LastMessageTime = UnityEngine.Time.fixedUnscaledTime + 1f;
                yield return new WaitForSeconds(1f);
            }
            else
            {
                train.LastMessageTime = UnityEngine.Time.fixedUnscaledTime;
            }

            if (targetNode != null && targetNode.GetBoardNode())
            {
                yield return NewMessage(targetNode, message, type);
            }

            yield return null;
        }

        /// <summary>
        /// Shows the text immediately at the node's board position; yielding lets it run nested
        /// inside the train overload.
        /// </summary>
        private IEnumerator NewMessage(Railroad.Node targetNode, string message,
            Board.ScrollText.Type type = Board.ScrollText.Type.Default)
        {
            Board.ScrollText.ShowText(ScrollTextPrefab, message, targetNode.GetBoardNode().GetPosition(), type);
            yield return null;
        }

        /// <summary>
        /// Public because AnimateBalanceIncrease hands it to each floating text as its callback.
        /// </summary>
        public void Plus(int addend)
        {
            if (!EconomyEnabled)
                return;
            MoneyAmount += addend;
        }

        /// <summary>
        /// No floor is applied, so the balance can go negative.
        /// </summary>
        private void Minus(int subtrahend)
        {
            if (!EconomyEnabled)
                return;
            MoneyAmount -= subtrahend;
        }

        /// <summary>
        /// Charges a flat 500 when a switch is run through. The first argument must be the switch,
        /// whose position places the sound and the text.
        /// </summary>
        private void RunThrough(object[] args)
        {
            var fine = 500;

            Minus(fine);
            CurrentCycleBalance?.AdjustPenalties(fine);

            var node = (Railroad.Switch)args[0];
            FMODUnity.RuntimeManager.PlayOneShot(MoneyPenaltySound, node.GetBoardNode().GetPosition());
            Board.ScrollText.ShowText(ScrollTextPrefab, "-" + fine + " <size=80%>(" + LsRunThrough.GetLocalizedString() + ")</size>",
                node.GetBoardNode().GetPosition(), Board.ScrollText.Type.Alert);
        }

        /// <summary>
        /// No penalty applies if the schedule names no platform, if the platform connections match
        /// by name, or if the scheduled stop is non-stop or a terminus. Otherwise the contract's
        /// WrongPlatformPenalization is charged.
        /// </summary>
        private static int ComputeBadPlatformPenalty(Train.Train train, Schedule.StationVisit actualStop,
            Schedule.StationVisit scheduledStop)
        {
            if (scheduledStop.Platform == null ||
                actualStop.Platform.Connection.EqualsByName(scheduledStop.Platform.Connection) ||
                scheduledStop.NonStop ||
                scheduledStop.Terminus)
                return 0;
            Debug.Log($"Bad platform for train {train.ReportingNumber}");
            return train.Contract.WrongPlatformPenalization;
        }

        /// <summary>
        /// Lateness is whole minutes (seconds divided by 60, truncated), capped at 10, times the
        /// contract's DelayPenalization. Arriving early or on time gives 0. Examples: 14 minutes
        /// late at 50 per minute gives 500, and 90 seconds late counts as 1 minute.
        /// </summary>
        private static int ComputeDelayPenalty(Train.Train train, Schedule.StationVisit actualStop,
            Schedule.StationVisit scheduledStop)
        {
            var difference = (int) actualStop.From.Subtract(scheduledStop.From).TotalSeconds / 60;
            Debug.Log(
                $"Difference in minutes for train {train.ReportingNumber} [{actualStop.Station.Name}]:{difference}");
            if (difference > 10)
                difference = 10;
            return difference > 0 ? difference * train.Contract.DelayPenalization : 0;
        }

        public void RecordCheating()
        {
            HasCheated = true;
        }

        /// <summary>
        /// Splits moneyToAdd into random chunks and flies each as a pooled floating text from near
        /// startingLocation to a point near the top centre of the screen. Each chunk's callback
        /// credits it through Plus, so the money arrives piece by piece. Larger chunks get longer
        /// move times, mapped from the min..max range onto animationTime/4..animationTime, and
        /// fonts from 60 to 100.
        /// </summary>
        public void AnimateBalanceIncrease(int moneyToAdd, int moneyIncrementMin,
            int moneyIncrementMax, float animationTime, Vector2 startingLocation)
        {
            var targetLocation = new Vector3(Screen.width / 2 - 70, Screen.height - 50, 0);

            var totalIncremented = moneyToAdd;
            var startTime = 0f;
            while (totalIncremented > 0)
            {
                // Unity's integer Random.Range excludes the maximum. The last chunk is trimmed to
                // what remains, so the chunks add up to exactly moneyToAdd.
                var moneyIncrement = UnityEngine.Random.Range(moneyIncrementMin, moneyIncrementMax);
                if (moneyIncrement > totalIncremented)
                    moneyIncrement = totalIncremented;
                totalIncremented -= moneyIncrement;

                var moveTime = Utils.MathUtils.Map(moneyIncrement,
                    moneyIncrementMin, moneyIncrementMax, animationTime / 4, animationTime);

                //We are in Screenspace, this is the simplest option to align the floatingmoneys
                var fillStartingLocation =
                    new Vector3(
                        startingLocation.x + UnityEngine.Random.Range(-150, 150),
                        startingLocation.y, 0);

                // Start times add up by each chunk's share of the total, with the share added
                // before use. Example: with 1000 to add, a first chunk of 250 starts at
                // animationTime/4.
                var moneyPercent = 1.0f * moneyIncrement / moneyToAdd;
                var animTime = moneyPercent * animationTime;
                startTime += animTime;
                //move the font size up on big increments
                var fontSize = Utils.MathUtils.Map(moneyIncrement,
                    moneyIncrementMin, moneyIncrementMax, 60, 100);

                var flM = FloatingMoneyPrefab.GetPooledInstance<FloatingText>(UIHolder);
                flM.transform.position = fillStartingLocation;
                flM.Init(targetLocation, moveTime, moneyIncrement, startTime, fontSize, null, () => { Plus(moneyIncrement); });
            }
        }

        /// <summary>
        /// Uses the same chunking, timing and sizing as AnimateBalanceIncrease but targets a point
        /// right of the money target. The flag picks which research total each chunk's callback
        /// adds to, and it is also passed to the floating text.
        /// </summary>
        public void AnimateResearchPointIncrease(int researchPointsToAdd, int researchIncrementMin,
            int researchIncrementMax, float animationTime, Vector2 startingLocation,
            bool secondaryInsteadOfPrimaryPoints)
        {
            var targetLocation = new Vector3(Screen.width / 2 + 100, Screen.height - 50, 0);

            var totalIncremented = researchPointsToAdd;
            var startTime = 0f;
            while (totalIncremented > 0)
            {
                var researchIncrement = UnityEngine.Random.Range(researchIncrementMin, researchIncrementMax);
                if (researchIncrement > totalIncremented)
                    researchIncrement = totalIncremented;
                totalIncremented -= researchIncrement;

                var moveTime = Utils.MathUtils.Map(researchIncrement,
                    researchIncrementMin, researchIncrementMax, animationTime / 4, animationTime);

                //We are in Screenspace, this is the simplest option to align the floatingResearch
                var fillStartingLocation =
                    new Vector3(
                        startingLocation.x + UnityEngine.Random.Range(-150, 150),
                        startingLocation.y, 0);

                var researchPercent = 1.0f * researchIncrement / researchPointsToAdd;
                var animTime = researchPercent * animationTime;
                startTime += animTime;
                //move the font size up on big increments
                var fontSize = Utils.MathUtils.Map(researchIncrement,
                    researchIncrementMin, researchIncrementMax, 60, 100);

                var flR = FloatingResearchPrefab.GetPooledInstance<FloatingText>(UIHolder);
                flR.transform.position = fillStartingLocation;
                flR.Init(
                    targetLocation,
                    moveTime,
                    researchIncrement,
                    startTime,
                    fontSize,
                    null,
                    secondaryInsteadOfPrimaryPoints
                            ? () => { AddResearchPointsSecondary(researchIncrement); }
                            : () => { AddResearchPointsPrimary(researchIncrement); },
                    secondaryInsteadOfPrimaryPoints
                );
            }
        }

        /// <summary>
        /// A snapshot of the wallet's persistent fields, taken by the constructor and written back
        /// by Load; TrainsOnTime travels in experiencePoints. The cycle balance and history are
        /// kept as references, not copies.
        /// </summary>
        [Serializable]
        public class SavedWallet
        {
            private readonly int moneyAmount;
            private readonly int experiencePoints;
            private readonly bool economyEnabled;
            private readonly bool hasCheated;
            private readonly int researchPointsPrimary;
            private readonly int researchPointsSecondary;
            private readonly CycleBalance currentCycleBalance;
            private readonly IList<CycleBalance> cycleBalancesHistory;

            private SavedWallet()
            {
            }

            public SavedWallet(CryptoCurrencyWallet wallet)
            {
                moneyAmount = wallet.MoneyAmount;
                experiencePoints = wallet.TrainsOnTime;
                economyEnabled = wallet.EconomyEnabled;
                hasCheated = wallet.HasCheated;
                researchPointsPrimary = wallet.ResearchPointsPrimary;
                researchPointsSecondary = wallet.ResearchPointsSecondary;
                currentCycleBalance = wallet.CurrentCycleBalance;
                cycleBalancesHistory = wallet.CycleBalancesHistory;
            }

            /// <summary>
            /// Restores each field, then replaces a missing current balance with one for the
            /// current cycle and a missing history with an empty list, so a save lacking them still
            /// loads into a usable wallet.
            /// </summary>
            public void Load(CryptoCurrencyWallet wallet)
            {
                wallet.MoneyAmount = moneyAmount;
                wallet.TrainsOnTime = experiencePoints;
                wallet.EconomyEnabled = economyEnabled;
                wallet.HasCheated = hasCheated;
                wallet.ResearchPointsPrimary = researchPointsPrimary;
                wallet.ResearchPointsSecondary = researchPointsSecondary;
                wallet.CurrentCycleBalance = currentCycleBalance;
                wallet.CycleBalancesHistory = cycleBalancesHistory;

                wallet.CurrentCycleBalance ??=
                    new CycleBalance(Context.Ctx.Deps.GameControllers.TimeController.CurrentCycleOrdinal);
                wallet.CycleBalancesHistory ??= new List<CycleBalance>();
            }
        }
    }
}
