/*
 * Shows the routing details of one semaphore in the node panel: its current route, the
 * perpetual-route toggle and the queue of pending auto routes. SetNode picks the semaphore, and
 * Update refreshes the view every frame. Update gates the toggle on the routing controller's
 * QueuingAllowed and rebuilds queue entries only when the queue differs from the last displayed
 * snapshot. Button handlers clear the queue, delete the current route and hand the semaphore back
 * to the routing controller, or highlight the semaphore on the board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Railroad;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

#pragma warning disable 0649

namespace Game.Hud.NodePanel
{
    public class AutoSemaphoreDetail : MonoBehaviour, INodeDetail
    {
        public IRoutingController RoutingController;
        
        public  RouteItem RouteItemPrefab;

        public  Toggle  PerpetualToggle;
        public  Tooltip PerpetualToggleTooltip;
        public  TextMeshProUGUI NotResearchedQueueText;
        public  RouteItem          CurrentRoute;
        public  Button             ClearQueueButton;
        public  GameObject         QueueContent;
        
        public CachedLocalizedString LsPerpetualToggleTooltipDisabled;
        public CachedLocalizedString LsPerpetualToggleTooltip;
        
        public Semaphore Semaphore;

        /// <summary>
        /// Snapshot of the queue as last drawn; Update compares against it so entries are not
        /// rebuilt every frame.
        /// </summary>
        private readonly List<Connection> displayedConnections = new List<Connection>();

        private void Awake()
        {
            // Takes the first RoutingController found in the scene; the field is public, so it can
            // be replaced after Awake.
            RoutingController = FindObjectOfType<RoutingController>();
        }

        public void SetNode(Node node)
        {
            // The cast throws for any node that is not a Semaphore.
            Semaphore = (Semaphore) node;
        }
        
        public void Show()
        {
            gameObject.SetActive(true);
        }
        
        public  void Hide()
        {
            gameObject.SetActive(false);
        }

        public void UpdateCopyPasteButtonsVisibility()
        {
            throw new NotImplementedException("Copy&Paste not supported by handled Node type");
        }

        public void Update()
        {
            if (Semaphore == null)
                return;
            
            // The current route is drawn with ordinal -1 and as a single item, apart from the
            // queue's numbering.
            CurrentRoute.Init(Semaphore, Semaphore.CurrentRouteTo, -1, true);
            
            bool accessAllowed = RoutingController.QueuingAllowed;
            PerpetualToggle.interactable = accessAllowed;
            if (!accessAllowed)
            {
                // While queuing is not allowed, the tooltip names the AutoRoutingQueue research by
                // its title.
                PerpetualToggleTooltip.Text = LsPerpetualToggleTooltipDisabled.GetLocalizedString(Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.AutoRoutingQueue).Title);
            }
            else
            {
                PerpetualToggleTooltip.Text = LsPerpetualToggleTooltip.GetLocalizedString();
            }
            
            // After DestroyImmediate the reference compares equal to null at once, so this runs
            // only on the first frame that queuing is allowed.
            if (accessAllowed &&
                NotResearchedQueueText != null)
                DestroyImmediate(NotResearchedQueueText.gameObject);

            // SequenceEqual compares connections in order, so a reordered queue also triggers a
            // rebuild.
            if (displayedConnections.SequenceEqual(Semaphore.AutoRouteQueue))
                return;
            
            ClearQueueButton.interactable = Semaphore.AutoRouteQueue.Count > 0;
            // Without access the snapshot is not updated, so the comparison above keeps failing
            // and the clear button state is set again each frame.
            if (accessAllowed)
                RecreateEntries();
        }
        
        private void RecreateEntries()
        {
            // The flag is true only when exactly one connection is queued.
            bool singleItem = Semaphore.AutoRouteQueue.Count() == 1;
            
            var enumerator = Semaphore.AutoRouteQueue.GetEnumerator();
            int ordinal = 0;
            // Existing children are reused in order and surplus ones are destroyed; any remaining
            // connections get new items. Example: three children and a queue of five reuse
            // ordinals 0 to 2 and create 3 and 4, while a queue of one keeps the first child and
            // destroys the other two.
            foreach (Transform child in QueueContent.transform)
            {
                if (!enumerator.MoveNext())
                {
                    Destroy(child.gameObject);
                }
                else
                {
                    child.GetComponent<RouteItem>().Init(Semaphore, enumerator.Current, ordinal++, singleItem);
                }
            }

            while (enumerator.MoveNext())
            {
                NewItem(enumerator.Current, ordinal++, singleItem);
            }

            // The snapshot is taken after the entries are rebuilt, so it matches what is now
            // shown.
            displayedConnections.Clear();
            displayedConnections.AddRange(Semaphore.AutoRouteQueue);
            enumerator.Dispose();
        }
        
        private RouteItem NewItem(Connection connection, int ordinal, bool singleItem)
        {
            var item = Instantiate(RouteItemPrefab, QueueContent.transform, false);
            item.Init(Semaphore, connection, ordinal, singleItem);
            return item;
        }

        [UsedImplicitly]
        public void ClearQueueClicked()
        {
            Semaphore?.ClearAutoRouteQueue();
        }

        [UsedImplicitly]
        public void DeallocateRoute()
        {
            if (Semaphore == null)
                return;

            // A perpetual route target is cleared along with the current path.
            if (Semaphore.PerpetualAutoRouteTo != null)
                Semaphore.PerpetualAutoRouteTo = null;
            
            // After the path is deleted, the semaphore is passed to NodeSelectedForRoute; the
            // string argument names the caller.
            RoutingController.DeletePathFromSemaphore(Semaphore, "SemaphoreDetail.DeallocateRoute");
            RoutingController.NodeSelectedForRoute(Semaphore);
        }

        public void FocusSemaphore()
        {
            if (Semaphore == null)
                return;
            // Highlights the bounds of the semaphore's board node through the current main
            // controller.
            MainControllerHolder.Current.Highlight(Semaphore.GetBoardNode().GetBounds());
        }
    }
}
