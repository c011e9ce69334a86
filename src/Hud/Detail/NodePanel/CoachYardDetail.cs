/*
 * Coach-yard detail view that switches between a stabled-trains page and an automation page. Awake
 * gives three CoachYardItem rows and three CoachYardAutomationItem rows their train type
 * (commuter, urban, IC). SetNode then casts the node to CoachYard and hands it to all six rows.
 * The summary text is built from the automation rows' InfoString. It is refreshed on SetNode and
 * when BackClicked leaves the automation page.
 */
using System.Collections.Generic;
using Game.Context;
using Game.Contract;
using Game.Hud.NodePanel;
using Game.Railroad;
using JetBrains.Annotations;
using UIElements;
using UnityEngine;
using UnityEngine.Localization;
using Utils;

namespace Game.Hud.Detail.NodePanel
{
    public class CoachYardDetail : MonoBehaviour, INodeDetail
    {
        /// <summary>
        /// Snapshot of the yard's stored-train counts, replaced in Update.
        /// </summary>
        private Dictionary<TrainType, int> displayedTrainsCount = new Dictionary<TrainType, int>();

        public GameObject StabledTrainsHolder;

        public CoachYardItem CommuterTrains;

        public CoachYardItem UrbanTrains;

        public CoachYardItem ICTrains;

        public TMPro.TextMeshProUGUI AutomationInfo;

        public CachedLocalizedString LsAutomationInfo;

        public GameObject AutomationHolder;

        public CoachYardAutomationItem CommuterAutomation;

        public CoachYardAutomationItem UrbanAutomation;

        public CoachYardAutomationItem ICTrainsAutomation;

        public MultiTargetButton CopyButton;

        public MultiTargetButton PasteButton;

        public MultiTargetButton PasteAllButton;

        private CoachYard coachYard;

        /// <summary>
        /// Resolved from the research controller on each read and bound from the UI by name.
        /// </summary>
        [UsedImplicitly]
        public string CoachYardAutomation => Ctx.Deps.ResearchController.GetResearchItem(
                ResearchController.Research.CoachYardAutomation).Title;

        private void Awake()
        {
            // The stabled page starts visible and the automation page hidden.
            StabledTrainsHolder.SetActive(true);
            AutomationHolder.SetActive(false);

            CommuterTrains.Init(TrainType.COMMUTER);
            UrbanTrains.Init(TrainType.URBAN);
            ICTrains.Init(TrainType.IC);

            CommuterAutomation.Init(TrainType.COMMUTER);
            UrbanAutomation.Init(TrainType.URBAN);
            ICTrainsAutomation.Init(TrainType.IC);
        }

        private void Update()
        {
            // There is no yard until SetNode has run.
            if (coachYard == null)
            {
                return;
            }

            if (coachYard.StoredTrainsCount.Equals(displayedTrainsCount))
            {
                return;
            }

            // A fresh dictionary is copied from the yard's counts, so later changes to the yard
            // don't alter the snapshot.
            displayedTrainsCount = new Dictionary<TrainType, int>(coachYard.StoredTrainsCount);
        }

        public void SetNode(Node node)
        {
            // A node of any other type makes this cast throw InvalidCastException.
            coachYard = (CoachYard)node;

            CommuterTrains.SetCoachYard(coachYard);
            UrbanTrains.SetCoachYard(coachYard);
            ICTrains.SetCoachYard(coachYard);

            CommuterAutomation.SetCoachYard(coachYard);
            UrbanAutomation.SetCoachYard(coachYard);
            ICTrainsAutomation.SetCoachYard(coachYard);

            // The summary is rebuilt before the page switch so it reflects the newly set yard.
            UpdateAutomationInfo();
            ShowStabledTrains();
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// NodeDetailPanel calls this for transferable nodes. Coach yards keep copy and paste
        /// visible and hide paste-to-all.
        /// </summary>
        public void UpdateCopyPasteButtonsVisibility()
        {
            CopyButton.gameObject.SetActive(true);
            PasteButton.gameObject.SetActive(true);
            PasteAllButton.gameObject.SetActive(false);
        }

        [UsedImplicitly]
        public void AutomationClicked()
        {
            // Swaps to the automation page; BackClicked returns to the stabled page.
            StabledTrainsHolder.SetActive(false);
            AutomationHolder.SetActive(true);
        }

        [UsedImplicitly]
        public void BackClicked()
        {
            // Returning re-reads the automation rows, so edits made on the automation page appear
            // in the summary.
            ShowStabledTrains();
            UpdateAutomationInfo();
        }

        private void UpdateAutomationInfo()
        {
            var commuterInfo = CommuterAutomation.InfoString;
            var urbanInfo = UrbanAutomation.InfoString;
            var intercityInfo = ICTrainsAutomation.InfoString;
            // The three InfoStrings fill the localized template in the order commuter, urban,
            // intercity.
            LsAutomationInfo.FillLocalizedStringOnce(
                s => AutomationInfo.text = s,
                commuterInfo, urbanInfo, intercityInfo);
        }

        private void ShowStabledTrains()
        {
            StabledTrainsHolder.SetActive(true);
            AutomationHolder.SetActive(false);
        }
    }
}
