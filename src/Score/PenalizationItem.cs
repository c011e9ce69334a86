/*
 * Fills one row of the penalty list from a log entry. It shows the time as hours and minutes, the
 * train, the penalty type, any extra info and the signed point value.
 */
using Game.Hud.LeftPanel;
using Utils;
using TMPro;

namespace Game.Score {
    public class PenalizationItem : AbstractListPanelItem<PenalizationLogEntry> {
        public TextMeshProUGUI Time;
        public TextMeshProUGUI Type;
        public TextMeshProUGUI Train;
        public TextMeshProUGUI Additional;
        public TextMeshProUGUI Points;

        /// <summary>
        /// The base class handles the row's even/odd state before the labels are set.
        /// </summary>
        public override void SetItem(PenalizationLogEntry item, bool even) {
            base.SetItem(item, even);
            Time.text = StringUtils.TimeHHMM(item.Time);
            Train.text = item.Train;
            Type.text = item.Type;
            Additional.text = item.AdditionalInfo;
            Points.text = item.Points.ToString();
        }
    }
}
