/*
 * Bulldozer for tunnel portals that removes the whole tunnel along with its portals and refunds it
 * in currency. On top of the point checks, it refuses when any track or tunnel connected to the
 * portal is in use.
 */
using System;
using System.Linq;

namespace Game.Building.Tunnel
{
    public class TunnelBulldozer : PointBulldozer<Board.BoardTunnelPortal, TunnelItem>
    {
        public override void BulldozeWithoutChecks()
        {
            RemoveConnectionWithEntryPoints<Railroad.Tunnel, Railroad.TunnelPortal>(cell => cell.GetBoardTunnelPortal().TunnelPortal,
                tunnel => Game.Context.Ctx.Deps.GameBoard.RemoveTunnel(tunnel),
                tunnelPortal => Game.Context.Ctx.Deps.GameBoard.RemoveTunnelPortal(tunnelPortal));
        }

        public override void OnCellEnter()
        {
            base.OnCellEnter();

            if (!(GetOwnBoardNode().GetNodeForVisualState() is Railroad.Point p))
                return;

            // Plain connections must be Free. For a tunnel, each connection at each of its end
            // points must be unoccupied, or carry a train not heading to that end point while
            // having no dead ends. A failure here replaces any earlier message.
            if (p.Connections.All(c =>
                    c is Railroad.Tunnel t
                        ? t.EndPoints.All(endpoint => endpoint.Connections.All(con =>
                            con.AllocationState != Railroad.Node.State.Occupied ||
                            con.Trains.Any(
                                train => train.HeadsTowards != endpoint && con.DeadEnds.Count() == 0)))
                        : c.AllocationState == Railroad.Node.State.Free)
            ) return;

            canBulldoze = false;
            cantBulldozeMessage = LsConnectedTracksNotFree;
        }

        public override Tuple<IBuildingItem, int> ItemsToRefund()
        {
            throw new NotImplementedException("Call AmountToRefund for Tunnels");
        }

        public override int? AmountToRefund()
        {
            // The refund is the tunnel's price for its length plus the downgrade reward to speed
            // index 0; with no tunnel at this portal it is 0.
            var tunnel = (GetOwnBoardNode().GetNodeForVisualState() as Railroad.TunnelPortal)?.Connections?.OfType<Railroad.Tunnel>().SingleOrDefault();
            if (tunnel == null)
            {
                return 0;
            }
            return GetBuildingItem().Price(tunnel.Length) + CurrencyWallet.ConnectionDowngradeReward(tunnel, 0);
        }
    }
}
