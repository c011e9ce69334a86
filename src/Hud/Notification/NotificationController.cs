/*
 * Creates notifications of a requested type and queues each one for the central or side panel. All
 * of them are also tracked in one list until they are flagged ToDestroy or Destroyed, at which
 * point Update drops them. Panels dequeue from the public queues on their own. The nested
 * SavedNotificationController snapshots the tracked notifications that pass CanBeSaved and later
 * rebuilds them through the same create methods, so restored items are queued and tracked like new
 * ones.
 */
using System;
using System.Collections.Generic;
using Game.Controller;
using Game.Level;
using UnityEngine;

namespace Game.Hud.Notification
{
    public class NotificationController : AbstractController, INotificationController
    {
        public Queue<Notification> ToDisplayInCentralPosition = new Queue<Notification>();
        public Queue<Notification> ToDisplayInSidePosition = new Queue<Notification>();
        readonly List<Notification> notifications = new List<Notification>();
        public bool WaitingNotifications { get; set; }

        private void Update()
        {
            // Pruning runs once per frame, so notifications flagged by Clear or elsewhere stay in
            // the list until the next Update.
            notifications.RemoveAll(notification => notification.ToDestroy || notification.Destroyed);
        }

        /// <summary>
        /// A null type means Notification. The type must derive from Notification and have a public
        /// parameterless constructor, or Activator or the cast throws. Central notifications alert
        /// on show by default; side ones do not.
        /// </summary>
        public Notification CreateCentralNotification(Type type = null)
        {
            type = type ?? typeof(Notification);
            var newNotification = (Notification)Activator.CreateInstance(type);
            newNotification.NotificationType = NotificationType.Central;
            newNotification.PlayAlert = true;
            ToDisplayInCentralPosition.Enqueue(newNotification);
            notifications.Add(newNotification);
            return newNotification;
        }

        public Notification CreateSideNotification()
        {
            return CreateSideNotification(typeof(Notification));
        }

        public Notification CreateSideNotification(Type type)
        {
            type = type ?? typeof(Notification);
            var newNotification = (Notification)Activator.CreateInstance(type);
            newNotification.NotificationType = NotificationType.Side;
            ToDisplayInSidePosition.Enqueue(newNotification);
            notifications.Add(newNotification);
            return newNotification;
        }

        IEnumerable<Notification> GetNotifications()
        {
            return notifications;
        }

        /// <summary>
        /// Only flags each tracked notification; removal from the list is left to Update, and items
        /// still waiting in the queues are not dequeued here.
        /// </summary>
        public void Clear()
        {
            foreach (var notification in GetNotifications())
            {
                notification.Destroyed = true;
            }
        }

        [Serializable]
        public class SavedNotificationController
        {
            private SavedNotificationController()
            {
            }

            public SavedNotificationController(INotificationController notificationController)
            {
                // The cast requires the concrete NotificationController; any other
                // INotificationController implementation throws InvalidCastException.
                foreach (var item in ((NotificationController)notificationController).GetNotifications())
                {
                    if (item.CanBeSaved())
                    {
                        notifications.Add(new Notification.SavedNotification(item));
                    }
                }
            }

            readonly List<Notification.SavedNotification> notifications = new List<Notification.SavedNotification>();

            public void Load(INotificationController notificationController)
            {
                foreach (var savedNotification in notifications)
                {
                    // Saved notifications of these four task types are not recreated on load.
                    if (savedNotification.BaseType == typeof(AcceptContractTask) ||
                        savedNotification.BaseType == typeof(BuildTrackTask) ||
                        savedNotification.BaseType == typeof(UnlockUpgradeTask) ||
                        savedNotification.BaseType == typeof(DispatchTrainsTask))
                        continue;


                    Notification loaded;
                    switch (savedNotification.NotificationType)
                    {
                        case NotificationType.Central:
                            // Creating through the controller enqueues and tracks the instance
                            // before Load fills in its fields.
                            loaded = notificationController.CreateCentralNotification(savedNotification.BaseType);
                            break;
                        case NotificationType.Side:
                            loaded = notificationController.CreateSideNotification(savedNotification.BaseType);
                            break;
                        // Any NotificationType other than Central or Side aborts the whole load
                        // with an exception.
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    savedNotification.Load(loaded);
                }
            }
        }
    }
}
