/*
 * Compares a trial run's contract with the train it was based on and lets the player accept or
 * decline it. Show stores both and displays the contract train's and the original train's
 * destinations. Accepting copies the contract's scheduled visits onto the level train with the
 * same reporting number, saves the community level and reopens it in the editor. Declining reopens
 * the editor unchanged. Each choice sets the close sound before hiding.
 */
using FMODUnity;
using Game.Contract;
using Game.Context;
using Game.Level;
using Game.Train;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Game.Hud.Modals
{
    public class TrialTrainResultModal : AbstractModal
    {
        [Header("Contract information")]
        public TextMeshProUGUI ContractNumber;
        public TextMeshProUGUI ActualAvgSpeed;
        public Destinations DestinationsActual;
        public Destinations DestinationsOriginal;

        [Header("Sounds")]
        public EventReference AcceptSound;
        public EventReference DeclineSound;

        [Header("Other")]
        private Contract.Contract contract;
        private Train.Train originalContract;
        public void AcceptClicked()
        {
            CloseSound = AcceptSound;
            Hide();
            var l = Ctx.Deps.LevelController.CurrentLevel;
            // First throws if no level train has the original's reporting number.
            l.Trains.First(x => x.ReportingNumber == originalContract.ReportingNumber).ScheduledVisits = contract.Prototype.ScheduledVisits;
            Ctx.Deps.StorageController.SaveCommunityLevel(l);
            SceneController.Get().EditLevel(l.LevelDefinition);
        }

        public void DeclineClicked()
        {
            CloseSound = DeclineSound;
            Hide();
            // If there is no current level, null is passed to EditLevel.
            SceneController.Get().EditLevel(Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition);
        }

        public void Show(Contract.Contract contract, Train.Train originalContract)
        {
            Show();
            this.contract = contract;
            this.originalContract = originalContract;
            
            DestinationsActual.DisplayTrain(contract.CurrentTrain);
            DestinationsOriginal.DisplayTrain(originalContract);
            ContractNumber.text = contract.ContractNumber.ToString();
        }
    }
}
