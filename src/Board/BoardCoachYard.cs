/*
 * Shows a coach yard as a single-point connection. InitCoachYard places it at a grid point.
 * Refresh shows the stored-train counts in the tag panel, then copies this yard's visual state to
 * the entry's board object and refreshes it, so both draw the same way.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Hud;
using Game.Railroad;
using UnityEngine;
using Track = Game.Railroad.Track;

namespace Game.Board
{
    public class BoardCoachYard : BoardConnectionStub<CoachYard>
    {
        public CoachYard CoachYard
        {
            get => TConnection;
            set => TConnection = value;
        }

        public void InitCoachYard(
            Vector2 point
        )
        {
            InitConnectionStub(point);
        }

        public override void Refresh()
        {
            Dictionary<TrainType, int> storedTrains = CoachYard.StoredTrainsCount;
            // The panel shows only when at least one train type has a positive count.
            if (storedTrains.Any(pair => pair.Value > 0))
            {
                TagTitlePanel.Show();
                // Counts appear in commuter/urban/IC order, for example "2/0/1". Each of the three
                // keys must be in the dictionary, or indexing throws.
                TagTitlePanel.SetText($"{storedTrains[TrainType.COMMUTER]}/{storedTrains[TrainType.URBAN]}/{storedTrains[TrainType.IC]}");
            }
            else
            {
                TagTitlePanel.Hide();
            }

            // The state is copied before the entry's Refresh so that Refresh redraws with it.
            CoachYard.Entry.BoardCoachYardEntry.State = State;
            CoachYard.Entry.BoardCoachYardEntry.Refresh();
        }

        public override Bounds GetBounds()
        {
            Bounds bounds = base.GetBounds();
            // Expand adds 64 to the size on x and y, so the 1-unit stub box becomes 65 by 65.
            bounds.Expand(new Vector3(64f, 64f));
            return bounds;
        }
    }
}
