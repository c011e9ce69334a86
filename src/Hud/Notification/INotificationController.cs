/*
 * Declares how central and side notifications are created, each returned as a Notification, plus
 * Clear. NotificationType names these two placements.
 */
using System;

namespace Game.Hud.Notification
{
    public interface INotificationController
    {
        /// <summary>
        /// The central variant takes an optional Type that defaults to null, while the side variant
        /// splits the same choice into two overloads.
        /// </summary>
        public Notification CreateCentralNotification(Type type = null);
        public Notification CreateSideNotification();
        public Notification CreateSideNotification(Type type);
        public void Clear();
    }

    public enum NotificationType
    {
        Central, Side
    }
}
