/*
 * List entry for one train: SetTrain shows the train's reporting number and keeps the train, and a
 * click passes that train and this entry to the input controller's train-click handler.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using Game.Context;
using Game.Controller;
using Game.Hud.Modals;
using Game.Schedule;
using Utils;

namespace Game.Hud.Detail.StationPanel
{
    public class MissedTrain : MonoBehaviour
    {
        public TextMeshProUGUI Title;

        private Train.Train train;

        public void SetTrain(Game.Train.Train train)
        {
            Title.text = train.ReportingNumber;
            this.train = train;
        }

        public void Clicked()
        {
            Ctx.Deps.InputController.TrainClicked(train, this);
        }
    }
}
