/*
 * Shows queued central notifications one at a time: each frame, if the queue has items and the
 * panel currently holds none, the next one is dequeued and created.
 */
using System.Linq;
using UnityEngine;

namespace Game.Hud.Notification
{
    public class NotificationCentralPanel : NotificationPanel
    {
        void Update()
        {
            if (NotificationController.ToDisplayInCentralPosition.Count == 0)
            {
                return;
            }

            if (GetNotifications().Any())
            {
                return;
            }

            CreateNotification(NotificationController.ToDisplayInCentralPosition.Dequeue());
        }
    }
}
