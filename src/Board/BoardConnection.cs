/*
 * Base behaviour for board objects that stand for railroad connections. Subclasses supply the
 * underlying Connection, an optional Tag label and a grid point, and this class turns pointer and
 * build-mode events into visual-state changes. In build mode an active connection is painted by
 * its speed colour. Hovering it moves it to a highlighted state and shows upgrade and downgrade
 * prices from the wallet, and leaving it returns it to speed paint and hides the tag. While a
 * route is being chosen, hovering a destination preselects it with the routing controller, and
 * leaving clears that. Overlay is a static helper that cuts a stretch out of a polyline.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Hud;
using Game.Railroad;
using Utils;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using Track = Game.Railroad.Track;

/*
    An abstract class for all board railroad nodes that are connections
*/

namespace Game.Board
{
    public abstract class BoardConnection : BoardNode
    {
        protected abstract Connection Connection { get; }

        public virtual Tag Tag => null;

        public abstract Vector2 GetGridPoint();

        public override Color GetBySpeedColor()
        {
            // The colour is chosen by the connection's speed index; an index outside SpeedColors
            // throws.
            return Colors.SpeedColors[Connection.MaxSpeedIdx];
        }

        public void HighlightBySpeed()
        {
            State = VisualState.HighlightedBySpeed;
            Refresh();
        }

        /// <summary>
        /// Connections are never selectable.
        /// </summary>
        protected override bool CanBeSelected => false;

        public override void Deselect()
        {
            if (Tag != null)
            {
                Tag.Hide();
            }

            base.Deselect();
        }
        
        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            if (Tag != null)
            {
                Tag.OnPointerEnter();
            }

            // Hovering in BySpeed shows prices and switches to HighlightedBySpeed, which the exit
            // handler below turns back.
            switch (State)
            {
                case VisualState.BySpeed:
                    DisplayPossibleUpgrade();
                    HighlightBySpeed();
                    break;

                case VisualState.HighlightedForRouteDestination:
                    Ctx.Deps.GameControllers.RoutingController.ConnectionPreselectedForRoute(Connection);
                    break;
            }
        }
        
        public override void OnPointerExit(PointerEventData eventData)
        {
            switch (State)
            {
                // Preselection is only set for a destination, but leaving clears it for an origin
                // as well.
                case VisualState.HighlightedForRouteDestination:
                case VisualState.HighlightedForRouteOrigin:
                    Ctx.Deps.GameControllers.RoutingController.ConnectionPreselectedForRoute(null);
                    break;
            }

            base.OnPointerExit(eventData);
            if (Tag != null)
            {
                Tag.OnPointerExit();
            }

            switch (State)
            {
                case VisualState.BySpeed:
                    if (Tag != null)
                    {
                        Tag.Hide();
                    }

                    break;

                // Returns the hovered connection to plain speed paint and hides the price tag.
                case VisualState.HighlightedBySpeed:
                    PaintBySpeed();
                    if (Tag != null)
                    {
                        Tag.Hide();
                    }

                    break;
            }
        }

        public virtual void PaintBySpeed()
        {
            State = VisualState.BySpeed;
            Refresh();
        }

        public void DisplayBuyingPossible(string standardLabel, string onHoverLabel)
        {
            if (Tag != null)
            {
                Tag.Show();
                Tag.SetText(standardLabel, onHoverLabel);
            }

            PossibleToBuy();
        }

        public override void PossibleToBuy()
        {
            State = VisualState.PossibleToBuy;
            base.PossibleToBuy();
        }

        public void DisplayPossibleUpgrade()
        {
            // Without game controllers there is no wallet to price from, so the tag is hidden.
            if (GameControllers != null)
            {
                if (Tag != null)
                {
                    Tag.Show();
                    // The cost is negated so it shows as a deduction. The tag reads "cost /
                    // reward", with "x" on a side that is not available.
                    string upgradeCost = Connection.Upgradable
                        ? FormattingUtils.FormatBalanceChange(
                            -GameControllers.Wallet.ConnectionUpgradeCost(Connection)
                        )
                        : "x";

                    // A downgrade reward exists only above the lowest speed index, 0.
                    string downgradeReward = Connection.MaxSpeedIdx > 0
                        ? FormattingUtils.FormatBalanceChange(GameControllers.Wallet.ConnectionDowngradeReward(Connection))
                        : "x";

                    Tag.SetText(upgradeCost + " / " + downgradeReward);
                }
            }
            else
            {
                if (Tag != null)
                {
                    Tag.Hide();
                }
            }
        }

        /**
        * Returns a subset of the given polyline that is strictly limited by given offset & length.
        * offset = length of the original polyline to skip;
        * length = length of the subset polyline.
        */
        public static List<Vector3> Overlay(List<Vector3> points, float offset, float length)
        {
            // Working copies: _offset counts down the distance still to skip, and _length the
            // distance still to take.
            float _offset = offset;
            float _length = length;

            if (points == null)
            {
                return null;
            }
            
            List<Vector3> subset = new List<Vector3>();
            bool inSub = false;
            // With fewer than two points the loop does not run and an empty list is returned. If
            // the offset is past the end the list is also empty, and if the length runs past the
            // end the subset stops at the last point.
            for (int i = 1; i < points.Count; i++)
            {
                Vector3 prevPoint = points[i - 1];
                Vector3 thisPoint = points[i];
                float segLength = (thisPoint - prevPoint).magnitude;

                // sub-polyline hasn't started yet
                if (!inSub)
                {
                    // start here
                    if (_offset == segLength)
                    {
                        subset.Add(thisPoint);
                        inSub = true;
                    }

                    // start somewhere in middle
                    if (_offset < segLength)
                    {
                        // Starts partway along the segment. The segment is then shortened to the
                        // part after the start, so the length checks below measure from the start
                        // point.
                        Vector3 startPoint = Vector3.MoveTowards(prevPoint, thisPoint, _offset);
                        subset.Add(startPoint);
                        inSub = true;
                        prevPoint = startPoint;
                        segLength = (thisPoint - prevPoint).magnitude;
                    }

                    // Once the subset has started, _offset is no longer read.
                    _offset -= segLength; // subtract the length of unused segment
                }

                // start adding points
                if (inSub)
                {
                    // ending here
                    if (_length == segLength)
                    {
                        subset.Add(thisPoint);
                        break;
                    }

                    // ending somewhere in middle
                    if (_length < segLength)
                    {
                        // Example: points (0,0), (10,0), (20,0) with offset 5 and length 10. Start
                        // at (5,0), add (10,0) with 5 left, then end at (15,0) here.
                        Vector3 endPoint = Vector3.MoveTowards(prevPoint, thisPoint, _length);
                        subset.Add(endPoint);
                        break;
                    }

                    // not ending yet

                    subset.Add(thisPoint);
                    _length -= segLength;
                }
            }

            // Every point is lifted by TrainMetrics.Elevator.
            subset = subset.Select(vector3 => vector3 + TrainMetrics.Elevator).ToList();

            return subset;
        }

        public override void BuildModeOn()
        {
            base.BuildModeOn();

            // Missing or inactive connections are left unpainted in build mode.
            if (Connection == null || Connection.Active == false)
            {
                return;
            }

            PaintBySpeed();
        }

        public override void BuildModeOff()
        {
            base.BuildModeOff();
            // Leaving build mode deselects, which also hides the tag.
            Deselect();
        }
    }
}
