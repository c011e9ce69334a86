/*
 * Fills three fixed row slots with the next trains the timetable says to prepare, in the order it
 * returns them. Slots with no train are hidden.
 */
using System.Linq;
using Game.Context;
using TMPro;
using Utils;

namespace Game.Hud.Detail.Overview
{
    using Controller;

    public class OverviewUpcomingTrain : AbstractUiView
    {
        public OverviewTrainItem NextTrain;
        public OverviewTrainItem NextTrain2;
        public OverviewTrainItem NextTrain3;

        protected override void OnUiUpdate()
        {
            // Materialized once, so every slot reads from the same result.
            var nextTrains = Deps.Timetable.GetNextTrainToPrepare(3).ToList();
            NextTrain.Item = nextTrains.FirstOrDefault();
            if (NextTrain.Item != null)
            {
                NextTrain.Show();
            }
            else
            {
                NextTrain.Hide();
            }
            
            NextTrain2.Item = nextTrains.Skip(1).FirstOrDefault();
            if (NextTrain2.Item != null)
            {
                NextTrain2.Show();
            }
            else
            {
                NextTrain2.Hide();
            }
            
            NextTrain3.Item = nextTrains.Skip(2).FirstOrDefault();
            // This slot also has its whole GameObject switched on or off, unlike the first two.
            NextTrain3.gameObject.SetActive(NextTrain3.Item != null);
            if (NextTrain3.Item != null)
            {
                NextTrain3.Show();
            }
            else
            {
                NextTrain3.Hide();
            }
        }
    }
}
