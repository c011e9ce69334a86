/*
 * Row button for one train: SetupButton binds its click to the input controller with the train and
 * this button, points the TrainVisit at the train and shows its reporting number.
 */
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
            // A reused row's listener for its earlier train is removed first.
            MultiTargetButton.onClick.RemoveAllListeners();
            MultiTargetButton.onClick.AddListener(() => Deps.InputController.TrainClicked(train, this));

            TrainVisit.Train = train;
            ReportingNumberText.text = train.ReportingNumber;
        }
    }
}
