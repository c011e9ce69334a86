/*
 * Defines the abstract money and inventory controller that game modes implement. It covers pricing
 * checks and purchases for building, bulldozing, semaphore and connection upgrades, and stations.
 * Most purchase methods return a BalanceChange, which pairs a money delta with per-item inventory
 * deltas. BalanceChange supports addition and subtraction, and it drops any inventory entry whose
 * net change reaches zero. Because of that, an empty dictionary always means no inventory change.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Building;
using Game.Controller;

namespace Game.Score
{
    public abstract class Wallet : AbstractController
    {
        /// <summary>
        /// Virtual, so a subclass can replace how the amount is stored or computed.
        /// </summary>
        public virtual int MoneyAmount { get; protected set; }
        public CycleBalance CurrentCycleBalance { get; protected set; }
        public IList<CycleBalance> CycleBalancesHistory { get; protected set; }

        public abstract int AmountToPay(IBuilder builder);
        public abstract int AmountToRefund(IBulldozer bulldozer);
        public abstract bool CanBuild(IBuilder builder);
        public abstract bool CanBuild(IBuildingItem buildingItem);
        public abstract bool CanBuild(IBuildingItem buildingItem, int count);
        public abstract BalanceChange Build(IBuilder builder);
        public abstract BalanceChange Build(IBuildingItem buildingItem);
        public abstract BalanceChange Build(IBuildingItem buildingItem, int count);
        public abstract BalanceChange Bulldoze(IBulldozer bulldozer);
        public abstract BalanceChange Bulldoze(IBuildingItem buildingItem);
        public abstract BalanceChange Bulldoze(IBuildingItem buildingItem, int count);
        public abstract bool CanUpgradeSemaphore(IBuildingItem oldType, IBuildingItem newType);
        public abstract int UpgradeSemaphore(IBuildingItem oldType, IBuildingItem newType);
        public abstract bool BuyAutoBlock(Railroad.AutoBlock autoBlock);
        public abstract bool BuyStation(int boughtStationCount);
        public abstract int ConnectionUpgradeCost(Railroad.Connection connection);
        public abstract bool CanUpgradeConnection(Railroad.Connection connection);
        public abstract BalanceChange ConnectionUpgrade(Railroad.Connection connection);
        /// <summary>
        /// toSpeedIdx is optional and passed as null by default. Its meaning is left to the
        /// implementation.
        /// </summary>
        public abstract int ConnectionDowngradeReward(Railroad.Connection connection, int? toSpeedIdx = null);
        public abstract BalanceChange ConnectionDowngrade(Railroad.Connection connection);
        public abstract void Disable();

        /// <summary>
        /// Invariant: InventoryChanges never holds a zero value. Both constructors and
        /// UpdateInventoryChanges enforce this, which is what lets IsEmpty and IsInventoryChange
        /// rely on Count alone.
        /// </summary>
        public class BalanceChange
        {
            public int MoneyChange { get; }
            public Dictionary<IBuildingItem, int> InventoryChanges { get; }

            public bool IsEmpty => MoneyChange == 0 && InventoryChanges.Count == 0;
            public bool IsMoneyChange => MoneyChange != 0;
            public bool IsInventoryChange => InventoryChanges.Count != 0;
            public bool IsMixingMoneyWithInventory => IsMoneyChange && IsInventoryChange;

            /// <summary>
            /// All is true on an empty dictionary. So a change with zero money and no inventory
            /// counts as purely negative, and so does −50 money with no items.
            /// </summary>
            public bool IsPurelyNegative => MoneyChange <= 0 && InventoryChanges.Values.All(balance => balance <= 0);

            public BalanceChange(int moneyChange)
            {
                MoneyChange = moneyChange;
                InventoryChanges = new Dictionary<IBuildingItem, int>();
            }

            /// <summary>
            /// A zero change produces an empty dictionary, so new BalanceChange(item, 0) is empty.
            /// </summary>
            public BalanceChange(IBuildingItem buildingItem, int change)
            {
                MoneyChange = 0;
                if (change != 0)
                {
                    InventoryChanges = new Dictionary<IBuildingItem, int> {{buildingItem, change}};
                }
                else
                {
                    InventoryChanges = new Dictionary<IBuildingItem, int>();
                }
            }

            /// <summary>
            /// Example: existing {A: 2} plus change −2 gives 0 for A, and the entry is removed. A
            /// missing key is first seeded with 0 so that += works.
            /// </summary>
            public void UpdateInventoryChanges(IBuildingItem buildingItem, int change)
            {
                if (change == 0)
                {
                    return;
                }
                if (!InventoryChanges.ContainsKey(buildingItem))
                {
                    InventoryChanges[buildingItem] = 0;
                }
                InventoryChanges[buildingItem] += change;
                if (InventoryChanges[buildingItem] == 0)
                {
                    InventoryChanges.Remove(buildingItem);
                }
            }

            /// <summary>
            /// Builds a new object and leaves both operands unchanged. Example: (money 10, {A: 1})
            /// − (money 4, {A: 1}) gives money 6 and no inventory entries.
            /// </summary>
            public static BalanceChange operator -(BalanceChange minuend, BalanceChange subtrahend)
            {
                var result = new BalanceChange(minuend.MoneyChange - subtrahend.MoneyChange);
                result.Register(minuend);
                result.Register(subtrahend, -1);
                return result;
            }

            public static BalanceChange operator +(
                BalanceChange summand1,
                BalanceChange summand2
            )
            {
                var result = new BalanceChange(summand1.MoneyChange + summand2.MoneyChange);
                result.Register(summand1);
                result.Register(summand2);
                return result;
            }

            /// <summary>
            /// Merges another change's inventory entries into this one, scaled by factor.
            /// Subtraction passes −1, and addition keeps the default 1.
            /// </summary>
            private void Register(BalanceChange minuend, int factor = 1)
            {
                foreach (var inventoryChange in minuend.InventoryChanges)
                {
                    UpdateInventoryChanges(inventoryChange.Key, factor * inventoryChange.Value);
                }
            }
        }
    }
}
