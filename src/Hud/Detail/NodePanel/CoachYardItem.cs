/*
 * Row for one train type in the coach-yard panel. It shows how many trains of that type are stored
 * and lists up to three matching trains from the station's ReuseWaitingTrains as buttons. It also
 * shows one icon for the sign of the station's stabling contract balance. Init and SetCoachYard
 * must run before Update, which redraws the row each frame. Update also caches the waiting list so
 * ShowTrainDetail can resolve a button index. SpawnECSTrain releases a stored train through the
 * spawn controller when at least one is stored.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.Train;
using JetBrains.Annotations;
using UIElements;
using UnityEngine;
using UnityEngine.Localization;
using Utils;

namespace Game.Hud.Detail.NodePanel
{
    public class CoachYardItem : MonoBehaviour
    {
        public TMPro.TextMeshProUGUI Count;

        /// <summary>
        /// Indexed in step with the waiting-train list. This array and ShowTrainDetailButtonLabels
        /// need at least three entries for the loop in Update.
        /// </summary>
        public MultiTargetButton[] ShowTrainDetailButtons;

        public TMPro.TextMeshProUGUI[] ShowTrainDetailButtonLabels;

        public Tooltip[] ShowTrainDetailButtonTooltips;

        public MultiTargetButton ReleaseAsShuntButton;

        public TMPro.TextMeshProUGUI BalancedIcon;

        public TMPro.TextMeshProUGUI InGtOutIcon;

        public TMPro.TextMeshProUGUI InLtOutIcon;

        public CachedLocalizedString LsInGtOutTooltip;

        public CachedLocalizedString LsInLtOutTooltip;

        public CachedLocalizedString LsShowDetailTooltipCanDispatch;

        public CachedLocalizedString LsShowDetailTooltipCantDispatch;

        private TrainType trainType;

        private CoachYard coachYard;

        /// <summary>
        /// Rebuilt every Update. A detail button's index refers to this list as of the latest
        /// frame.
        /// </summary>
        private List<Train.Train> waitingTrains;

        /// <summary>
        /// Starts at 0, so a zero balance on the first frame matches it and leaves the icons as
        /// they were set up.
        /// </summary>
        private int oldBalance;

        private int FreeCount => coachYard.StoredTrainsCount[trainType];

        /// <summary>
        /// Releasing needs at least one stored train of this type.
        /// </summary>
        private bool CanRelease => FreeCount > 0;

        public void Init(TrainType trainType)
        {
            this.trainType = trainType;
        }

        public void SetCoachYard(CoachYard coachYard)
        {
            this.coachYard = coachYard;
        }

        private void Update()
        {
            int c = FreeCount;
            Count.text = $"{c}×";

            bool canRelease = CanRelease;
            foreach (Tooltip tooltip in ShowTrainDetailButtonTooltips)
            {
                // Every detail button's tooltip switches between the can-dispatch and
                // cannot-dispatch wording.
                tooltip.DynamicLocalizedText =
                    canRelease ? LsShowDetailTooltipCanDispatch : LsShowDetailTooltipCantDispatch;
            }

            ReleaseAsShuntButton.interactable = canRelease;

            // List of current waiting trains of the again train type
            waitingTrains =
                coachYard.Station.ReuseWaitingTrains.Where(t => t.TrainType == trainType).Take(3).ToList();

            for (int i = 0; i < 3; i++)
            {
                bool hasWaitingTrain = i < waitingTrains.Count;
                MultiTargetButton btn = ShowTrainDetailButtons[i];
                // SetActive is called only when the button's state actually changes.
                if (btn.gameObject.activeSelf != hasWaitingTrain)
                {
                    btn.gameObject.SetActive(hasWaitingTrain);
                }

                if (hasWaitingTrain)
                {
                    ShowTrainDetailButtonLabels[i].text = waitingTrains[i].ReportingNumber;
                }
            }

            UpdateBalanceIcons();
        }

        private void UpdateBalanceIcons()
        {
            // A positive balance selects InGtOutIcon, a negative one InLtOutIcon, and zero
            // BalancedIcon.
            var balance = coachYard.Station.ContractBalances.Stabling[trainType];

            if (balance == oldBalance)
            {
                return;
            }
            oldBalance = balance;

            // All three icons are hidden first, so exactly one is visible after the branches
            // below.
            BalancedIcon.gameObject.SetActive(false);
            InGtOutIcon.gameObject.SetActive(false);
            InLtOutIcon.gameObject.SetActive(false);

            if (balance == 0)
            {
                BalancedIcon.gameObject.SetActive(true);
            }
            else if (balance > 0)
            {
                InGtOutIcon.gameObject.SetActive(true);
                LsInGtOutTooltip.FillLocalizedString(
                    s => InGtOutIcon.GetComponent<Tooltip>().Text =
                             string.Format("{0} {1}", balance, s));
            }
            else
            {
                InLtOutIcon.gameObject.SetActive(true);
                // The balance is negated so the tooltip shows a positive count; -3 is shown as "3"
                // followed by the localized text.
                LsInLtOutTooltip.FillLocalizedString(
                    s => InLtOutIcon.GetComponent<Tooltip>().Text =
                             string.Format("{0} {1}", -balance, s));
            }
        }

        [UsedImplicitly]
        public void ShowTrainDetail(int idx)
        {
            // An index past the current list throws, but Update hides the buttons beyond the list.
            Train.Train train = waitingTrains[idx];
            Ctx.Deps.DetailPanel.ShowTrain(train, false);
        }

        [UsedImplicitly]
        public void SpawnECSTrain()
        {
            // This repeats the button's interactable check in case the handler runs while nothing
            // is stored.
            if (!CanRelease)
            {
                return;
            }

            // The secondary modifier key state is passed through; what it changes is up to
            // SpawnTrainInCoachYard.
            Ctx.Deps.GameControllers.TrainSpawnController.SpawnTrainInCoachYard(
                Ctx.Deps.GameControllers.TrainController.CreateECSTrain(trainType),
                coachYard,
                Ctx.Deps.InputController.SecondaryModifKeyPressed());
        }
    }
}
