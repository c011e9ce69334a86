/*
 * Freight platform shown as a single-point connection. Refresh shows the number of stored trains
 * in the tag panel and hides the panel when there are none.
 */
using Game.Contract;
using Game.Hud;
using Game.Railroad;
using UnityEngine;

namespace Game.Board
{
    public class BoardFreightPlatform : BoardConnectionStub<FreightPlatform>
    {
        
        public FreightPlatform FreightPlatform
        {
            get => TConnection;
            set => TConnection = value;
        }

        public void InitFreightPlatform(Vector2 point)
        {
            InitConnectionStub(point);
        }

        public override void Refresh()
        {
            if (FreightPlatform.StoredTrains.Count > 0)
            {
                TagTitlePanel.Show();
                // For example, three stored trains show "3".
                TagTitlePanel.SetText(FreightPlatform.StoredTrains.Count.ToString());
            }
            else
            {
                TagTitlePanel.Hide();
            }
        }
    }
}
