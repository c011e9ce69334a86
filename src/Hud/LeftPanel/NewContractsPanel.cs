/*
 * Shows the contract controller's offered contracts as a list of NewContractItem rows, in reverse
 * order. On each UI update it also refreshes the status icons: the empty-list message, the
 * limit-reached icon, contract generation paused or on, and the auto-accept toggle. The
 * boosted-contracts icon is refreshed on show and whenever research completes, through a
 * subscription made in Awake and removed in OnDestroy. Rows created here are highlighted and given
 * a reference back to this panel so their Reject button can reach the controller.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Context;
using Game.Hud.Menu;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.LeftPanel
{
    public class NewContractsPanel : AbstractListPanel<Contract.Contract, NewContractItem>
    {
        public NewContractItem ContractsPanelItem;
        public TextMeshProUGUI ContractsBoostedIconText;
        public TextMeshProUGUI NewContractsIconText;
        public TextMeshProUGUI ZeroContractsText;
        public GameObject LimitReachedIcon;
        public GameObject Content;
        public Toggle AutoAcceptContracts;
        public NewContractUI NewContractUI;
        public ScrollRect ContractListScrollRect;

        public Tooltip ContractsBoostedTooltip;
        public Tooltip ContractGenerationTooltip;
        public Tooltip LimitReachedTooltip;

        public Utils.CachedLocalizedString LsContractsNotBoosted;
        public Utils.CachedLocalizedString LSContractsBoosted;
        public Utils.CachedLocalizedString LsAutoAccepting;
        public Utils.CachedLocalizedString LsNoContracts;
        public Utils.CachedLocalizedString LsContractGenerationPaused;
        public Utils.CachedLocalizedString LSContractGenerationOn;

        public int ContractsLimit
        {
            get { return Deps.GameControllers.ContractController.maxGeneratedContracts; }
        }

        protected override void Awake()
        {
            base.Awake();
            // The auto-accept toggle starts off and hidden. Setting isOn raises the toggle's
            // value-changed event when the value changes, so a handler wired to it, such as
            // AutoAcceptContractsChanged, would pass false to the controller.
            DisableAutoAccept();

            Deps.EventManager.ResearchCompleted += ResearchCompleted;
            // Called once directly so the boosted status is correct before any research event
            // arrives. The argument is not used.
            ResearchCompleted(null);
        }

        private void OnDestroy()
        {
            Deps.EventManager.ResearchCompleted -= ResearchCompleted;
        }

        protected override void OnShow()
        {
            base.OnShow();
            RefreshContractBoostedStatus();
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();

            // The controller's flag wins. It is written to the toggle only when the two differ, so
            // the toggle's change event is not raised on every update.
            if (AutoAcceptContracts.isOn != Deps.GameControllers.ContractController.AutoAccept)
            {
                AutoAcceptContracts.isOn = Deps.GameControllers.ContractController.AutoAccept;
            }

            // When the list is empty, the message says contracts are being auto-accepted if the
            // toggle is on, and that there are no contracts otherwise.
            ZeroContractsText.gameObject.SetActive(!ContractsToDisplay().Any());
            ZeroContractsText.text = AutoAcceptContracts.isOn ? LsAutoAccepting.GetLocalizedString() : LsNoContracts.GetLocalizedString();

            LimitReachedIcon.SetActive(Deps.GameControllers.ContractController.LimitReached);

            // The tooltip argument is rebuilt on each update from the researched OfferedContracts
            // value under the key ContractsLimit.
            LimitReachedTooltip.LocalizedText.Arguments = new object[]
            {
                new Dictionary<string, int>()
                {
                    { "ContractsLimit", Deps.ResearchController.ResearchedValue(ResearchController.Research.OfferedContracts) }
                }
            };

            // While generation is halted, the icon uses the disabled color and the tooltip
            // switches to the paused text.
            NewContractsIconText.color = Deps.GameControllers.ContractController.GenerationHalted
                ? Ctx.Deps.Colors.UiDisabledColor
                : Ctx.Deps.Colors.DefaultColor;
            ContractGenerationTooltip.DynamicLocalizedText = Deps.GameControllers.ContractController.GenerationHalted
                ? LsContractGenerationPaused
                : LSContractGenerationOn;
        }

        protected override IList<Contract.Contract> GetItems() => ContractsToDisplay().ToList();

        protected override NewContractItem GetItemPrefab() => ContractsPanelItem;

        protected override NewContractItem CreateItemPanel()
        {
            var contractItem = base.CreateItemPanel();
            // Only newly created rows get the focus highlight. Rows reused for another contract do
            // not.
            contractItem.FocusHighlight();
            return contractItem;
        }

        protected override void SetItem(NewContractItem panelItem, Contract.Contract item, bool evenItem)
        {
            base.SetItem(panelItem, item, evenItem);

            // Set after the base SetItem has filled the row. NewContractItem.Reject calls back
            // through this reference.
            panelItem.ContractsPanel = this;
        }

        /// <summary>
        /// Shows the offered contracts in reverse order, so [A, B, C] is displayed as C, B, A. Both
        /// the empty check and GetItems use this order.
        /// </summary>
        private IEnumerable<Contract.Contract> ContractsToDisplay() =>
            Deps.GameControllers.ContractController.OfferedContracts.Reverse();

        [UsedImplicitly]
        public void AutoAcceptContractsChanged()
        {
            Deps.GameControllers.ContractController.AutoAccept = AutoAcceptContracts.isOn;
        }

        public void RejectClicked(Contract.Contract contract)
        {
            Deps.GameControllers.ContractController.Reject(contract);
        }

        public void DisableAutoAccept()
        {
            AutoAcceptContracts.isOn = false;
            AutoAcceptContracts.gameObject.SetActive(false);
        }

        public void ActiveContractsClicked()
        {
            Deps.GameButtons.ShowActiveContracts();
        }

        private void ResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            RefreshContractBoostedStatus();
        }

        public void AutoContractsManagerClicked()
        { 
            Deps.GameButtons.ToggleAutoContractsManagerPanel();
        }

        private void RefreshContractBoostedStatus()
        {
            // With BoostedContracts researched, the icon uses the default color and the boosted
            // tooltip. Without it, the icon uses the disabled color and the not-boosted tooltip.
            var contractsBoosted = Deps.ResearchController.HasResearched(ResearchController.Research.BoostedContracts);
            ContractsBoostedTooltip.DynamicLocalizedText = contractsBoosted
                ? LSContractsBoosted
                : LsContractsNotBoosted;
            ContractsBoostedIconText.color = contractsBoosted
                ? Ctx.Deps.Colors.DefaultColor
                : Ctx.Deps.Colors.UiDisabledColor;
        }
    }
}
