/*
 * Shows a railroad switch or crossing on the game board as a clickable circle and a short track
 * line joining the ends of its two connected tracks. UpdateConnections builds that line from the
 * tracks at Switch.Connected[0] and [1]. Refresh then colors the line, or hides it and shows a
 * rotated crossing cover, but only once both end pieces were found. Primary and secondary clicks
 * step the switch connection forward or backward, play a click or locked sound, and have the
 * manual routing controller refresh semaphore allocation. Update resizes the hit box and toggles
 * the circle each frame, and hover tweens built in Awake are replayed by the pointer handlers.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Game.Context;
using Game.Hud;
using Game.Railroad;
using UnityEngine;
using UnityEngine.EventSystems;
using static Utils.GameObjectExtensions;

namespace Game.Board
{
    [SelectionBase]
    public class BoardSwitch : BoardPoint
    {
        /// <summary>
        /// Local-space end pieces of the line along Connected[0] and Connected[1]. They stay empty
        /// until UpdateConnections finds the switch point on both tracks, and Refresh skips line
        /// and cover handling while either is empty.
        /// </summary>
        private List<Vector3> pointsConnected0 = new();
        private List<Vector3> pointsConnected1 = new();
        public BoardTrackLine BoardTrackLine;
        private Color circleColor;
        public SpriteRenderer Circle;
        public BoxCollider2D Collider;
        private Tweener colorTween;

        public SpriteRenderer CrossingCover;
        private Tweener hoverTween;

        public Railroad.Switch Switch;
        public EventReference SwitchClick;
        public Vector3 ScaledPoint;

        public Vector2 Point => Switch.GridPoint;

        protected override bool CanBeSelectedForDetail => true;

        protected override void Awake()
        {
            base.Awake();

            circleColor = Circle.color;
            // Both tweens are created once with auto-kill off so the pointer handlers can Restart
            // and Rewind them repeatedly; OnKill nulls the field so OnDestroy skips a tween that
            // is already gone.
            colorTween = Circle.DOColor(Color.black, .1f).SetAutoKill(false).OnKill(() => colorTween = null);
            hoverTween = Circle.transform.DOPunchScale(new Vector3(.09f, .09f, .09f), .1f, 10).SetAutoKill(false)
                .OnKill(() => hoverTween = null);
        }

        private void OnDestroy()
        {
            colorTween?.Kill();
            hoverTween?.Kill();
        }

        private void Update()
        {
            // Precision mode shrinks the hit box from 96 to 48 units and hides the circle;
            // otherwise the circle shows only for a plain switch that is not highlighted for a
            // route through.
            if (IsPrecisionRequired)
            {
                SmallSizeColliders();

                Circle.gameObject.SetActiveWithCheck(false);
            }
            else
            {
                DefaultSizeColliders();

                Circle.gameObject.SetActiveWithCheck(
                    !Switch.Crossing && State != VisualState.HighlightedForRouteThrough);
            }
        }

        public void OnPrimaryAction()
        {
            if (InBuildMode || Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Buying) return;

            // Captured before any change so the NodeClicked event at the end receives the state
            // the switch had before this click.
            var oldAllocationState = Switch.AllocationState;

            // With the secondary modifier held, the click only opens the detail panel and changes
            // nothing else.
            if (Ctx.Deps.InputController.SecondaryModifKeyPressed())
            {
                Ctx.Deps.DetailPanel.ShowSwitch(Switch);
                return;
            }

            // Crossings are never switched but still play the normal click; a switch whose forward
            // change returns false shows the localized Locked text at its grid point and plays the
            // locked sound instead.
            if (!Switch.Crossing && !Switch.ChangeConnectionForward())
            {
                ScrollText.ShowText(ScrollTextPrefab, Ctx.Deps.LocalizationController.Locked, Point,
                    ScrollText.Type.Default);
                RuntimeManager.PlayOneShot(LockedClick, transform.position);
            }
            else
            {
                RuntimeManager.PlayOneShot(SwitchClick, transform.position);
            }

            // Runs after both locked and successful clicks, so semaphore allocation is recomputed
            // on every primary action that gets past the early returns.
            Ctx.Deps.GameControllers.ManualRoutingController.RefreshSemaphoreAllocation();

            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.NodeClicked, Switch, oldAllocationState);
        }

        public void OnSecondaryAction()
        {
            if (Switch.Crossing || InBuildMode ||
                Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Buying) return;

            // An allocated switch is released to Free when at least one connected node is free,
            // before the backward change is tried; unlike OnPrimaryAction, no NodeClicked event is
            // raised.
            if (Switch.AllocationState == Railroad.Node.State.Allocated &&
                Switch.Connected.Any(connection => connection.AllocationState == Railroad.Node.State.Free))
                Switch.AllocationState = Railroad.Node.State.Free;

            if (!Switch.ChangeConnectionBackward())
            {
                ScrollText.ShowText(ScrollTextPrefab, Ctx.Deps.LocalizationController.Locked, Point,
                    ScrollText.Type.Default);
                RuntimeManager.PlayOneShot(LockedClick, transform.position);
            }
            else
            {
                RuntimeManager.PlayOneShot(SwitchClick, transform.position);
            }
            Ctx.Deps.GameControllers.ManualRoutingController.RefreshSemaphoreAllocation();
        }

        public override Railroad.Node GetNodeForVisualState()
        {
            return Switch;
        }

        private void SetTrackLinesVisibility(bool visible)
        {
            BoardTrackLine.gameObject.SetActiveWithCheck(visible);
        }

        public void InitSwitch(Vector2 point)
        {
            // GetPosition returns ScaledPoint, so it must stay equal to the local position set
            // here.
            ScaledPoint = GameBoard.ScalePoint(point, 1.3f);
            transform.localPosition = ScaledPoint;
        }

        public void Show()
        {
            Deselect();
        }

        public override void Hide()
        {
            SetTrackLinesVisibility(false);

            base.Hide();
        }

        public void SmallSizeColliders()
        {
            Vector3 size = Collider.size;
            Collider.size = new Vector3(48, 48, size.z);
        }

        public void DefaultSizeColliders()
        {
            Vector3 size = Collider.size;
            Collider.size = new Vector3(96, 96, size.z);
        }

        public override void Deselect()
        {
            SetTrackLinesVisibility(true);

            base.Deselect();
        }

        public override void Refresh()
        {
            base.Refresh();

            if (pointsConnected0.Count == 0 || pointsConnected1.Count == 0) return;

            if (Switch.Crossing)
            {
                BoardTrackLine.gameObject.SetActiveWithCheck(false);

                CrossingCover.gameObject.SetActiveWithCheck(true);

                // The cover turns 45 degrees when the first connection's azimuth from the switch
                // is diagonal, for example 135 % 90 == 45; for 90 or 180 the remainder is 0 and
                // the cover stays unrotated.
                var rot = Switch.Connections.First().AzimuthFrom(Switch) % 90 == 45;
                CrossingCover.transform.rotation = Quaternion.Euler(new Vector3(0, 0, rot ? 45 : 0));

                // While highlighted for selection outside precision mode, the crossing's line and
                // cover keep their previous colors.
                if (State != VisualState.HighlightedForSelection || IsPrecisionRequired)
                {
                    BoardTrackLine.SetColor(CurrentColor);
                    CrossingCover.color = CurrentColor;
                }
            }
            else
            {
                CrossingCover.gameObject.SetActiveWithCheck(false);

                BoardTrackLine.gameObject.SetActiveWithCheck(State != VisualState.HighlightedForRouteThrough &&
                                                             !IsPrecisionRequired);
                BoardTrackLine.SetColor(CurrentColor);
            }
        }

        public void UpdateConnections()
        {
            pointsConnected0 = AddSegment(Switch.Connected[0]);
            pointsConnected1 = AddSegment(Switch.Connected[1]);

            if (pointsConnected0.Count == 0 || pointsConnected1.Count == 0) return;

            // Single throws unless the two pieces share exactly one point, the switch's track
            // point. After reversing, the first piece ends and the second starts there, so [p3a,
            // p1] and [p1, p3b] join as [p3a, p1, p3b] with the shared point kept once.
            var match = pointsConnected0.Intersect(pointsConnected1).Single();
            if (pointsConnected0.Last() != match) pointsConnected0.Reverse();
            if (pointsConnected1.First() != match) pointsConnected1.Reverse();

            var pointsConnected = new List<Vector3>();
            pointsConnected.AddRange(pointsConnected0);
            pointsConnected.AddRange(pointsConnected1.GetRange(1, pointsConnected1.Count - 1));

            BoardTrackLine.SetPositions(pointsConnected.ToArray());
        }

        public override Vector3 GetPosition()
        {
            return ScaledPoint;
        }

        public override Bounds GetBounds()
        {
            return Circle.bounds;
        }

        public override void BuildModeOn()
        {
            base.BuildModeOn();

            Collider.enabled = true;
            BoardTrackLine.gameObject.SetActive(true);

            Hide();
        }

        public override void BuildModeOff()
        {
            base.BuildModeOff();

            Show();
        }

        private List<Vector3> AddSegment(Railroad.Node connectionNode)
        {
            var result = new List<Vector3>();
            if (connectionNode != null)
                if (connectionNode.GetBoardNode() is BoardTrack boardTrack)
                {
                    // A connected track whose grid points lack this switch's point logs a warning
                    // and yields an empty list, which blocks the line from being built.
                    var index = boardTrack.Track.GridTrackPoints.IndexOf(Point);
                    if (index == -1)
                    {
                        Debug.LogWarning("Cannot find switch point on the connected track");
                        return result;
                    }

                    var currentPosition = transform.position;
                    var p1 = boardTrack.TrackPoints[index] - currentPosition;
                    // The neighbour is the next point when the switch is at index 0 and the
                    // previous one otherwise; p3 is p1 moved at most 40 units toward it, so each
                    // piece is at most 40 units long.
                    var p2 = boardTrack.TrackPoints[index == 0 ? index + 1 : index - 1] - currentPosition;
                    var p3 = Vector3.MoveTowards(p1, p2, 40);

                    // The pair keeps the track's own direction, switch point first at index 0 and
                    // last otherwise; UpdateConnections reorders the pieces anyway.
                    if (index == 0)
                    {
                        result.Add(p1);
                        result.Add(p3);
                    }
                    else
                    {
                        result.Add(p3);
                        result.Add(p1);
                    }
                }

            return result;
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            colorTween.Restart();
            hoverTween.Restart();
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            // DOComplete finishes any tween still running on the circle before the color tween is
            // rewound to its starting color.
            Circle.DOComplete();
            colorTween.Rewind();
        }
    }
}
