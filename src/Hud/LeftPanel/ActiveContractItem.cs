/*
 * Row for one active contract in the left panel. SetItem fills the fields that stay fixed for a
 * contract: number, train type, stations, rewards and penalties. OnUiUpdate keeps refreshing the
 * changing ones: next arrival, the train on board, the dispatch count, status, whether rejecting
 * is possible, and research awards. Each row has two collapsible sections, Detail and Reject,
 * which the click handlers toggle. The station and train buttons open the detail panel, and
 * confirming a reject hands the contract to the contract controller.
 */
using Game.Contract;
using Game.Context;
using Game.Hud.Detail;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.LeftPanel
{
    public class ActiveContractItem : AbstractListPanelItem<Contract.Contract>
    {
        public TextMeshProUGUI Title;
        public TextMeshProUGUI TrainType;
        public TextMeshProUGUI Next;
        public TextMeshProUGUI Mandatory;
        public TextMeshProUGUI From;
        public TextMeshProUGUI To;
        public TextMeshProUGUI TrainNumber;
        public Button TrainButton;
        public TextMeshProUGUI State;
        public TextMeshProUGUI Reward;
        public TextMeshProUGUI MaxReward;
        public TextMeshProUGUI TrainCount;
        public Button RejectButton;
        public ResearchCost ResearchCost;
        public Button Button;
        
        public TextMeshProUGUI RejectPenalty;

        public GameObject Detail;
        public GameObject Reject;
        
        public TextMeshProUGUI DelayPenalization;
        public TextMeshProUGUI WrongPlatformPenalization;
        public TextMeshProUGUI RejectPenalization;
        public CachedLocalizedString LsPerMinute;
        
        private DetailPanel detailPanel;

        protected override void Awake()
        {
            base.Awake();
            // Looked up once per row and used by the station and next-train handlers.
            detailPanel = FindObjectOfType<DetailPanel>();
        }

        protected override void OnShow()
        {
            // Both sections start collapsed whenever the row is shown.
            Detail.SetActive(false);
            Reject.SetActive(false);
        }

        protected override void OnUiUpdate()
        {
            // Rows without a contract are skipped, since every field below reads from Item.
            if (Item == null)
            {
                return;
            }
            var nextArrival = Item.NextArrival;
            if (nextArrival != null)
            {
                // NextArrival is nullable; with no arrival the field is blanked instead of keeping
                // an old time.
                Next.text = nextArrival.Value.TimeHHMM();
            }
            else
            {
                Next.text = "";
            }

            // The train button is offered only while the current train is on board, which is the
            // only time ShowTrainClicked can be reached.
            if (Item.CurrentTrain != null && Item.CurrentTrain.OnBoard)
            {
                TrainButton.gameObject.SetActive(true);
                TrainNumber.text = Item.CurrentTrain.ReportingNumber;
            }
            else
            {
                TrainButton.gameObject.SetActive(false);
                TrainNumber.text = "";
            }
            // Shows progress; for example, three dispatched out of five mandatory trains reads "3
            // / 5".
            TrainCount.text = $"{Item.DispatchedCount} / {Item.MandatoryCount}";
            State.text = Ctx.Deps.LocalizationController.LocalizeContractStatus(Item.Status);
            RejectButton.interactable = Item.IsRejectable;
            RejectPenalty.text = $"{Item.RejectPenalization:n0}";
            ResearchCost.SetResearchCost(
                Item.PrimaryResearchAward,
                Item.SecondaryResearchAward,
                false,
                false
            );
        }

        public override void SetItem(Contract.Contract item, bool even)
        {
            base.SetItem(item, even);
            Title.text = item.ContractNumber.ToString();
            TrainType.text = TrainTypeConfig.Name(item.TrainType);
            From.text = item.Origin.Station.Name;
            // The mandatory stop is optional; without one the field is left empty.
            if (item.MandatoryStop != null)
            {
                Mandatory.text = item.MandatoryStop.Station.Name;
            }
            else
            {
                Mandatory.text = "";
            }
            To.text = item.Destination.Station.Name;
            Reward.text = $"{item.PaymentPerTrainActual:n0}";
            MaxReward.text = $"{item.PaymentPerTrainMaximum:n0}";
            // Cleared before the localized "per minute" text is filled in, so a reused row does
            // not show the previous contract's penalty in the meantime. The callback reads Item,
            // which base.SetItem has already set.
            DelayPenalization.text = "";
            LsPerMinute.FillLocalizedString(s => DelayPenalization.text = $"{Item.DelayPenalization:n0} {s}");
            WrongPlatformPenalization.text = $"{Item.WrongPlatformPenalization:n0}";
            // A row reused for another contract collapses both sections.
            Detail.SetActive(false);
            Reject.SetActive(false);
        }

        public void ShowTrainClicked()
        {
            Ctx.Deps.GameControllers.DetailPanel.ShowTrain(Item.CurrentTrain, true);
        }

        public void NextClicked()
        {
            detailPanel.ShowTrain(Item.NextTrain, true);
        }
        
        public void OriginClicked()
        {
            detailPanel.ShowStation(Item.Origin.Station, true, true);
        }
    
        public void MandatoryClicked()
        {
            detailPanel.ShowStation(Item.MandatoryStop.Station, true, true);
        }
    
        public void DestinationClicked()
        {
            detailPanel.ShowStation(Item.Destination.Station, true, true);
        }

        public void RejectContractClicked()
        {
            // The confirmation event fires only when the Reject section opens, not on repeated
            // clicks while it is already open.
            if (!Reject.activeSelf)
            {
                Ctx.Deps.EventManager.TriggerRejectContractConfirmationShown(Item);
            }
            // Detail and Reject are shown one at a time.
            Detail.SetActive(false);
            Reject.SetActive(true);
            RejectPenalty.text = $"{Item.RejectPenalization:n0}";
        }

        public void ContractClicked()
        {
            // A second click collapses the details and removes the row highlight; the first click
            // opens them and highlights the row.
            if (Detail.activeSelf)
            {
                Detail.SetActive(false);
                ClearHighlight();
                return;
            }
            // The reject penalty shown in the details is refreshed each time they open.
            RejectPenalization.text = $"{Item.RejectPenalization:n0}";
            Detail.SetActive(true);
            Highlight();
        }

        public void RejectNoClicked()
        {
            Reject.SetActive(false);
        }

        public void RejectConfirmClicked()
        {
            // Only the confirm button in the Reject section performs the rejection;
            // RejectNoClicked just closes the section.
            Ctx.Deps.GameControllers.ContractController.Reject(Item);
        }
    }
}
