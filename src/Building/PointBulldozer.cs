/*
 * Base for bulldozers that remove a single railroad point, adding point-specific refusals on top
 * of the inherited checks. OnCellEnter runs the base evaluation and, only if bulldozing is still
 * allowed, inspects the connections of the point shown at this cell. Mixed inventory origin, mixed
 * speeds (outside the editor with the economy off) and loop formation are checked in that order,
 * so the last failing check's message wins.
 */
using System.Linq;

namespace Game.Building
{
    public abstract class PointBulldozer<TBoardPoint, TBuildingItem> : AbstractBulldozer<TBoardPoint, TBuildingItem>
        where TBoardPoint : BoardPoint
        where TBuildingItem : IBuildingItem
    {
        protected Utils.CachedLocalizedString LsWouldFormLoop => Deps.LocalizationController.LsWouldFormLoop;
        protected Utils.CachedLocalizedString LsInventoryMismatch => Deps.LocalizationController.LsInventoryMismatch;
        protected Utils.CachedLocalizedString LsSpeedMismatch => Deps.LocalizationController.LsSpeedMismatch;

        protected bool shallDescend;

        protected override UnityEngine.Vector2 GridPoint => GetOwnPoint().GridPoint;

        public override void OnCellEnter()
        {
            base.OnCellEnter();

            if (!CanBulldoze())
                return;

            if (!ConnectsInventoryMatch())
            {
                canBulldoze = false;
                cantBulldozeMessage = LsInventoryMismatch;
            }

            if (!InEditor && !Game.Context.Ctx.Deps.GameControllers.Wallet.EconomyEnabled && !ConnectsSpeedMatch())
            {
                canBulldoze = false;
                cantBulldozeMessage = LsSpeedMismatch;
            }

            if (IsPointOverLoopTrack())
            {
                canBulldoze = false;
                cantBulldozeMessage = LsWouldFormLoop;
            }
        }

        public override bool ShallDescend()
        {
            return shallDescend;
        }

        private bool ConnectsInventoryMatch()
        {
            var point = (Railroad.Point)GetOwnBoardNode().GetNodeForVisualState();
            // Passes when every connection or no connection came from inventory; a point with no
            // connections passes both All calls.
            return point.Connections.All(c => c.BuiltFromInventory) || point.Connections.All(c => !c.BuiltFromInventory);
        }

        private bool ConnectsSpeedMatch()
        {
            var point = (Railroad.Point)GetOwnBoardNode().GetNodeForVisualState();
            // Passes when there is at most one distinct speed index: {2, 2} gives one and passes,
            // {1, 2} gives two and fails, and no connections give zero and pass.
            return point.Connections.Select(c => c.MaxSpeedIdx).Distinct().Count() < 2;
        }

        private bool IsPointOverLoopTrack()
        {
            var point = (Railroad.Point)GetOwnBoardNode().GetNodeForVisualState();
            if (point.Connections.Count == 0)
                return false;
            // Every connection starting and ending at this point's own grid position counts as a
            // loop.
            if (point.Connections.All(c =>
                    c.EndPointGridPoints[0] == GridPoint && c.EndPointGridPoints[1] == GridPoint))
                return true;
            // Exactly two connections whose far ends are the same switch also count as the loop
            // case.
            if (point.Connections.Count == 2 && point.Connections[0].OppositePoint(point) is Railroad.Switch &&
                point.Connections[0].OppositePoint(point) == point.Connections[1].OppositePoint(point))
                return true;
            return false;
        }
    }
}
