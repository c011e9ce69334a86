/*
 * Controls the collapsible "enter" area inside an overview row. Each frame it shows the expand
 * toggle only for a waiting train that has a next station visit once the OverviewEnter research is
 * done; HidesByUnlocking shows in the other cases. Toggle, Expand and Collapse switch the enter
 * panel against HidesByExpanding and record the state in expanded.
 */
using UnityEngine;

namespace Game.Hud.Detail.Overview
{

    public class TrainOverviewEnterGroup : MonoBehaviour
    {
        public TrainEnterPanel TrainEnterPanel;
        public GameObject HidesByExpanding;
        public GameObject ShowingToggle;
        public GameObject HidesByUnlocking;

        public Train.Train Train;
        private bool expanded;

        void Update()
        {
            // Until SetItem assigns a train, the visibility of the toggle is not touched.
            if (Train == null)
            {
                return;
            }

            var col = Train.NextStationVisit();
            var showToggle =
                Context.Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.OverviewEnter)
                && !Train.OnBoard
                && col != null;
            ShowingToggle.SetActive(showToggle);
            HidesByUnlocking.SetActive(!showToggle);
        }

        public void Toggle()
        {
            if (expanded)
            {
                Collapse();
            }
            else
            {
                Expand();
            }
        }

        private void Expand()
        {
            TrainEnterPanel.gameObject.SetActive(true);
            HidesByExpanding.SetActive(false);
            expanded = true;
        }

        public void Collapse()
        {
            TrainEnterPanel.gameObject.SetActive(false);
            // Collapse is public so the row can force the group closed once its train is on the
            // board.
            HidesByExpanding.gameObject.SetActive(true);
            expanded = false;
        }

        public void SetItem(Train.Train item)
        {
            TrainEnterPanel.SetItem(item);
            Train = item;
            // A new train always starts collapsed, and the toggle visibility is updated at once
            // instead of on the next frame.
            Collapse();
            Update();
        }
    }
}
