using Game.Contract;
using Game.Controller;
using Game.Hud.Detail.StationPanel;
using Game.Train;
using TMPro;
using UnityEngine;

namespace Game.Hud
{
    public class TrainButton : AbstractUiView
    {

        public TrainVisit TrainVisit;
        public TextMeshProUGUI ReportingNumberText;
        public UIElements.MultiTargetButton MultiTargetButton;

        public void SetupButton(Train.Train train)
        {
            // Each call adds another listener, so calling it twice on one button raises two
            // clicks.
            MultiTargetButton.onClick.AddListener(() => Deps.InputController.TrainClicked(train, this));

            TrainVisit.Train = train;
            ReportingNumberText.text = train.ReportingNumber;
        }
    }
}
