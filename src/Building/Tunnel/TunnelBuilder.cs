/*
 * Two-step tunnel builder: a first Build on a valid track end records it as the origin, and a
 * second Build on another track end creates the tunnel between them. The origin fields persist
 * across cell moves, while currentCellTrack and amountToPay are reset on each exit.
 * EvaluateTopology computes the connector path and its price, which Build and AmountToPay then
 * use. HighlightPossible replays the enter, evaluate and exit cycle for every grid cell, so its
 * result depends on whether an origin is set. Payment is only a currency amount, and the
 * item-based queries throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Building.Tunnel
{
    public class TunnelBuilder : AbstractBuilder<Board.BoardTunnelPortal, TunnelItem>, IBuilder
    {
        public Utils.CachedLocalizedString LsTunnelStartPossible;
        public Utils.CachedLocalizedString LsTunnelChooseTrackEnd;
        public Utils.CachedLocalizedString LsTunnelImpossible;
        public Utils.CachedLocalizedString LsTunnelLimitReached;
        public Utils.CachedLocalizedString LsTunnelConnectionItself;

        public override Board.Build.GameGrid.TypeToBuild TypeToBuild => Board.Build.GameGrid.TypeToBuild.Tunnel;
        public override bool PanningDisabled => false;

        /// <summary>
        /// Set by StartTunnel and cleared by OnClear, OnSecondaryAction or a finished tunnel; null
        /// means the next Build starts a new tunnel.
        /// </summary>
        private UnityEngine.Vector2? tunnelOrigin;
        private Board.Build.GridCell tunnelOriginGridCell;
        private System.Collections.Generic.List<UnityEngine.Vector2> tunnelConnector;
        private Board.BoardTrack boardTrackToBuildAt;
        private int amountToPay;
        private Railroad.Track currentCellTrack;
        private Railroad.Track tunnelOriginTrack;

        public override void OnBuildingStart()
        {
            HighlightPossible();
            Game.Context.Ctx.Deps.GameGrid.ClearNonEmptyAreaCache();
        }

        public override void HighlightPossible()
        {
            // Each cell is entered, evaluated and exited in turn, so per-cell state is reset
            // between cells, and ToList finishes every evaluation before any highlighting starts.
            foreach (var cell in Game.Context.Ctx.Deps.GameGrid.Cells
                         .SelectMany(cellRow => cellRow.Where(cell =>
                         {
                             OnCellEnter(cell.GetPoint());
                             var canBuild = CanBuild();
                             OnCellExit();
                             return canBuild;
                         })).ToList())
            {
                Game.Context.Ctx.Deps.GameGrid.HighlightForBuild(cell);
            }
        }

        protected override void EvaluateTopology(out bool canBuild, out Utils.CachedLocalizedString buildingMessage)
        {
            canBuild = false;
            buildingMessage = null;
            // The connector preview is hidden first and shown again only once a valid connector is
            // found below.
            GameGrid.TunnelForConnectorDisplay.PortalsConnectorVisible = false;

            var boardNodes = GetBoardNodes().ToList();
            // The cell must hold exactly one node and that node must be a track; points or several
            // tracks are refused.
            if (boardNodes.Any(boardNode => !(boardNode is Board.BoardTrack)))
            {
                buildingMessage = LsTunnelChooseTrackEnd;
                return;
            }

            var boardTracks = boardNodes.OfType<Board.BoardTrack>().ToList();
            if (boardTracks.Count != 1)
            {
                buildingMessage = LsTunnelChooseTrackEnd;
                return;
            }

            boardTrackToBuildAt = boardTracks.First();
            currentCellTrack = boardTrackToBuildAt.Track;
            // Portals can only sit on one of the track's end grid points, not in its middle.
            if (!currentCellTrack.EndPointGridPoints.Contains(CurrentGridPoint))
            {
                buildingMessage = LsTunnelChooseTrackEnd;
                return;
            }

            if (FreeTunnelId() == null)
            {
                buildingMessage = LsTunnelLimitReached;
                return;
            }

            // Without an origin, any valid track end is a possible start.
            if (tunnelOrigin == null)
            {
                canBuild = true;
                buildingMessage = LsTunnelStartPossible;
                return;
            }
            
            if (tunnelOrigin.Equals(CurrentGridPoint))
            {
                buildingMessage = LsTunnelConnectionItself;
                return;
            }

            // TunnelConnector returns null when no legal path exists; in the editor a straight
            // two-point connector between the origin and the current cell is used instead.
            tunnelConnector =
                Board.BoardTunnel.TunnelConnector(tunnelOriginGridCell, GetGridCell()) ??
                (InEditor ? // editor can build "illegal tunnels"
                    new List<Board.Build.GridCell> {tunnelOriginGridCell, GetGridCell()}.Select(cell => cell.GetPoint()).ToList() : null);
            if (tunnelConnector == null)
            {
                buildingMessage = LsTunnelImpossible;
                return;
            }
            
            GameGrid.TunnelForConnectorDisplay.PortalsConnectorVisible = true;
            GameGrid.TunnelForConnectorDisplay.InitTunnel(tunnelConnector);
            
            canBuild = true;
            // The price scales with the connector's geometric length through TunnelItem.Price.
            amountToPay = GetBuildingItem().Price(Board.BoardTunnel.GeometricLength(tunnelConnector));
        }

        protected override void EvaluateAllocationState(out bool canBuild, out Utils.CachedLocalizedString buildingMessage)
        {
            canBuild = false;
            buildingMessage = null;
            // Both the track under the cursor and the origin's track must be Free; a null track
            // skips its own check.
            if ((currentCellTrack != null && currentCellTrack.AllocationState != Railroad.Node.State.Free) ||
                (tunnelOriginTrack != null &&
                 tunnelOriginTrack.AllocationState != Railroad.Node.State.Free))
            {
                buildingMessage = LsAllocationStateNotFree;
                canBuild = false;
                return;
            }

            canBuild = true;
        }

        public override Tuple<IBuildingItem, int> ItemsToBuy()
        {
            throw new NotImplementedException("Call AmountToPay instead");
        }

        public override Tuple<IBuildingItem, int> ItemsToRefund()
        {
            throw new NotImplementedException("Call AmountToPay instead");
        }

        /// <summary>
        /// Origin data survives this reset, so the origin stays chosen while the cursor moves to
        /// pick the other end.
        /// </summary>
        public new void OnCellExit()
        {
            base.OnCellExit();
            amountToPay = 0;
            currentCellTrack = null;
        }
        
        public override int? AmountToPay()
        {
            return amountToPay;
        }

        public override void Build()
        {
            if (!canBuild)
                return;
            if (tunnelOrigin == null)
            {
                StartTunnel();
            }
            else
            {
                BuildTunnel();
            }
        }

        public override bool OnSecondaryAction()
        {
            // Without an origin there is nothing to cancel, so the action is reported as
            // unhandled.
            if (tunnelOrigin == null)
                return false;

            // Clears the origin first, so highlights reflect a fresh start.
            OnClear();
            HighlightPossible();
            tunnelOrigin = null;
            return true;
        }

        public void OnBuildingFinish()
        {
            OnClear();
            base.OnBuildingFinish();
        }

        private void StartTunnel()
        {
            UnityEngine.Debug.LogFormat("Starting tunnel: {0}", GridPoint);
            SelectGridCell();
            tunnelOrigin = GridPoint;
            tunnelOriginGridCell = GetGridCell();
            tunnelOriginTrack = currentCellTrack;
        }

        private void BuildTunnel()
        {
            UnityEngine.Debug.LogFormat("Building tunnel: {0}", GridPoint);
            var tunnelEnd = GetGridCell();
            var tunnelId = FreeTunnelId();
            if (tunnelId == null)
                return;
            // Both end cells become tunnel portals tagged with the same free id before the tunnel
            // itself is created.
            new[] {tunnelOriginGridCell, tunnelEnd}.ForEach(endPoint => endPoint.Content = Board.Build.GridCell.ContentType.TunnelPortal);
            new[] {tunnelOriginGridCell, tunnelEnd}.ForEach(endPoint => endPoint.ContentId = tunnelId);
            var tracks = GameBoard.CreateTunnel((int) tunnelId, tunnelConnector);
            tracks.Active = true;
            tracks.EndPoints.ForEach(point => point.Active = true);

            tracks.BoardConnection.PaintBySpeed();
            if (DetailPanel != null)
                DetailPanel.ShowTunnel(tracks);

            // Both ends go through UpdateEndpoint, and then each endpoint's board node is
            // refreshed.
            UpdateEndpoint(tunnelOrigin.Value);
            UpdateEndpoint(GridPoint);

            tracks.EndPoints.ForEach(point => point.GetBoardNode().Refresh());
            tracks.BoardTunnel.PortalsConnectorVisible = true;

            // Clearing the origin and highlighting again returns the builder to its start step for
            // the next tunnel.
            tunnelOrigin = null;
            HighlightPossible();
            
            Game.Context.Ctx.Deps.EventManager.TriggerTunnelBuilt(tracks);
        }

        public override void OnClear()
        {
            if (tunnelOrigin == null)
                return;

            DeselectGridCellAt(tunnelOrigin.Value);
            tunnelOrigin = null;
            GameGrid.TunnelForConnectorDisplay.PortalsConnectorVisible = false;
            tunnelOriginTrack = null;
        }

        private int? FreeTunnelId()
        {
            // Returns the lowest id from 0 to EncodeTo minus EncodeFrom minus one that no existing
            // tunnel uses, or null when all are taken; for example, existing ids {0, 1, 3} give 2.
            var ids = new HashSet<int>(Game.Context.Ctx.Deps.NodeRepository.GetNodes().OfType<Railroad.Tunnel>().Select(t => t.TunnelId));
            if (Enumerable.Range(0, Railroad.Tunnel.EncodeTo - Railroad.Tunnel.EncodeFrom).All(number => ids.Contains(number)))
            {
                return null;
            }
            
            return Enumerable.Range(0, Railroad.Tunnel.EncodeTo - Railroad.Tunnel.EncodeFrom).First(number => !ids.Contains(number));
        }
    }
}
