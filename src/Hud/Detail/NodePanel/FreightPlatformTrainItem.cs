/*
 * List entry for one train at a freight platform. Init stores the panel and the train and writes
 * the train's reporting number into TrainNumber.
 */
using Utils;

namespace Game.Hud.Detail.NodePanel
{
    public class FreightPlatformTrainItem : UnityEngine.MonoBehaviour
    {
        public TMPro.TextMeshProUGUI TrainNumber;

        private Game.Hud.NodePanel.FreightPlatformDetail detailPanel;

        private Game.Train.Train train;

        public void Init(Game.Hud.NodePanel.FreightPlatformDetail detailPanel, Game.Train.Train train)
        {
            this.train = train;
            this.detailPanel = detailPanel;

            TrainNumber.text = train.ReportingNumber;
        }
    }
}
