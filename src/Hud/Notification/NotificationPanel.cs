/*
 * A base for panels that turn Notification objects into NotificationItem children placed under the
 * panel. Subclasses decide where notifications come from and pass each one to CreateNotification.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Hud.Notification
{
    /**
     * Notification panel
     */
    [Obsolete] public abstract class NotificationPanel : MonoBehaviour
    {
        public NotificationItem NotificationItemPrefab;
        public AudioSource AlertAudio;
        public NotificationController NotificationController;

        protected void CreateNotification(Notification notification)
        {
            // Notifications already marked Destroyed are skipped, so no item is created and no
            // alert or event fires.
            if (notification.Destroyed) {
                return;
            }

            var notificationItem = Instantiate(this.NotificationItemPrefab, this.transform);
            notificationItem.Init(notification);

            if (notification.PlayAlert) {
                AlertAudio.Play();
            }

            // Fires only after Init, so listeners see the item already set up.
            Context.Ctx.Deps.EventManager.TriggerEvent(Context.Ctx.Deps.EventManager.NotificationShown);
        }

        protected IEnumerable<NotificationItem> GetNotifications()
        {
            // Searches the whole child hierarchy; by default inactive items are not returned.
            return GetComponentsInChildren<NotificationItem>();
        }

        public void Clear()
        {
            foreach (var notifItem in GetNotifications()) {
                notifItem.Clear();
            }
        }
    }
}
