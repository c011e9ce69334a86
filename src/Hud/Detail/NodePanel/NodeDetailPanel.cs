/*
 * Shared detail panel for the selected railroad node. Each Show method hides every sub-panel,
 * activates the one matching the node type and passes it the node. SetNode then fills the title,
 * name editor, reset button and copy/paste buttons. The title can be renamed in place, hovered to
 * highlight the node's board object, or clicked to focus the camera. Copy stores the node's saved
 * state in nodeConfigToPaste, which survives node changes. That state can be pasted onto another
 * IConfigTransferable node or onto its neighbours. OnUiUpdate keeps the allocation-state text
 * current.
 */
using System;
using System.Collections.Generic;
using Game.Context;
using Game.Controller;
using Game.Hud.NodePanel;
using Game.Railroad;
using UIElements;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Detail.NodePanel
{
    public class NodeDetailPanel : AbstractUiView
    {
        /// <summary>
        /// Root of every sub-panel; HidePanels deactivates all of them before a new one is shown.
        /// </summary>
        public GameObject[] Panels;

        public AutoSemaphoreDetail AutoSemaphorePanel;

        public TunnelDetail TunnelPanel;

        public TrackDetail TrackPanel;

        public SwitchDetail SwitchPanel;

        public ManualSemaphoreDetail ManualSemaphorePanel;

        public AutoSignalSensorDetailPanel AutoSignalSensorDetailPanel;

        public FreightPlatformDetail FreightPlatformDetailPanel;

        public CoachYardDetail CoachYardDetailPanel;

        public TextMeshProUGUI Title;

        public TextMeshProUGUI State;

        public TMPro.TMP_InputField EditBox;

        public FMODUnity.EventReference CopyClickedSound;

        public FMODUnity.EventReference PasteClickedSound;

        public MultiTargetButton CopyButton;

        public MultiTargetButton PasteButton;

        public MultiTargetButton PasteAllButton;

        public MultiTargetButton ResetButton;

        public Board.ScrollText ScrollTextPrefab;

        public CachedLocalizedString LsCopied;

        public CachedLocalizedString LsPasted;

        public CachedLocalizedString LsPastedToAll;

        /// <summary>
        /// Null until the first copy. It is kept across SetNode calls so it can be pasted onto a
        /// different node.
        /// </summary>
        private ISavedNodeState nodeConfigToPaste;

        /// <summary>
        /// Paste and the button-visibility logic call back into this panel, so Show must set it
        /// before SetNode runs.
        /// </summary>
        private INodeDetail activePanel;

        private Node node;

        protected override void Awake()
        {
            base.Awake();
            HidePanels();
        }

        protected override void OnUiUpdate()
        {
            // Nothing has been selected yet.
            if (node == null)
            {
                return;
            }

            // Re-localized on every UI update so the text follows allocation changes.
            State.text = Deps.LocalizationController.LocalizeNodeState(node.AllocationState);
        }

        public void Clear()
        {
            HidePanels();
        }

        private void HidePanels()
        {
            foreach (GameObject t in Panels)
            {
                t.SetActive(false);
            }
        }

        private void Show(INodeDetail panel)
        {
            HidePanels();
            // Coroutines started by this panel are stopped before the view switches.
            StopAllCoroutines();
            this.activePanel = panel;

            panel.Show();
        }

        protected override void OnHide()
        {
            // Null before the first Show.
            activePanel?.Hide();
            ClearFocus();
        }

        public void HideAnimationEnd()
        {
            if (activePanel == null)
            {
                return;
            }

            activePanel.Hide();
        }

        public void ClearFocus()
        {
            MainControllerHolder.Current.ClearHighlight();
        }

        #region Show Panels

        public void ShowSemaphore(Semaphore semaphore)
        {
            // Semaphores use one of two panels depending on their type.
            if (semaphore.Type == Semaphore.SemaphoreType.Auto)
            {
                Show(AutoSemaphorePanel);
                AutoSemaphorePanel.SetNode(semaphore);
            }
            else
            {
                Show(ManualSemaphorePanel);
                ManualSemaphorePanel.SetNode(semaphore);
            }
            // SetNode runs last because it calls activePanel.UpdateCopyPasteButtonsVisibility,
            // which needs the sub-panel already shown and given the node.
            SetNode(semaphore);
        }

        public void ShowTunnel(Tunnel tunnel)
        {
            Show(TunnelPanel);
            TunnelPanel.SetNode(tunnel);
            SetNode(tunnel);
        }

        public void ShowTrackAccessory(TrackAccessory trackAccessory)
        {
            ResetButton.gameObject.SetActive(true);

            Show(AutoSignalSensorDetailPanel);
            AutoSignalSensorDetailPanel.SetNode(trackAccessory);
            SetNode(trackAccessory);
        }

        public void ShowFreightPlatform(FreightPlatform freightPlatform)
        {
            Show(FreightPlatformDetailPanel);
            FreightPlatformDetailPanel.SetNode(freightPlatform);
            SetNode(freightPlatform);
        }

        public void ShowCoachYard(CoachYard coachYard)
        {
            Show(CoachYardDetailPanel);
            CoachYardDetailPanel.SetNode(coachYard);
            SetNode(coachYard);
        }

        public void ShowTrack(Track track)
        {
            Show(TrackPanel);
            TrackPanel.SetNode(track);
            SetNode(track);
        }

        public void ShowSwitch(Switch swic)
        {
            Show(SwitchPanel);
            SwitchPanel.SetNode(swic);
            SetNode(swic);
        }

        #endregion

        #region Rename

        /// <summary>
        /// Leaves rename mode and resets the editor to the current name. EditNameEnded also calls
        /// this to finish editing.
        /// </summary>
        public void SetNode(Node node)
        {
            this.node = node;
            Title.gameObject.SetActive(true);
            EditBox.gameObject.SetActive(false);
            // The reset button is shown only for track accessories.
            ResetButton.gameObject.SetActive(node is TrackAccessory);

            Title.text = node.FriendlyName;
            // Setting the text without notification avoids firing the input field's change
            // callbacks.
            EditBox.SetTextWithoutNotify(node.FriendlyName);

            UpdateCopyPasteButtonsVisibility();
        }

        public void EditNameClicked()
        {
            Title.gameObject.SetActive(false);
            EditBox.gameObject.SetActive(true);
            EditBox.Select();
        }

        public void EditNameEnded()
        {
            // Blank input keeps the old name, and SetNode restores the title either way.
            if (!StringUtils.IsNullEmptyOrWhiteSpace(EditBox.text))
            {
                node.FriendlyName = EditBox.text;
            }

            SetNode(node);
        }

        public void TitleHoverEnter()
        {
            // Some nodes have no board object to highlight.
            if (node == null ||
                node.GetBoardNode() == null)
            {
                return;
            }

            MainControllerHolder.Current.Highlight(node.GetBoardNode().GetBounds());
        }

        public void TitleHoverExit()
        {
            if (node == null)
            {
                return;
            }

            MainControllerHolder.Current.ClearHighlight();
        }

        public void TitleClicked()
        {
            if (node == null)
            {
                return;
            }

            Deps.CameraController.FocusCameraToObject(node);
        }

        #endregion

        #region CopyPaste

        public void CopyClicked()
        {
            // Captures the node's current state through GetSavedState.
            nodeConfigToPaste = node.GetSavedState();
            // Refreshed at once so the paste buttons respond to the new copy.
            UpdateCopyPasteButtonsVisibility();
            LsCopied.FillLocalizedStringOnce(s => Board.ScrollText.ShowText(
                                                 ScrollTextPrefab,
                                                 "<size=80%>" + s + "</size>",
                                                 node.GetBoardNode().GetPosition()));
            FMODUnity.RuntimeManager.PlayOneShot(CopyClickedSound, node.GetBoardNode().GetPosition());
        }

        public void PasteClicked()
        {
            if (nodeConfigToPaste == null)
            {
                return;
            }

            // Paste applies only when the node can take config and IsConfigTransferable accepts
            // this saved state.
            var ct = node as IConfigTransferable;
            if (ct == null || !ct.IsConfigTransferable(nodeConfigToPaste))
            {
                return;
            }

            ct.PasteConfig(nodeConfigToPaste);
            // Passing the node again makes the sub-panel show the pasted settings.
            activePanel.SetNode(node);
            Board.ScrollText.ShowText(ScrollTextPrefab,
                LsPasted,
                node.GetBoardNode().GetPosition());
            FMODUnity.RuntimeManager.PlayOneShot(PasteClickedSound, node.GetBoardNode().GetPosition());
        }

        public void PasteAllClicked()
        {
            if (nodeConfigToPaste == null)
            {
                return;
            }

            // Null means the node isn't transferable or offers no neighbour set.
            IEnumerable<IConfigTransferable> neighbours = NeighboursForPaste();
            if (neighbours == null)
            {
                return;
            }

            foreach (IConfigTransferable t in neighbours)
            {
                // Neighbours that reject the state are skipped, and the rest still receive it.
                if (!t.IsConfigTransferable(nodeConfigToPaste))
                {
                    continue;
                }
                t.PasteConfig(nodeConfigToPaste);
            }

            // Only the selected node's sub-panel is refreshed.
            activePanel.SetNode(node);
            Board.ScrollText.ShowText(ScrollTextPrefab,
                LsPastedToAll,
                node.GetBoardNode().GetPosition());
        }

        private IEnumerable<IConfigTransferable> NeighboursForPaste()
        {
            var ct = node as IConfigTransferable;
            return ct?.NeighboursForConfigPaste();
        }

        private void UpdateCopyPasteButtonsVisibility()
        {
            // Nodes that can't transfer config hide all three buttons. Otherwise the sub-panel
            // decides which buttons are visible and this method decides which are interactable.
            var ct = node as IConfigTransferable;
            if (ct != null)
            {
                activePanel.UpdateCopyPasteButtonsVisibility();
                bool pasteInteractible = nodeConfigToPaste != null &&
                                         ct.IsConfigTransferable(nodeConfigToPaste);
                PasteButton.interactable = pasteInteractible;
                // Paste-to-all also needs the node to offer a neighbour set.
                PasteAllButton.interactable = pasteInteractible && ct.NeighboursForConfigPaste() != null;
            }
            else
            {
                CopyButton.gameObject.SetActive(false);
                PasteButton.gameObject.SetActive(false);
                PasteAllButton.gameObject.SetActive(false);
            }
        }

        #endregion
    }
}
