/*
 * Each frame it empties the controller's side-position queue, creating one item for each queued
 * notification in order.
 */
namespace Game.Hud.Notification
{
    public class NotificationSidePanel : NotificationPanel
    {
        private void Update()
        {
            while (this.NotificationController.ToDisplayInSidePosition.Count > 0) {
                CreateNotification(this.NotificationController.ToDisplayInSidePosition.Dequeue());
            }
        }
    }
}
