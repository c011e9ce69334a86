/*
 * Lets the player edit the contract controller's settings for automatic contracts: which recurrent
 * and one-time kinds are enabled, which directions are enabled, a minimum reward and a mandatory
 * station. On show, the panel first hides the options whose research is not done, then copies the
 * controller's current values into the controls without raising their events. The player's edits
 * flow back through OnTogglesToggled, OnStationSelected and OnChangeMinimumReward. The controller
 * is cached in Awake, so every handler relies on Awake having run first.
 */
using Game.Automation;
using Game.Context;
using Game.Contract;
using UnityEngine;

namespace Game.Hud.LeftPanel
{
    public class AutoContractsManagerPanel : Controller.AbstractUiView
    {
        protected Utils.CachedLocalizedString lsAllocationStateNotFree;
        protected Utils.CachedLocalizedString lsConnectedTracksNotFree;

        public GameObject DirectionTitle;
        public UIElements.MultiTargetToggle ToggleDirectionThrough;
        public UIElements.MultiTargetToggle ToggleDirectionIn;
        public UIElements.MultiTargetToggle ToggleDirectionOut;

        [Header("Contract type UI")]
        public GameObject OneTimeContractsTitle;
        public UIElements.MultiTargetToggle toggleRecurrentAll;
        public UIElements.MultiTargetToggle toggleRecurrentIC;
        public UIElements.MultiTargetToggle toggleRecurrentCommuter;
        public UIElements.MultiTargetToggle toggleRecurrentUrban;
        public UIElements.MultiTargetToggle toggleOneTimeAll;
        public UIElements.MultiTargetToggle toggleOneTimeFreight;
        public UIElements.MultiTargetToggle toggleOneTimeIC;

        [Header("Minimum reward UI")]

        public TMPro.TMP_InputField minimumRewardInput;

        [Header("Regional contract UI")]

        public SelectObject stationSelectorRegional;

        /// <summary>
        /// Cached once in Awake and used by every handler and by UpdateValues.
        /// </summary>
        private IContractController contractController;

        protected override void Awake()
        {
            base.Awake();

            contractController = Context.Ctx.Deps.GameControllers.ContractController;
        }

        protected override void OnShow()
        {
            // Visibility is set before values. Hidden toggles are still filled from the
            // controller, so they are correct if they become visible later.
            base.OnShow();
            UpdateVisibility();
            UpdateValues();
        }

        private void UpdateVisibility()
        {
            // The urban toggle depends on UrbanContracts research. The IC and commuter toggles are
            // always visible.
            toggleRecurrentUrban.gameObject.SetActive(Ctx.Deps.ResearchController
                .HasResearched(ResearchController.Research.UrbanContracts));
            var researchedOneTimeFr =
                Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.OneTimeContractsFr);
            var researchedOneTimeIC =
                Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.OneTimeContractsIc);
            toggleOneTimeFreight.gameObject.SetActive(researchedOneTimeFr);
            toggleOneTimeIC.gameObject.SetActive(researchedOneTimeIC);
            // The one-time section title shows when at least one of the two one-time kinds is
            // researched. With neither researched, the whole section is hidden.
            OneTimeContractsTitle.SetActive(researchedOneTimeFr || researchedOneTimeIC);

            var researchedCoachYard =
                Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.CoachYard);
            // All three direction toggles and their title share a single research gate, CoachYard.
            ToggleDirectionThrough.gameObject.SetActive(researchedCoachYard);
            ToggleDirectionIn.gameObject.SetActive(researchedCoachYard);
            ToggleDirectionOut.gameObject.SetActive(researchedCoachYard);
            DirectionTitle.gameObject.SetActive(researchedCoachYard);
        }

        private void UpdateValues()
        {
            // SetIsOnWithoutNotify keeps this refresh from firing OnTogglesToggled, which would
            // otherwise write every toggle back into the controller while it is only being read.
            toggleRecurrentIC.SetIsOnWithoutNotify(contractController.RecurrentICEnabled);
            toggleRecurrentCommuter.SetIsOnWithoutNotify(contractController.RecurrentCommuterEnabled);
            toggleRecurrentUrban.SetIsOnWithoutNotify(contractController.RecurrentUrbanEnabled);
            toggleOneTimeFreight.SetIsOnWithoutNotify(contractController.OneTimeFreightEnabled);
            toggleOneTimeIC.SetIsOnWithoutNotify(contractController.OneTimeICEnabled);
            ToggleDirectionThrough.SetIsOnWithoutNotify(contractController.DirectionThroughEnabled);
            ToggleDirectionIn.SetIsOnWithoutNotify(contractController.DirectionInEnabled);
            ToggleDirectionOut.SetIsOnWithoutNotify(contractController.DirectionOutEnabled);

            // A null minimum is shown as an empty field. OnChangeMinimumReward maps an empty field
            // back to null.
            minimumRewardInput.text = contractController.MinimumReward.HasValue
                ? contractController.MinimumReward.Value.ToString()
                : "";

            // The selector mirrors the stored mandatory station, or is cleared when there is none.
            if (contractController.MandatoryStation != null)
            {
                stationSelectorRegional.OnStationSelected(contractController.MandatoryStation, false);
            }
            else
            {
                stationSelectorRegional.ClearSelection();
            }
        }

        /// <summary>
        /// Called for any toggle change, and it rewrites every setting, not just the changed one.
        /// IC and commuter are always written. The gated settings are written only when their
        /// research is done, so a hidden toggle's state never overwrites the controller's value.
        /// </summary>
        public void OnTogglesToggled()
        {
            contractController.RecurrentICEnabled = toggleRecurrentIC.isOn;
            contractController.RecurrentCommuterEnabled = toggleRecurrentCommuter.isOn;
            if (Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.UrbanContracts))
            {
                contractController.RecurrentUrbanEnabled = toggleRecurrentUrban.isOn;
            }
            
            if (Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.OneTimeContractsFr))
            {
                contractController.OneTimeFreightEnabled = toggleOneTimeFreight.isOn;
            }

            if (Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.OneTimeContractsIc))
            {
                contractController.OneTimeICEnabled = toggleOneTimeIC.isOn;
            }

            if (Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.CoachYard))
            {
                contractController.DirectionThroughEnabled = ToggleDirectionThrough.isOn;
                contractController.DirectionInEnabled = ToggleDirectionIn.isOn;
                contractController.DirectionOutEnabled = ToggleDirectionOut.isOn;
            }
        }

        public void OnStationSelected()
        {
            // An empty selection clears the mandatory station, so regional contracts are no longer
            // tied to one.
            if (stationSelectorRegional.SelectedStation != null)
            {
                contractController.MandatoryStation = stationSelectorRegional.SelectedStation;
            }
            else
            {
                contractController.MandatoryStation = null;
            }
        }

        public void OnChangeMinimumReward()
        {
            // Blank or whitespace-only input means no minimum reward.
            if (Utils.StringUtils.IsNullEmptyOrWhiteSpace(minimumRewardInput.text))
            {
                contractController.MinimumReward = null;
            }
            else
            {
                // For example, "500" stores 500. Text that is not an integer, such as "abc", or
                // too large for an int fails to parse. In that case UpdateValues rewrites the
                // field from the controller's unchanged value, which undoes the edit and also
                // re-syncs the toggles and the station selector.
                if (int.TryParse(minimumRewardInput.text, out var minimum))
                {
                    contractController.MinimumReward = minimum;
                }
                else
                {
                    UpdateValues();
                }
            }
        }

        public void OnCloseClicked()
        {
            // Closing goes through the same toggle that opens the panel.
            Ctx.Deps.GameButtons.ToggleAutoContractsManagerPanel();
        }

    }
}
