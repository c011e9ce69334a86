/*
 * Holds one time cycle's income and spending as four signed totals and derives operational,
 * construction and overall turnover from them.
 */
using System;

namespace Game.Score
{
    [Serializable]
    public class CycleBalance
    {
        public int Cycle { get; }

        public int Rewards { get; protected set; }

        public int Penalties { get; protected set; }

        public int Building { get; protected set; }

        public int Bulldozing { get; protected set; }

        public int OperationalTurnover => Rewards + Penalties;

        public int ConstructionTurnover => Building + Bulldozing;

        public int Total => OperationalTurnover + ConstructionTurnover;

        private CycleBalance()
        {
        }

        /// <summary>
        /// Costs are stored negated because AdjustPenalties and AdjustBuilding subtract; a 500 fine
        /// moves Penalties from 0 to -500. That is why Total can simply sum all four fields.
        /// </summary>
        public CycleBalance(int cycle, int rewards = 0, int penalties = 0, int building = 0, int bulldozing = 0)
        {
            Cycle = cycle;
            Rewards = rewards;
            Penalties = penalties;
            Building = building;
            Bulldozing = bulldozing;
        }

        public void AdjustRewards(int amount)
        {
            Rewards += amount;
        }

        public void AdjustPenalties(int amount)
        {
            Penalties -= amount;
        }

        public void AdjustBuilding(int amount)
        {
            Building -= amount;
        }

        public void AdjustBulldozing(int amount)
        {
            Bulldozing += amount;
        }
    }
}
