/*
 * Draws one row of a semaphore's route queue: the destination connection, a perpetual-route toggle
 * and a delete button. Init supplies the semaphore, the destination, the queue position and
 * whether the row is the current route. Update keeps the widgets in step with these values. The
 * toggle, delete and hover handlers write back to the semaphore or drive the board highlight.
 */
using Game.Context;
using Game.Railroad;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.NodePanel {
    public class RouteItem : MonoBehaviour {
        public TextMeshProUGUI Chevron;
        public TextMeshProUGUI ConnectionName;
        public TextMeshProUGUI NoneIcon;
        public Toggle Perpetual;
        public Button Delete;

        private Semaphore semaphore;
        private Connection destination;
        /// <summary>
        /// Starts true, so a row created with a destination changes no visibility on its first
        /// Update, while a row without one hides its widgets and shows the none icon.
        /// </summary>
        private bool active = true;
        private int ordinal;
        private bool currentRoute;


        public void Init(Semaphore semaphore, Connection destination, int ordinal, bool currentRoute) {
            this.semaphore = semaphore;
            this.destination = destination;
            this.ordinal = ordinal;
            this.currentRoute = currentRoute;
        }

        public void Update() {
            // True only when the visibility no longer matches whether a destination exists, so the
            // widgets are switched only on that change.
            if (active == (destination == null)) {
                active = destination != null;
                Chevron.gameObject.SetActive(active);
                ConnectionName.gameObject.SetActive(active);
                NoneIcon.gameObject.SetActive(!active);
                Perpetual.gameObject.SetActive(active);
                Delete.gameObject.SetActive(active);
            }

            if (!active) {
                return;
            }

            ConnectionName.text = destination.FriendlyName;
            // Only the current route's row can show or change the perpetual mark.
            Perpetual.isOn = currentRoute && semaphore.PerpetualAutoRouteTo == destination;
            Perpetual.interactable = currentRoute;
        }

        [UsedImplicitly]
        public void TogglePerpetual() {
            if (!active) {
                return;
            }

            // Ignores the callback when the toggle already matches whether this row is the
            // perpetual route, such as when Update sets isOn.
            if (Perpetual.isOn == (currentRoute && semaphore.PerpetualAutoRouteTo == destination)) {
                return;
            }

            // Switching off clears the perpetual route only if it still points at this row's
            // destination, so a choice made on another row is kept.
            if (Perpetual.isOn) {
                semaphore.PerpetualAutoRouteTo = destination;
            } else if (semaphore.PerpetualAutoRouteTo == destination) {
                semaphore.PerpetualAutoRouteTo = null;
            }

            Ctx.Deps.GameControllers.RoutingController.ClearSelection();
        }

        [UsedImplicitly]
        public void RemoveFromQueue() {
            // Removes the entry at the queue position given to Init.
            semaphore.RemoveFromAutoRouteQueue(ordinal);
        }

        public void FocusTrack() {
            if (destination == null) {
                return;
            }

            MainControllerHolder.Current.Highlight(destination.GetBoardNode().GetBounds());
        }
        
        public void ClearFocus() {
            MainControllerHolder.Current.ClearHighlight();
        }
    }
}
