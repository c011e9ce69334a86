/*
 * Provides the inline form for creating a custom commuter contract. A button expands a panel with
 * a three-digit number field and origin and destination station pickers. NewContract validates the
 * input before asking the ContractController to create the contract. The create button is
 * re-evaluated every FixedUpdate and is disabled, with an explanatory tooltip, while the commuter
 * contract management research is missing or the controller's limit is reached.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Game.Automation;
using Game.Contract;
using Game.Context;
using Game.Controller;
using Game.Hud.LeftPanel;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Menu
{
    public class NewContractUI : MonoBehaviour
    {
        /// <summary>
        /// Availability by contract type ordinal, read by IsContractTypeEnabled. Only index 0 is
        /// updated here, from the commuter contracts research, so indices 1 and 2 stay false.
        /// </summary>
        private readonly List<bool> automationTypeAvailability = new List<bool>
        {
            false,
            false,
            false
        };

        /// <summary>
        /// Evaluated on each access, so it reflects research completed at any time.
        /// </summary>
        private bool unlocked => Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.CommuterContractsMgmt);

        public ContractController ContractController;
        public Button             NewContractButton;
        public Tooltip            NewContractButtonTooltip;
        public GameObject         NewContractPanel;
        public TMP_Dropdown       TypeDropdown;
        public TMP_InputField     ContractNumber;

        public TMP_Text           ErrorMessage;

        public SelectObject SelectOrigin;
        public SelectObject SelectDestination;

        public CachedLocalizedString LsContractNumberAtLeast;
        public CachedLocalizedString LsContractNumberAlreadyUsed;
        public CachedLocalizedString LsContractOriginDestinationSame;
        public CachedLocalizedString LsContractSelectAll;
        public CachedLocalizedString LsNewContractsDisabled;
        public CachedLocalizedString LsNewContractsNotUnlock;


        void Awake()
        {
            Collapse();
        }

        /// <summary>
        /// Re-evaluated every physics step, so the button follows changes to the contract limit as
        /// well as to research.
        /// </summary>
        protected void FixedUpdate()
        {
            RefreshCreateButton();
        }

        void OnEnable()
        {
            Ctx.Deps.EventManager.ResearchCompleted += ResearchCompleted;

            // Called once right away, so availability and button state are correct before any
            // research event arrives.
            ResearchCompleted(null);
        }

        void OnDisable()
        {
            Ctx.Deps.EventManager.ResearchCompleted -= ResearchCompleted;

            Collapse();
        }

        /// <summary>
        /// Replaces the button with the form, then clears the number, the error and the type
        /// selection. It resets both station pickers, starts picking the origin and scrolls the
        /// parent NewContractsPanel to the bottom; if no such parent exists, that last call throws
        /// NullReferenceException.
        /// </summary>
        [UsedImplicitly]
        public void Expand()
        {
            NewContractButton.gameObject.SetActive(false);
            NewContractPanel.SetActive(true);

            ContractNumber.text = "";
            ErrorMessage.text = "";
            TypeDropdown.value = 0;
            RefreshPossibleTypes();

            SelectOrigin.Reset();
            SelectDestination.Reset();
            SelectOrigin.Select();

            GetComponentInParent<NewContractsPanel>().ScrollToBottom();
        }

        void Collapse()
        {
            NewContractButton.gameObject.SetActive(true);
            NewContractPanel.SetActive(false);

            RefreshCreateButton();
        }

        /// <summary>
        /// When both conditions apply, the not-unlocked message takes priority over the limit
        /// message.
        /// </summary>
        void RefreshCreateButton()
        {
            if (!unlocked || ContractController.LimitReached)
            {
                NewContractButton.interactable = false;
                NewContractButtonTooltip.DynamicLocalizedText = !unlocked ? LsNewContractsNotUnlock : LsNewContractsDisabled;
                NewContractButtonTooltip.enabled = true;
            }
            else
            {
                NewContractButton.interactable = true;
                NewContractButtonTooltip.enabled = false;
            }
        }

        void ResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            RefreshPossibleTypes();
        }

        void RefreshPossibleTypes()
        {
            automationTypeAvailability[0] = Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.CommuterContractsMgmt);

            RefreshCreateButton();
        }

        /// <summary>
        /// The ordinal must be 0 to 2; anything else throws ArgumentOutOfRangeException from the
        /// list indexer.
        /// </summary>
        public bool IsContractTypeEnabled(int ordinal)
        {
            return automationTypeAvailability[ordinal];
        }

        public void OnOriginSelected()
        {
            //Auto-selects destination after selecting origin
            if (SelectDestination.SelectedStation == null)
            {
                SelectDestination.Select();
            }
        }

        [UsedImplicitly]
        public void NewContract()
        {
            // Checks run in order: number format, both stations, then the controller's own checks.
            // Each failure shows a localized message and stops.
            ErrorMessage.text = "";

            // Exactly three digits are required: "042" passes and later parses to 42, while "42"
            // and "1234" fail.
            if (!ContractNumberPattern.Match(ContractNumber.text).Success)
            {
                LsContractNumberAtLeast.FillLocalizedString(s => ErrorMessage.text = s);
                return;
            }

            if (SelectOrigin.SelectedStation == null || SelectDestination.SelectedStation == null)
            {
                LsContractSelectAll.FillLocalizedString(s => ErrorMessage.text = s);
                return;
            }

            ContractedStationVisit origin = ContractController.CustomStationVisit(SelectOrigin.SelectedStation, TrainType.COMMUTER, false);
            ContractedStationVisit destination = ContractController.CustomStationVisit(SelectDestination.SelectedStation, TrainType.COMMUTER, true);

            IContractController.CustomContractResult result = 
                ContractController.NewCustomContract
                (
                    TrainType.COMMUTER, 
                    int.Parse(ContractNumber.text), 
                    origin, destination
                );

            // Only success collapses the form. Conflicts keep it open with an error so the input
            // can be corrected, and an unknown result throws.
            switch (result)
            {
                case IContractController.CustomContractResult.Ok:
                    Collapse();
                    break;
                case IContractController.CustomContractResult.ContractNumberConflict:
                    LsContractNumberAlreadyUsed.FillLocalizedString(s => ErrorMessage.text = s);
                    break;
                case IContractController.CustomContractResult.SameStation:
                    LsContractOriginDestinationSame.FillLocalizedString(s => ErrorMessage.text = s);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(result.ToString());
            }

        }

        [UsedImplicitly]
        public void Cancel()
        {
            Collapse();
        }

        /// <summary>
        /// ^ and \z anchor the whole string, so nothing may come before or after the three digits,
        /// not even a trailing newline.
        /// </summary>
        private static readonly Regex ContractNumberPattern = new Regex(@"^\d{3}\z");
    }
}
