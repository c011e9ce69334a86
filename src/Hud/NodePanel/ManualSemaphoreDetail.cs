/*
 * Shows the detail panel of a manually controlled semaphore and lets the player switch its
 * allocation or rebuild it as an automatic signal. SetNode stores the semaphore that Update,
 * ChangeState and UpgradeSemaphore act on, and Update draws nothing until one is set. Each frame,
 * Update sets the upgrade controls from the level's building rules and the research state. It also
 * sets the signal glyph and colour from the semaphore's allocation state.
 */
using Game.Board.Build;
using Game.Context;
using Game.Railroad;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Direction = Game.Railroad.Connection.Direction;

namespace Game.Hud.NodePanel {
    public class ManualSemaphoreDetail : MonoBehaviour, INodeDetail {
        public ManualRoutingController ManualRoutingController;
        public LevelController LevelController;
        public GameGrid GameGrid;
        public Board.Colors Colors;
        public Detail.NodePanel.NodeDetailPanel NodeDetailPanel;

        public Button UpgradeButton;
        public TextMeshProUGUI UpgradeText;
        public TextMeshProUGUI Signaling;

        /// <summary>
        /// Title of the automatic routing research item, looked up again on each read.
        /// </summary>
        public string AutomaticRouting => Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.AutomaticRouting).Title;

        private Semaphore semaphore;

        private void Update() {
            if (semaphore == null || Ctx.Deps.ResearchController == null || LevelController.CurrentLevel == null) {
                return;
            }

            // There are three exclusive cases. Without unrestricted building, both upgrade
            // controls are hidden. Once automatic routing is researched, the button shows and can
            // be clicked only while the semaphore is Free. Otherwise the text shows in place of
            // the button.
            if (!LevelController.CurrentLevel.LevelDefinition.UnrestrictedBuildingEnabled) {
                UpgradeButton.gameObject.SetActive(false);
                UpgradeText.gameObject.SetActive(false);
            } else if (Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AutomaticRouting)) {
                UpgradeText.gameObject.SetActive(false);
                UpgradeButton.gameObject.SetActive(true);
                UpgradeButton.interactable = semaphore.AllocationState == Node.State.Free;
            } else {
                UpgradeButton.interactable = false;
                UpgradeText.gameObject.SetActive(true);
                UpgradeButton.gameObject.SetActive(false);
            }


            if (Colors != null) {
                // Any state other than Allocated, Free included, gets the second glyph and the
                // occupied colour.
                if (semaphore.AllocationState == Node.State.Allocated) {
                    Signaling.color = Colors.AllocatedColorDark;
                    Signaling.text = "\uF638";
                } else {
                    Signaling.color = Colors.OccupiedColor;
                    Signaling.text = "\uF63A";
                }
            }
        }

        public void SetNode(Node node) {
            
            // A node that is not a Semaphore makes this cast throw InvalidCastException; a null
            // node is stored as null, and Update then returns early.
            semaphore = (Semaphore) node;
        }

        public void Show() {
            gameObject.SetActive(true);
        }

        public void Hide() {
            gameObject.SetActive(false);
        }

        public void UpdateCopyPasteButtonsVisibility() {
            throw new System.NotImplementedException("Copy&Paste not supported by handled Node type");
        }

        public void ChangeState() {
            if (semaphore == null || ManualRoutingController == null) {
                return;
            }

            // Toggles between Allocated and Free; any other state leaves the semaphore untouched.
            if (semaphore.AllocationState == Node.State.Allocated) {
                ManualRoutingController.DeallocateSemaphore(semaphore);
            } else if (semaphore.AllocationState == Node.State.Free) {
                ManualRoutingController.AllocateSemaphore(semaphore);
            }
        }

        public void UpgradeSemaphore() {
            // Upgrading needs a Free semaphore, the same condition under which Update makes the
            // button clickable.
            if (semaphore == null || semaphore.AllocationState != Node.State.Free) {
                return;
            }
            var builder = semaphore.GetBoardNode().gameObject.GetComponent<Building.Signal.AutoSignalBuilder>();
            // The builder taken from the semaphore's board node is first pointed at the
            // semaphore's cell, and the grid then builds with it on that same cell. Afterwards the
            // panel is shown again for the semaphore.
            builder.OnCellEnter(semaphore.GridPoint);
            Ctx.Deps.GameGrid.BuildWith(builder, Ctx.Deps.GameGrid.GetGridCell(semaphore.GridPoint));
            NodeDetailPanel.ShowSemaphore(semaphore);
        }
    }
}
