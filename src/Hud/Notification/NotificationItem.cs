/*
 * A UI row that shows one Notification object, keeps its texts current and controls the highlight
 * of the notification's bounds. Init must run first: it stores the Notification, fills the texts,
 * sets up the dismiss and click buttons and subscribes to the notification's event, and a Central
 * notification also takes focus and runs its InitCallback. Update then polls flags on the shared
 * Notification, so other code steers the item by setting fields such as Destroyed,
 * ToDismissWithDelay and FocusToApply. Clear undoes all of this and destroys the item's
 * GameObject.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using JetBrains.Annotations;
using Utils;

namespace Game.Hud.Notification
{
    /**
     * Notification item
     */
    [Obsolete] public class NotificationItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public GameObject DismissButton;
        public TextMeshProUGUI MainText;
        public TextMeshProUGUI StatusText;
        public Button ClickButton;
        public AudioSource SuccessAudio;

        /// <summary>
        /// Assigned only by Init; Update returns early while it is null, and the other handlers use
        /// it without a check.
        /// </summary>
        public Notification Notification = null;
        /// <summary>
        /// The raw MainText last rendered, so ReplaceHighlight runs only when the source string
        /// changes.
        /// </summary>
        private string displayedMainText;
        /// <summary>
        /// The highlight the main controller reported after this item last focused; null while this
        /// item holds no focus.
        /// </summary>
        private Bounds? trueFocusBounds = null;

        /// <summary>
        /// Clears the placeholder texts so nothing shows before Init fills them.
        /// </summary>
        private void Awake() {
            MainText.text = "";
            StatusText.text = "";
        }

        public void Init(Notification notification)
        {
            this.Notification = notification;
            UpdateMainText();
            StatusText.text = this.statusText;

            DismissButton.SetActive(notification.Dismissable);

            // Listens only when a callback exists; Clear and OnEvent stop listening under the same
            // condition.
            if (notification.EventCallback != null) {
                Context.Ctx.Deps.EventManager.StartListening(notification.EventName, OnEvent, true);
            }

            ClickButton.interactable = notification.Clickable;

            // Side notifications never take focus here and never run InitCallback.
            if (this.Notification.NotificationType != NotificationType.Central)
                return;

            DoFocus();

            if (this.Notification.SecondsToFocus > 0) {
                // Invoked by method name, so renaming ClearFocus breaks this with no compile
                // error. With SecondsToFocus of zero or less, focus stays.
                Invoke("ClearFocus", this.Notification.SecondsToFocus);
            }

            this.Notification.InitCallback?.Invoke();
        }

        private void Update()
        {
            if (this.Notification == null) {
                return;
            }

            // Destroyed may be set by other code; Clear then tears the item down. Unity's Destroy
            // is deferred, so the rest of this Update still runs this frame.
            if (this.Notification.Destroyed && this != null) {
                Clear();
            }

            if (this.Notification.PlaySuccessSound) {
                this.Notification.PlaySuccessSound = false;
            }

            // ToDestroy is set by DismissDelayed, so the delayed dismiss is scheduled only once
            // while the flag stays set.
            if (this.Notification.ToDismissWithDelay && !this.Notification.ToDestroy) {
                DismissDelayed();
            }

            StatusText.text = this.statusText;

            UpdateMainText();

            // A callback that returns true is finished, and dropping it stops it from running
            // every frame.
            if (this.Notification.UpdateCallback?.Invoke(this.Notification) == true) {
                this.Notification.UpdateCallback = null;
            }

            if (this.Notification.FocusToApply) {
                DoFocus();
            }

            // If other code replaced the highlight, this item takes it back each frame until
            // ClearFocus resets trueFocusBounds.
            if (trueFocusBounds.HasValue && trueFocusBounds != MainControllerHolder.Current.Highlighted) {
                DoFocus();
            }
        }

        private void UpdateMainText()
        {
            if (displayedMainText != this.Notification.MainText) {
                MainText.text = this.Notification.MainText.ReplaceHighlight();
                displayedMainText = this.Notification.MainText;
            }
        }

        /// <summary>
        /// Computed on every read, so ReplaceHighlight runs on the status text every frame.
        /// </summary>
        private string statusText => this.Notification.StatusText.ReplaceHighlight();

        /**
         * Event handlers
         */

        [UsedImplicitly]
        public void ItemClicked()
        {
            // The click callback runs first, then the camera moves to the bounds and highlights
            // them. trueFocusBounds is not updated here.
            this.Notification.ClickCallback?.Invoke(this.Notification);
            
            if(this.Notification.BoundsSet) {
                Context.Ctx.Deps.CameraController.FocusToBounds(this.Notification.BoundsToFocus);
                MainControllerHolder.Current.Highlight(this.Notification.BoundsToFocus);
            }
        }

        public void Clear()
        {
            if (this.Notification.EventCallback != null) {
                Context.Ctx.Deps.EventManager.StopListening(this.Notification.EventName, OnEvent);
            }

            ClearFocus();

            // Marking it lets CreateNotification skip this notification if it is queued again.
            this.Notification.Destroyed = true;

            Destroy(this.gameObject);
        }

        public void Dismiss()
        {
            Clear();
        }

        public void DismissDelayed()
        {
            // Drops focus at once, but the item stays visible for DismissSeconds before Dismiss
            // runs.
            ClearFocus();

            this.Notification.ToDestroy = true;
            Invoke("Dismiss", this.Notification.DismissSeconds);
        }

        /// <summary>
        /// Stores the controller's resulting Highlighted value, not BoundsToFocus, so the check in
        /// Update compares like with like.
        /// </summary>
        private void DoFocus()
        {
            if (!this.Notification.BoundsSet) {
                return;
            }
            this.Notification.FocusToApply = false;
            MainControllerHolder.Current.Highlight(this.Notification.BoundsToFocus);
            trueFocusBounds = MainControllerHolder.Current.Highlighted;
        }

        private void ClearFocus()
        {
            if (!this.Notification.BoundsSet) {
                return;
            }

            trueFocusBounds = null;
            MainControllerHolder.Current.ClearHighlight();
        }

        private void OnEvent(params object[] args)
        {
            // A true result means the callback is done: stop listening and null it so Clear does
            // not unsubscribe a second time.
            if (this.Notification.EventCallback?.Invoke(this.Notification, args) == true) {
                Context.Ctx.Deps.EventManager.StopListening(this.Notification.EventName, OnEvent);
                this.Notification.EventCallback = null;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            DoFocus();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Only timed notifications lose focus when the pointer leaves; untimed ones keep it.
            if (this.Notification.SecondsToFocus > 0) {
                ClearFocus();
            }
        }

        private void OnDisable() {
            // Unity calls OnDisable before destroying the object, so the highlight is also
            // released on teardown.
            ClearFocus();
        }

        [Serializable] public class SavedNotification
        {
        }
    }
}
