/*
 * One row in the list of offered contracts: its number, price, train type, speed, penalties, route
 * and research reward, plus accept and reject buttons. SetItem fills the parts that depend only on
 * the contract, once per contract. OnUiUpdate re-checks station state on each UI update, shows at
 * most one blocking error and enables Accept only when none applies. Urban contract prices are
 * recomputed there too, because they depend on how many stations are owned. Accepting calls the
 * contract controller directly. Rejecting goes through ContractsPanel, which the owning list sets
 * right after SetItem.
 */
using System.Linq;
using Game.Contract;
using Game.Context;
using Game.Railroad;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.LeftPanel
{
    public class NewContractItem : AbstractListPanelItem<Game.Contract.Contract>
    {
        public TextMeshProUGUI Title;
        public TextMeshProUGUI RecurrentIcon;
        public TextMeshProUGUI OneOffIcon;

        public TextMeshProUGUI Price;
        public Tooltip PriceTooltip;
        public TextMeshProUGUI TrainTypeText;
        public TextMeshProUGUI SpeedValue;
        public TextMeshProUGUI TargetAvgSpeed;
        public TextMeshProUGUI ExpectedAvgSpeed;
        public GameObject ExpectedAvgSpeedHolder;

        public TextMeshProUGUI NoCoachYardError;
        public TextMeshProUGUI NotActiveDestinationError;
        public TextMeshProUGUI DestinationHasNoActiveBorderPlatformError;
        public TextMeshProUGUI OriginHasNoActiveBorderPlatformError;

        public TextMeshProUGUI DelayPenalization;
        public TextMeshProUGUI PlatformPenalization;

        public Destinations Destinations;
        public Button AcceptButton;
        public Button RejectButton;

        public string OriginName => Item.Origin.Station.Name;
        public string DestinationName => Item.Destination.Station.Name;

        public Color OneTimeIcColor;
        public Color OneTimeFrColor;
        public Color RecurrentColor;

        public ResearchCost ResearchReward;

        /// <summary>
        /// Rebuilt from true on each OnUiUpdate and copied to the accept button's interactable
        /// state.
        /// </summary>
        private bool canAccept;
        /// <summary>
        /// Assigned by NewContractsPanel after each SetItem. Reject depends on it.
        /// </summary>
        public NewContractsPanel ContractsPanel;

        public CachedLocalizedString LsPerMinute;
        public CachedLocalizedString LsUpToHint;
        public CachedLocalizedString LsUpToUrbanHint;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Subscribing here and unsubscribing in OnDisable means only enabled rows react to a
            // language change. Only the train type name is refreshed by hand.
            Deps.EventManager.LocalizationChanged += UpdateManualLocalizedTexts;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Deps.EventManager.LocalizationChanged -= UpdateManualLocalizedTexts;
        }
        private void UpdateManualLocalizedTexts()
        {
            TrainTypeText.SetText(TrainTypeConfig.Name(Item.TrainType));
        }

        protected override void OnUiUpdate()
        {
            if (Item == null) return;

            // The checks run in priority order, and only the first failing one shows its error.
            // For example, an arrive-type contract whose destination is inactive shows only the
            // inactive-destination error, even if its origin also lacks a border platform.
            canAccept = true;

            // A contract is blocked if any station it touches is inactive: origin, destination, or
            // the optional mandatory stop.
            if (!Item.Origin.Station.Active || !Item.Destination.Station.Active ||
                (Item.MandatoryStop != null && !Item.MandatoryStop.Station.Active))
            {
                NoCoachYardError.gameObject.SetActive(false);
                NotActiveDestinationError.gameObject.SetActive(true);
                OriginHasNoActiveBorderPlatformError.gameObject.SetActive(false);
                DestinationHasNoActiveBorderPlatformError.gameObject.SetActive(false);
                canAccept = false;
            }
            else if (Item.IsArriveType && !Item.Origin.Station.HasActiveBorderPlatform)
            {
                NoCoachYardError.gameObject.SetActive(false);
                NotActiveDestinationError.gameObject.SetActive(false);
                OriginHasNoActiveBorderPlatformError.gameObject.SetActive(true);
                DestinationHasNoActiveBorderPlatformError.gameObject.SetActive(false);
                canAccept = false;
            }
            else if (Item.IsExitType && !Item.Destination.Station.HasActiveBorderPlatform)
            {
                NoCoachYardError.gameObject.SetActive(false);
                NotActiveDestinationError.gameObject.SetActive(false);
                OriginHasNoActiveBorderPlatformError.gameObject.SetActive(false);
                DestinationHasNoActiveBorderPlatformError.gameObject.SetActive(true);
                canAccept = false;
            }
            else
            {
                NotActiveDestinationError.gameObject.SetActive(false);
                OriginHasNoActiveBorderPlatformError.gameObject.SetActive(false);
                DestinationHasNoActiveBorderPlatformError.gameObject.SetActive(false);
                // The coach yard check applies only to keep-type contracts and looks only at the
                // destination station.
                if (Item.IsKeepType && Item.Destination.Station.CoachYard == null)
                {
                    NoCoachYardError.gameObject.SetActive(true);
                    canAccept = false;
                }
                else
                {
                    NoCoachYardError.gameObject.SetActive(false);
                }
            }

            AcceptButton.interactable = canAccept;

            // An urban price scales with the number of owned stations, which can change while the
            // row is listed, so it is recomputed on each update.
            if (Item.TrainType == TrainType.URBAN)
            {
                SetPriceText();
            }
        }

        public override void SetItem(Game.Contract.Contract contract, bool even)
        {
            // Re-setting the same contract returns early, so a list refresh does not rebuild an
            // unchanged row.
            if (Equals(contract, Item))
            {
                return;
            }

            base.SetItem(contract, even);
            Show();

            TrainTypeText.SetText(TrainTypeConfig.Name(Item.TrainType));

            // When Title is unassigned, the price, its tooltip and the research reward are left
            // untouched as well.
            if (Title != null)
            {
                Title.SetText($"#{contract.ContractNumber}");

                SetPriceText();

                // Urban contracts get their own "up to" hint, because their price comes from a
                // different formula in SetPriceText.
                PriceTooltip.DynamicLocalizedText = Item.TrainType == TrainType.URBAN? LsUpToUrbanHint : LsUpToHint;

                ResearchReward.SetResearchCost(contract.PrimaryResearchAward, contract.SecondaryResearchAward, hideZeros: true);
            }

            // Each icon shows only for its own contract type.
            RecurrentIcon.gameObject.SetActive(contract.ContractType == ContractType.Recurrent);
            OneOffIcon.gameObject.SetActive(contract.ContractType == ContractType.OneOff);


            Destinations.DisplayContract(contract);

            RejectButton.enabled = contract.IsRejectable;

            // One-off IC contracts get the IC color, and every other one-off contract gets the
            // freight color. Any non-one-off contract gets the recurrent color, which is applied
            // to the train type text below.
            Color color;
            if (contract.ContractType == ContractType.OneOff)
            {
                if (contract.TrainType == TrainType.IC)
                {
                    color = OneTimeIcColor;
                }
                else
                {
                    color = OneTimeFrColor;
                }
            }
            else
            {
                color = RecurrentColor;
            }

            // One-off contracts label the speed as expected and other types as target. For
            // example, 120 is shown as "120 kmph".
            if (contract.ExpectedAverageSpeed.HasValue)
            {
                ExpectedAvgSpeedHolder.gameObject.SetActive(true);
                ExpectedAvgSpeed.gameObject.SetActive(contract.ContractType == ContractType.OneOff);
                TargetAvgSpeed.gameObject.SetActive(!(contract.ContractType == ContractType.OneOff));
                SpeedValue.text = $"{contract.ExpectedAverageSpeed.Value} kmph";
            }
            else
            {
                ExpectedAvgSpeedHolder.gameObject.SetActive(false);
            }
            TrainTypeText.color = color;
            // The text is cleared first so a previous contract's penalty does not stay visible
            // until the localized suffix arrives. The callback reads Item when it runs. The n0
            // format adds group separators, for example 1500 becomes 1,500 under an English
            // culture.
            DelayPenalization.text = "";
            LsPerMinute.FillLocalizedString((s) =>
            {
                DelayPenalization.text = $"{Item.DelayPenalization:n0} {s}";
            });
            PlatformPenalization.text = $"{Item.WrongPlatformPenalization:n0}";
        }

        private void SetPriceText()
        {
            // Urban price is the number of bought stations times the per-station maximum, so 4
            // stations at 250 gives 1000. Every other type shows the per-train maximum.
            var value = Item.TrainType == TrainType.URBAN? Ctx.Deps.GameControllers.BuyController.BoughStations.Count() * Item.PaymentPerStationMaximum : Item.PaymentPerTrainMaximum;
            Price.text = StringUtils.Money(value);
        }

        /// <summary>
        /// Destinations are cleared before the row's GameObject is destroyed.
        /// </summary>
        public void Clear()
        {
            Destinations.Clear();
            Destroy(gameObject);
        }

        [UsedImplicitly]
        public void Reject()
        {
            ContractsPanel.RejectClicked(Item);
        }

        /// <summary>
        /// Accepting hands the contract to the controller and then closes all open panels.
        /// </summary>
        public void AcceptClicked()
        {
            Ctx.Deps.GameControllers.ContractController.AcceptContract(Item);
            Ctx.Deps.GameButtons.CloseAll();
        }
    }
}
