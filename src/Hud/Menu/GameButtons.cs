/*
 * Drives the in-game menu bar. The Build and Buy buttons switch a mode that opens a secondary
 * button menu and turns the game controller's build or buy mode on. The Research, Contracts,
 * active-contracts and debug entries toggle a single side panel. Two fields, activeMode and
 * activePanel, record what is open. Almost every entry point first calls DeactivateAll, which
 * hides the secondary menus and resets both fields through CloseAllPanels, and then opens the
 * requested view. Button visibility is set per level when LevelStarted arrives, and a counter of
 * unseen offered contracts feeds the badge on the Contracts button.
 */
using System;
using System.Collections;
using Game.Context;
using Game.Controller;
using Game.Hud.Menu;
using JetBrains.Annotations;
using UIElements;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Utils;

namespace Game.Hud.Menu
{
    public class GameButtons : MonoBehaviour
    {
        /// <summary>
        /// Gate for most public entry points: when false, Awake skips its setup and the click and
        /// show methods return at once. This serialized field is separate from the component's own
        /// enabled flag, which DeactivateAll tests.
        /// </summary>
        public bool Enabled;

        public GameController GameController;
        public LevelController LevelController;

        public MultiTargetButton            BuyButton;
        public GameButton                   BuyButtonHolder;
        public MultiTargetButton            BuildButton;
        public GameButton                   BuildButtonHolder;
        public MultiTargetButton            ResearchButton;
        public GameButton                   ResearchButtonHolder;
        public MultiTargetButton            ContractsButton;
        public GameButton                   ContractsButtonHolder;
        public Panels.VisibilityPanel       BuyButtonsPanel;
        public BuildButtons                 BuildButtons;
        public BuyButtons                   BuyButtons;
        public Panels.VisibilityPanel       SecondaryButtonsPanel;
        public ResearchPanel                ResearchPanel;
        public Hud.LeftPanel.NewContractsPanel    ContractsPanel;
        public Hud.LeftPanel.AutoContractsManagerPanel AutoContractsManagerPanel;
        public DebugPanel                   DebugPanel;

        /// <summary>
        /// Build and Buy each pair a highlighted button with a GameController mode, and Default
        /// means neither.
        /// </summary>
        enum GameMode
        {
            Default,
            Build,
            Buy
        }

        /// <summary>
        /// Only one panel is tracked at a time, independently of the mode.
        /// </summary>
        enum GamePanel
        {
            None,
            Research,
            Contracts,
            ActiveContracts,
            Debug
        }

        public LeftPanel ActiveContractsPanel;
        /// <summary>
        /// Looked up once in Awake and used by ShowContract to focus a specific contract; both
        /// return early when Enabled is false.
        /// </summary>
        private Hud.LeftPanel.ActiveContractsPanel activeContractsPanelObj;

        GameMode  activeMode = GameMode.Default;
        GamePanel activePanel = GamePanel.None;

        /// <summary>
        /// Counts offered contracts generated while the Contracts panel was not open. It is shown
        /// as the button badge and reset when that panel opens or a level starts.
        /// </summary>
        int contractBadgeCount = 0;

        /// <summary>
        /// All four menu buttons start hidden; LevelStarted later shows the ones the level
        /// definition allows.
        /// </summary>
        void Awake()
        {
            if (!Enabled)
                return;

            BuildButtonHolder.gameObject.SetActive(false);
            BuyButtonHolder.gameObject.SetActive(false);
            ContractsButtonHolder.gameObject.SetActive(false);
            ResearchButtonHolder.gameObject.SetActive(false);

            activeContractsPanelObj = ActiveContractsPanel.GetComponent<Hud.LeftPanel.ActiveContractsPanel>();
        }

        /// <summary>
        /// Skipped when SecondaryButtonsPanel is unassigned, because DeactivateAll hides that panel
        /// through DeactivateSecondaryMenu.
        /// </summary>
        void Start()
        {
            // This is to deactivate panels on loading saved level.
            if (SecondaryButtonsPanel != null)
            {
                DeactivateAll();
            }
        }

        /// <summary>
        /// Paired with OnDisable, so the badge counter and button visibility react to events only
        /// while the component is enabled.
        /// </summary>
        void OnEnable()
        {
            Context.Ctx.Deps.EventManager.StartListening(Context.Ctx.Deps.EventManager.NewContractGenerated, ContractGenerated);
            Context.Ctx.Deps.EventManager.StartListening(Context.Ctx.Deps.EventManager.LevelStarted, LevelStarted);
        }

        void OnDisable()
        {
            Context.Ctx.Deps.EventManager.StopListening(Context.Ctx.Deps.EventManager.NewContractGenerated, ContractGenerated);
            Context.Ctx.Deps.EventManager.StopListening(Context.Ctx.Deps.EventManager.LevelStarted, LevelStarted);
        }

        void ContractGenerated(object[] args)
        {
            // Don't add "New" badge if contract panel is already visible
            if (activePanel != GamePanel.Contracts)
                contractBadgeCount++;

            UpdateContractBadge();
        }

        void LevelStarted(object[] args)
        {
            // The event's first argument must be the started level; any other type throws
            // InvalidCastException here.
            Level.Level level = (Level.Level) args[0];

            // Build needs unrestricted building or an inventory, Buy needs unrestricted building
            // and a scoring model other than RushHour, and Contracts and Research follow
            // ContractsEnabled. For example, a RushHour level with unrestricted building shows
            // Build but hides Buy.
            BuildButtonHolder.gameObject.SetActive(level.LevelDefinition.UnrestrictedBuildingEnabled || level.LevelDefinition.HasInventory);
            BuyButtonHolder.gameObject.SetActive(level.LevelDefinition.UnrestrictedBuildingEnabled && level.LevelDefinition.ScoringModel != Level.ScoringModel.RushHour);
            ContractsButtonHolder.gameObject.SetActive(level.LevelDefinition.ContractsEnabled);
            ResearchButtonHolder.gameObject.SetActive(level.LevelDefinition.ContractsEnabled);

            contractBadgeCount = 0;

            UpdateContractBadge();
        }

        /// <summary>
        /// Hides the badge at zero and otherwise shows the count as text, so 3 becomes "3".
        /// </summary>
        void UpdateContractBadge()
        {
            if (contractBadgeCount == 0)
            {
                ContractsButtonHolder.HideBadge();
            }
            else
            {
                ContractsButtonHolder.SetBadge(contractBadgeCount.ToString());
            }
        }

        [UsedImplicitly]
        public void BuildClicked()
        {
            if (!Enabled)
                return;

            // Read before DeactivateAll, which resets activeMode to Default through
            // CloseAllPanels. Read afterwards, it would never be Build, and the button could not
            // close its own menu.
            bool deactivate = activeMode == GameMode.Build;

            DeactivateAll();

            //Clicking Build again closes secondary menu.
            if (deactivate)
            {
                return;
            }

            BuildButtons.UpdatePriceVisibility();
            ActivateSecondaryMenu(BuildButtons);

            // ChangeMode only highlights the button and turns off the previous mode, so build mode
            // is turned on in the GameController separately below.
            ChangeMode(GameMode.Build);
            // The coroutine runs on BuildButtons rather than on this component, so its lifetime
            // follows that object.
            BuildButtons.StartCoroutine(BuildButtons.ShowTracksCategoryLate());

            GameController!.BuildModeOn();
        }

        [UsedImplicitly]
        public void BuyClicked()
        {
            if (!Enabled)
                return;

           // Same toggle pattern as BuildClicked: the mode is read before DeactivateAll resets it.
           bool deactivate = activeMode == GameMode.Buy;

            DeactivateAll();

            //Clicking Buy again closes secondary menu.
            if (deactivate)
            {
                return;
            }

            ActivateSecondaryMenu(BuyButtonsPanel);
            ChangeMode(GameMode.Buy);
            GameController!.BuyModeOn();
            BuyButtons.BuyPlatform();
        }

        [UsedImplicitly]
        public void ResearchClicked()
        {
            if (!Enabled)
                return;

            // Read before DeactivateAll sets activePanel to None, so clicking while Research is
            // open closes the panel and leaves it closed.
            bool active = activePanel == GamePanel.Research;

            DeactivateAll();
            ChangeMode(GameMode.Default);

            if (active)
            {
                ResearchButton.ClearHighlight();
            }
            else
            {
                ResearchButton.Highlight();
                ResearchPanel.Show();
            }

            activePanel = active ? GamePanel.None : GamePanel.Research;
        }

        /// <summary>
        /// Open-only counterpart of ContractsClicked: it does nothing when the Contracts panel is
        /// already showing instead of closing it.
        /// </summary>
        public void ShowContracts()
        {
            if (!Enabled)
                return;

            if (activePanel == GamePanel.Contracts)
            {
                return;
            }

            ToggleContracts();

        }

        public void ShowResearch()
        {
            ShowResearch(null);
        }

        public void ShowResearch(ResearchController.ResearchItem researchToShow)
        {
            if (!Enabled)
                return;

            // Only Economy levels open research here. With no current level, the null-conditional
            // yields null, which also differs from Economy, so the method returns.
            if (LevelController.CurrentLevel?.LevelDefinition.ScoringModel != Level.ScoringModel.Economy)
                return;

            if (activePanel == GamePanel.Research)
            {
                return;
            }

            // The panel is known not to be open, so ResearchClicked takes its opening branch
            // before the optional item is focused.
            ResearchClicked();

            if (researchToShow != null)
            {
               ResearchPanel.ShowResearch(researchToShow);
            }

        }

        /// <summary>
        /// Open-only wrapper, since a second BuildClicked would close the build menu.
        /// </summary>
        public void ShowBuild()
        {
            if (!Enabled)
                return;

            if (activeMode == GameMode.Build)
            {
                return;
            }

            BuildClicked();
        }

        [UsedImplicitly]
        public void ContractsClicked()
        {
            if (!Enabled)
                return;

            ToggleContracts();
        }

        /// <summary>
        /// Toggles the offered-contracts panel with the same read-before-DeactivateAll pattern as
        /// ResearchClicked.
        /// </summary>
        void ToggleContracts()
        {
            if (!Enabled)
                return;
            
            bool active = activePanel == GamePanel.Contracts;

            DeactivateAll();
            ChangeMode(GameMode.Default);

            if (active)
            {
                ContractsButton.ClearHighlight();
            }
            else
            {
                ContractsButton.Highlight();
                ContractsPanel.Show();

                // Scrolls only when there were unseen contracts. The counter is then cleared
                // because the panel is now visible.
                if (contractBadgeCount > 0)
                 {
                 ContractsPanel.ScrollToBottom();
                 }
                contractBadgeCount = 0;
                UpdateContractBadge();

                Context.Ctx.Deps.EventManager.TriggerOfferedContractsPanelShown();
            }

            activePanel = active ? GamePanel.None : GamePanel.Contracts;


        }


        /// <summary>
        /// Toggles the debug panel the same way as research; unlike the other entry points, it does
        /// not check Enabled.
        /// </summary>
        public void ShowDebugPanel()
        {
            bool active = activePanel == GamePanel.Debug;

            DeactivateAll();
            ChangeMode(GameMode.Default);

            if (!active)
            {
                DebugPanel.Show();
            }

            activePanel = active ? GamePanel.None : GamePanel.Debug;
        }

        /// <summary>
        /// Resets both state fields, clears all four button highlights and raises the
        /// close-all-panels action. It returns true if a mode or panel was open before the call,
        /// for example Build mode, and false otherwise or when Enabled is false. It does not hide
        /// the secondary menus; DeactivateAll does that first.
        /// </summary>
        public bool CloseAllPanels()
        {
            if (!Enabled)
                return false;

            // Computed before the reset below; afterwards it would always be false.
            var wasActive = activePanel != GamePanel.None || activeMode != GameMode.Default;
            Context.Ctx.Deps.EventManager.TriggerCloseAllPanelsAction();
            ChangeMode(GameMode.Default);
            activePanel = GamePanel.None;

            BuildButton.ClearHighlight();
            BuyButton.ClearHighlight();
            ResearchButton.ClearHighlight();
            ContractsButton.ClearHighlight();

            return wasActive;
        }

        [UsedImplicitly]
        public void CloseAll()
        {
            if (!Enabled)
                return;

             // The close is deferred to a coroutine: WaitForEndOfFrame resumes after the current
             // frame has rendered, and CloseAllPanels runs then.
             StartCoroutine(CloseAllPanelsLate());
        }

        private IEnumerator CloseAllPanelsLate()
        {
            if (!enabled)
            {
                yield return null;
            }
            
            yield return new WaitForEndOfFrame();
            CloseAllPanels();
            yield return null;
        }

        /// <summary>
        /// Hides both secondary menus and their shared container, then resets mode and panel
        /// through CloseAllPanels and returns its result. It returns false without doing anything
        /// when the component itself is disabled.
        /// </summary>
        public bool DeactivateAll()
        {
            if (!enabled)
                return false;

            DeactivateSecondaryMenu(BuildButtons);
            DeactivateSecondaryMenu(BuyButtonsPanel);

            return CloseAllPanels();
        }

        /// <summary>
        /// Leaves the current mode first by switching the GameController's build or buy mode off,
        /// then highlights the new mode's button; Default highlights nothing. Passing the current
        /// mode does nothing, so the controller mode is not turned off and the button is not
        /// highlighted again.
        /// </summary>
        void ChangeMode(GameMode newMode)
        {
            if (activeMode == newMode)
                return;

            switch (activeMode)
            {
                case GameMode.Build:
                    GameController.BuildModeOff();
                    break;
                case GameMode.Buy:
                    GameController.BuyModeOff();
                    break;
                case GameMode.Default:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            switch (newMode)
            {
                case GameMode.Build:
                    BuildButton.Highlight();
                    break;
                case GameMode.Buy:
                    BuyButton.Highlight();
                    break;
            }

            activeMode = newMode;
        }

        /// <summary>
        /// The chosen menu and the shared SecondaryButtonsPanel are shown together here and hidden
        /// together in DeactivateSecondaryMenu.
        /// </summary>
        void ActivateSecondaryMenu(Panels.VisibilityPanel panel)
        {
            panel.Show();
            SecondaryButtonsPanel.Show();
        }

        void DeactivateSecondaryMenu(Panels.VisibilityPanel show)
        {
            show.Hide();
            SecondaryButtonsPanel.Hide();
        }

        /// <summary>
        /// Always opens and never toggles, so repeated calls keep activePanel at ActiveContracts.
        /// </summary>
        public void ShowActiveContracts()
        {
            if (!Enabled)
                return;

            DeactivateAll();
            ChangeMode(GameMode.Default);

            ActiveContractsPanel.Show();
            activePanel = GamePanel.ActiveContracts;
        }

        public void ShowContract(Contract.Contract contract)
        {
            if (!Enabled)
                return;

            ShowActiveContracts();
            activeContractsPanelObj.ShowContract(contract);
        }

        /// <summary>
        /// Toggled on its own without DeactivateAll, so activeMode and activePanel stay unchanged.
        /// </summary>
        public void ToggleAutoContractsManagerPanel()
        {
            if (!Enabled)
                return;
            
            AutoContractsManagerPanel.ToggleVisibility();
        }

        
    }
}
