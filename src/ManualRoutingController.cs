/*
 * Lets the player reserve the route from a manual signal to the next signal, and previews that
 * route before it is reserved. Allocating marks the signal Allocated, records it in
 * allocatedSemaphores and draws the path on GameBoard. RefreshSemaphoreAllocation then re-marks
 * every recorded route node by node. Deallocating frees one route and refreshes the rest, so nodes
 * shared with other routes stay reserved. Selecting a signal for preview stores it, and
 * FixedUpdate keeps recomputing the highlighted candidate path while both a signal and a
 * destination are set. The saved form holds no allocations; on load the list is rebuilt from the
 * repository's manual signals that are Allocated.
 */
using Game.Context;
using Game.Railroad;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;

namespace Game
{
    public class ManualRoutingController : MonoBehaviour
    {
        public Game.Board.GameBoard GameBoard = null;
        /// <summary>
        /// Signal chosen for preview, or null when no preview is active; it is set only by
        /// SignalSelectedForRoutePreview and cleared by ClearSelection.
        /// </summary>
        private Semaphore selectedSemaphore = null;

        /// <summary>
        /// Signals whose routes this controller holds; entries are dropped by
        /// RefreshSemaphoreAllocation once their state is no longer Allocated.
        /// </summary>
        private readonly List<Semaphore> allocatedSemaphores = new List<Semaphore>();
        /// <summary>
        /// End connection of the previewed path; FixedUpdate only recomputes the preview once this
        /// is set.
        /// </summary>
        private Connection previewPathDestination = null;
        /// <summary>
        /// Path currently highlighted as a preview; each recomputed candidate is compared against
        /// it so the highlight is redrawn only on change.
        /// </summary>
        private Path candidatePath = null;

        public bool SemaphoreSelectedForRoutePreview { get; private set; } = false;
        public Semaphore SelectedSemaphore => selectedSemaphore;

        private IRoutingController routingController => Ctx.Deps.GameControllers.RoutingController;

        /// <summary>
        /// Filters to determine what semaphores could be manually routed
        /// </summary>
        public Predicate<Semaphore> RoutingConstraint { get; set; }

        [Serializable]
        public class SavedManualRoutingController
        {
            [NonSerialized, IgnoreDataMember]
            private readonly ManualRoutingController original;

            private SavedManualRoutingController() { }

            public SavedManualRoutingController(ManualRoutingController manualRoutingController)
            {
                this.original = manualRoutingController;
            }

            public void Load(ManualRoutingController manualRoutingController)
            {
                // Allocations are not saved. They are rebuilt from the manual signals whose
                // restored state is Allocated.
                manualRoutingController.allocatedSemaphores.Clear();
                manualRoutingController.allocatedSemaphores.AddRange(Ctx.Deps.NodeRepository.GetSemaphores()
                    .Where(semaphore => semaphore.Type == Semaphore.SemaphoreType.Manual && semaphore.AllocationState == Node.State.Allocated));
            }
        }

        private void FixedUpdate()
        {
            if (selectedSemaphore != null && previewPathDestination != null)
                UpdateSignalRoutePreview();
        }

        public void AllocateSemaphore(Semaphore semaphore)
        {
            // The checks run in order and any failure leaves everything untouched: the optional
            // filter, an active and acting signal, both Rear and Front present, and a Free state.
            if (RoutingConstraint != null && !RoutingConstraint(semaphore))
                return;

            if (!semaphore.IsActing || !semaphore.Active)
                return;
            if (semaphore.Rear == null || semaphore.Front == null)
                return;
            if (semaphore.AllocationState != Node.State.Free)
                return;

            // The state must be Allocated before AllocateNewSemaphore runs, because
            // RefreshSemaphoreAllocation removes any listed signal that is not Allocated and would
            // drop this one at once.
            semaphore.AllocationState = Node.State.Allocated;
            AllocateNewSemaphore(semaphore);
        }

        public void DeallocateSemaphore(Semaphore semaphore)
        {
            if (!semaphore.IsActing || !semaphore.Active)
                return;

            // Unlike allocation, no filter or Free-state check is made, so calling this on a
            // signal that is already Free still walks and frees its path.
            semaphore.AllocationState = Node.State.Free;
            DeallocatePath(semaphore);
        }

        private void AllocateNewSemaphore(Semaphore semaphore)
        {
            allocatedSemaphores.Add(semaphore);
            GameBoard.CreatePathDecoration(semaphore, semaphore.PathToNextSemaphore());
            RefreshSemaphoreAllocation();
        }

        /// <summary>
        /// Walks the route with TrackEnd nodes removed and checks that each node can be entered
        /// from the one before; the first node is only ever the previous one. A path of zero or one
        /// node returns true. On failure pointOfFailure is the first node that cannot be entered,
        /// or a switch whose connections no longer include the preceding track's connection.
        /// </summary>
        public bool IsSafePathToNextSemaphore(Semaphore from, out Node pointOfFailure)
        {
            var path = from.PathToNextSemaphore().FindAll(node => !(node is TrackEnd));
            pointOfFailure = null;
            for (var i = 1; i < path.Count; i++) {
                if (!path[i].CanEnter(path[i - 1], false, false)) {        // Board has been updated since route was allocated
                    pointOfFailure = path[i];
                    return false;
                }
                if (path[i] is Switch sw) {
                    var from2 = path[i - 1];
                    if (from2 is Track trackFrom && !sw.Connected.Any(connection => connection.Equals(trackFrom.Connection))) {   // Check it hasn't switched from /to a buffer stop
                        pointOfFailure = sw;
                        return false;
                    }
                }
            }

            return true;
        }

        public void RefreshSemaphoreAllocation()
        {
            // Stale entries are dropped first, then each remaining route is re-marked from its
            // start; the return inside the lambda stops only that signal's walk, at the first node
            // MakeAllocation refuses, and leaves the nodes after it unchanged.
            allocatedSemaphores.RemoveAll(semaphore => semaphore.AllocationState != Node.State.Allocated);
            allocatedSemaphores.ForEach(semaphore => {
                Node previous = null;
                foreach (var node in semaphore.PathToNextSemaphore()) {
                    if (!MakeAllocation(node, previous, Node.State.Allocated)) // Board has been updated since route was allocated
                        return;

                    previous = node;
                }
            });
        }

        public void Clear()
        {
            allocatedSemaphores.Clear();
        }

        /// <summary>
        /// Frees every node on the route, ignoring refusals, then refreshes so that nodes shared
        /// with routes that are still allocated are marked Allocated again.
        /// </summary>
        private void DeallocatePath(Semaphore semaphore)
        {
            Node previous = null;
            foreach (var node in semaphore.PathToNextSemaphore()) {
                MakeAllocation(node, previous, Node.State.Free);
                previous = node;
            }
            allocatedSemaphores.Remove(semaphore);
            RefreshSemaphoreAllocation();
        }

        /// <summary>
        /// Returns false and changes nothing when the node is in a state other than Free or
        /// Allocated (AutoBlock is exempt), or when it is a non-crossing switch not connected to
        /// the previous node. An opposing signal on the route, one not acting from the previous
        /// connection, keeps its allocation state: it is switched off while the route is Allocated
        /// and back on when the route is freed, and then its board node is redrawn.
        /// </summary>
        private static bool MakeAllocation(Node node, Node previous, Node.State newState)
        {
            if (node.AllocationState != Node.State.Free && node.AllocationState != Node.State.Allocated && node is not AutoBlock)
                return false;

            switch (node) {
                case Semaphore neighbourSemaphore when previous != null && !neighbourSemaphore.IsActingFrom(previous as Connection):
                    neighbourSemaphore.IsActing = newState != Node.State.Allocated;
                    neighbourSemaphore.GetBoardNode().Refresh();
                    return true;
                case Switch sw when previous != null && !sw.Crossing && !sw.Connected.Contains(previous):
                    return false;
            }

            node.AllocationState = newState;
            return true;
        }

        public void SignalSelectedForRoutePreview(Semaphore newSelectedSemaphore)
        {
            // A preview is refused unless the signal is active, acting and Free, and no other
            // routing selection, train spawn or input selection is under way.
            if (!newSelectedSemaphore.Active || !newSelectedSemaphore.IsActing
                || newSelectedSemaphore.AllocationState != Node.State.Free
                || routingController.SelectedSemaphore != null
                || routingController.TrainSelectedToSpawn != null
                || Ctx.Deps.GameControllers.RoutingInputController.SelectionActive) {
                return;
            }

            // Clears any routing selection, together with the previous candidate path, before the
            // new signal is stored.
            routingController.ClearSelection(false, candidatePath);

            SemaphoreSelectedForRoutePreview = true;
            selectedSemaphore = newSelectedSemaphore;

            UpdateSignalRoutePreview();
        }

        private void UpdateSignalRoutePreview()
        {
            // Once the signal has been allocated the preview selection is cleared, but the path
            // below is still computed.
            if (selectedSemaphore.AllocationState != Node.State.Free)
                routingController.ClearSelection(false, candidatePath);
            List<Node> pathFound = new List<Node>();

            Node previous = null;
            foreach (var node in selectedSemaphore.PathToNextSemaphore()) {
                // The walk stops before the first switch that is not connected to the node before
                // it, so the preview ends at a switch set against the route.
                if (previous != null && node is Switch sw && !sw.Connected.Contains(previous))
                    break;
                pathFound.Add(node);
                previous = node;
            }

            Path candidate = null;
            // When the walked nodes hold no Track, candidate stays null and previewPathDestination
            // keeps its earlier value.
            for (var i = pathFound.Count - 1; i >= 0; --i) {
                if (pathFound[i] is Track track) {
                    previewPathDestination = track.Connection;
                    candidate = new Path(selectedSemaphore, previewPathDestination, pathFound, null);
                }
            }

            // Equal paths return early, so FixedUpdate calls on an unchanged board do not redraw
            // the highlight.
            if (object.Equals(candidate, candidatePath)) {
                return; // no change
            }

            routingController.RemoveCandidatePathHighlight(candidatePath, previewPath: true);
            candidatePath = candidate;
            routingController.HighlightCandidatePath(candidatePath, true);
        }

        /// <summary>
        /// Resets every preview field; afterwards FixedUpdate no longer refreshes the preview,
        /// because selectedSemaphore and previewPathDestination are null.
        /// </summary>
        public void ClearSelection()
        {
            routingController.ClearSelection(false, candidatePath);
            candidatePath = null;
            selectedSemaphore = null;
            previewPathDestination = null;
            SemaphoreSelectedForRoutePreview = false;
        }

        public void DeallocateAllocatedManualSemaphores(IEnumerable<Semaphore> semaphoresToChooseFrom)
        {
            // Only manual signals that are Allocated are passed on; each is freed through the
            // controller registered in Ctx, which also refreshes the remaining routes.
            semaphoresToChooseFrom
                .Where(s => s.Type == Semaphore.SemaphoreType.Manual && s.AllocationState == Node.State.Allocated)
                .ForEach(s => { Ctx.Deps.GameControllers.ManualRoutingController.DeallocateSemaphore(s); });
        }
    }
}
