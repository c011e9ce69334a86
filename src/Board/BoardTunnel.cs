/*
 * Shows a tunnel on the board as a dotted connector between its portals, with a tag that reports
 * how many trains are inside. Tag returns a wrapper that forwards each call to the tags of all the
 * tunnel's portals. Refresh also refreshes every portal and sets the tunnel's z from its visual
 * and allocation state. The static TunnelConnector finds a bend-point path between two grid cells
 * by searching from each end and keeping the shorter result.
 */
using System.Collections.Generic;
using System.Linq;

using Game.Board;
using Game.Board.Build;
using Game.Context;
using Game.Hud;

using UnityEngine;
using UnityEngine.EventSystems;

using Utils;

using Direction = Game.Board.Build.GridDirection;

namespace Game.Board
{
    public class BoardTunnel : BoardConnection
    {
        public DottedLineRenderer PortalsConnector;

        /// <summary>
        /// Fans a single Tag call out to the tag of each portal, so the tunnel needs no tag object
        /// of its own.
        /// </summary>
        private class TwoTags : Hud.Tag
        {
            private readonly Railroad.Tunnel tunnel;

            public TwoTags(Railroad.Tunnel tunnel)
            {
                this.tunnel = tunnel;
            }

            public void Show()
            {
                DoForTunnelPortalsTags(tag => tag.Show());
            }

            public void SetText(string standardLabel, string onHoverLabel = null)
            {
                DoForTunnelPortalsTags(tag => tag.SetText(standardLabel, onHoverLabel));
            }

            public void Hide()
            {
                DoForTunnelPortalsTags(tag => tag.Hide());
            }

            public void OnPointerEnter()
            {
                DoForTunnelPortalsTags(tag => tag.OnPointerEnter());
            }

            public void OnPointerExit()
            {
                DoForTunnelPortalsTags(tag => tag.OnPointerExit());
            }

            private void DoForTunnelPortalsTags(System.Action<Hud.Tag> func)
            {
                foreach (Railroad.TunnelPortal tunnelPortal in tunnel.TunnelPortals)
                {
                    func(tunnelPortal.BoardTunnelPortal.Tag);
                }
            }
        }

        public Railroad.Tunnel Tunnel { get; set; }

        public Vector2[] GridPoints { get; set; }

        List<Vector3> trackPoints;

        Game.Train.Train lastSelectedTrain;

        protected override Railroad.Connection Connection => Tunnel;

        public void InitTunnel(List<Vector2> bendPoints)
        {
            // Bend points are stored as grid coordinates. The connector points are scaled with
            // 0.15, and the root is placed at the first bend point scaled with 0.0.
            this.GridPoints = bendPoints.ToArray<Vector2>();

            Vector3[] tunnelControlPoints = GridPoints.Select(vector2 => GameBoard.ScalePoint(vector2, 0.15f)).ToArray<Vector3>();

            PortalsConnector.UpdatePositions(tunnelControlPoints);

            transform.localPosition = GameBoard.ScalePoint(GridPoints[0], 0.0f);
        }

        public override Railroad.Node GetNodeForVisualState()
        {
            return Tunnel;
        }

        public override void Refresh()
        {
            if (Tunnel == null)
            {
                return;
            }

            // In buy and speed states the tag is left as it is; in any other state it shows the
            // number of trains inside, or it is hidden when there are none.
            if (State != VisualState.HighlightedForBuy && State != VisualState.PossibleToBuy && State != VisualState.BySpeed && State != VisualState.HighlightedBySpeed)
            {
                if (Tunnel.Trains.Count > 0)
                {
                    Tag.Show();
                    Tag.SetText(Tunnel.Trains.Count.ToString(), null);
                }
                else
                {
                    Tag.Hide();
                }
            }

            foreach (Railroad.TunnelPortal portal in Tunnel.TunnelPortals)
            {
                portal.BoardTunnelPortal.Refresh();
            }

            // Speed states give a z of -0.1. Buy and route-destination states, and allocated,
            // occupied or shunting tunnels, give -0.05. An inactive tunnel goes to 0.1, and
            // anything else sits at 0.
            switch (State)
            {
                case VisualState.BySpeed:
                case VisualState.AllowedBySpeed:
                case VisualState.DisallowedBySpeed:
                case VisualState.HighlightedBySpeed:
                    SetElevation(0.1f);
                    break;
                case VisualState.PossibleToBuy:
                case VisualState.PossibleRouteDestination:

                    SetElevation(0.05f);
                    break;
                default:
                    if (Tunnel.AllocationState == Railroad.Node.State.Allocated ||
                        Tunnel.AllocationState == Railroad.Node.State.Occupied |
                        Tunnel.AllocationState == Railroad.Node.State.Shunting)
                        SetElevation(0.05f);
                        
                    else if (!Tunnel.Active)
                    {
                        SetElevation(-0.1f);
                    }
                    else
                        SetElevation(0f);
                    break;
            }
        }

        public override Vector2 GetGridPoint()
        {
           // Uses the first portal's grid point; First throws if the tunnel has no portals.
           return Tunnel.TunnelPortals.First().GridPoint;
        }

        /// <summary>
        /// A new wrapper is built on each access; it keeps no state, so every call still reaches
        /// the same portal tags.
        /// </summary>
        public override Hud.Tag Tag => new TwoTags(Tunnel);

        public bool PortalsConnectorVisible
        {
            set
            {
                PortalsConnector.gameObject.SetActive(value);
            }
        }

        public override Vector3 GetPosition() => transform.position;

        public override void OnPointerEnter(PointerEventData eventData)
        {
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
        }

        private void SetElevation(float elevation)
        {
            Vector3 p = transform.position;
            // The elevation is negated, so an elevation of 0.1 gives z = -0.1; x and y are kept.
            p.z = -elevation;
            transform.localPosition = p;
        }

        public override void Clear()
        {
            Destroy(PortalsConnector.gameObject);
            Destroy(gameObject);
        }

        public override Bounds GetBounds()
        {
            return new Bounds();
        }

        public static List<Vector2> TunnelConnector(GridCell origin, GridCell destination)
        {
            // Both directions are searched, because each search leaves only by the start cell's
            // single track direction; either search may return null.
            List<Vector2> frontConnector = DirectionalTunnelConnector(origin, destination);
            List<Vector2> reverseConnector = DirectionalTunnelConnector(destination, origin);

            if (reverseConnector == null)
                return frontConnector;
            if (frontConnector == null)
                return reverseConnector;

            // When both paths exist, the shorter scaled length wins, and ties go to the reverse
            // path.
            return GeometricLength(frontConnector) < GeometricLength(reverseConnector)
                ? frontConnector
                : reverseConnector;
        }

        private static List<Vector2> DirectionalTunnelConnector(GridCell origin, GridCell destination)
        {
            // Single requires each end cell to have exactly one track direction and throws
            // otherwise.
            List<Direction> destinationDirections = destination.TrackDirections();
            Direction toDirection = destinationDirections.Single();

            List<Vector2> result = null;
            // The search leaves the origin opposite its track direction and accepts the
            // destination only when it is entered in the destination's own track direction.
            Direction originInitialDirection = origin.TrackDirections().Single().Opposite();
            Ctx.Deps.GameGrid.SearchConnector(origin, originInitialDirection,
                visitedCell => visitedCell.GridCell.Equals(destination)
                               && visitedCell.VisitDirection.Equals(toDirection),
                (visitedCell, originVisitedCell) =>
                {
                    // Walks VisitedFrom back from the destination, adding a point only where the
                    // visit direction changes, so a straight run gives one point. The origin's
                    // point closes the list, which therefore runs from destination to origin.
                    result = new List<Vector2>();
                    Direction lastVisitDirection = null;
                    GameGrid.DirectionalVisitedCell step = visitedCell;
                    while (!step.Equals(originVisitedCell))
                    {
                        if (!step.VisitDirection.Equals(lastVisitDirection))
                        {
                            // new tunnel bend point
                            result.Add(step.GridCell.GetPoint());
                        }
                        lastVisitDirection = step.VisitDirection;
                        step = (GameGrid.DirectionalVisitedCell) step.VisitedFrom;
                    }
                    result.Add(originVisitedCell.GridCell.GetPoint());
                    return true;
                }
            );
            return result;
        }

        public static int GeometricLength(IEnumerable<Vector2> gridPoints)
        {
            // The polyline length of the scaled points, passed through MathUtils.Ceiling with 10,
            // gives the integer used to compare paths.
            return MathUtils.Ceiling(MathUtils.Length(gridPoints.Select(point => GameBoard.ScalePoint(point, 0f))
                .ToArray<Vector3>()), 10);
        }
    }
}
