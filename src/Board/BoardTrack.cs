/*
 * Draws one railroad track on the board. InitTrack turns grid points into board positions, sets
 * the line and drops old colliders, and UpdatePlatform splits the line around a platform number
 * label for a numbered station track. Refresh recolors both lines and the label from the visual
 * state and moves mouse colliders in depth so highlighted tracks sit in front and inactive ones
 * behind. Refresh also creates the colliders when none exist. Update narrows or widens the
 * colliders each frame depending on the precision key, build mode or editor, and the
 * smallColliders flag lets each resize run only when the size actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Context;
using Game.Hud;
using Game.Railroad;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Board
{
    [SelectionBase]
    public class BoardTrack : BoardConnection
    {
        public static readonly Vector2 FocusExtends = new(70, 80);
        public BoardTrackLine BoardTrackLine;
        public BoardTrackLine BoardTrackLinePlatform;
        private Tweener highlightTween;
        public TrackCollider TrackCollider;
        public TextMeshPro PlatformText;
        public TitlePanel TagTitlePanel;
        /// <summary>
        /// True while the mouse colliders are at the narrow 25-unit height; CreateColliders resets
        /// it to false so the next SmallSizeColliders call resizes the new colliders.
        /// </summary>
        private bool smallColliders;
        public Railroad.Track Track;
        public float Length { get; private set; }
        public List<Vector3> TrackPoints;
        public override Tag Tag => TagTitlePanel;
        protected override bool CanBeSelectedForDetail => true;
        protected override Railroad.Connection Connection => Track;

        public override Node GetNodeForVisualState()
        {
            return Track;
        }

        protected override void Awake()
        {
            base.Awake();

            highlightTween =
                transform.DOPunchScale(new Vector3(.03f, .03f, .03f), .15f, 10).SetAutoKill(false).OnKill(() =>
                    highlightTween = null);
        }

        private void OnDestroy()
        {
            highlightTween?.Kill();
        }

        private void Update()
        {
            if (Ctx.Deps.InputController.PrecessionKeyPressed() || InBuildMode || InEditor)
                SmallSizeColliders();
            else
                DefaultSizeColliders();
        }

        public void InitTrack(List<Vector2> trackPoints)
        {
            transform.position = GameBoard.ScalePoint(trackPoints.First(), 0f);

            TrackPoints = trackPoints.Select(vector2 => GameBoard.ScalePoint(vector2, 0f)).ToList();
            // Polyline length for two or more points, else 0; GetPosition walks half of it to find
            // the track's midpoint.
            Length = TrackPoints.Count > 1 ? MathUtils.Length(TrackPoints) : 0;

            // Conflict links are cleared on reinit; Clear also removes this track from the other
            // tracks' lists.
            if (Track != null) Track.ConflictingTracks.Clear();
            var points = TrackPoints.ToArray();
            BoardTrackLine.SetPositions(points);
            PlatformText.gameObject.SetActive(false);

            ClearColliders();
        }

        public void UpdatePlatform()
        {
            var points = TrackPoints.ToArray();
            if (Track.Station != null && Track.StationNumber > 0)
            {
                PlatformText.gameObject.SetActive(true);
                PlatformText.SetText(Track.StationNumber.ToString());

                // Station tracks must have exactly two points, since points[1] is used below; with
                // more, the label is already shown and numbered when the exception is thrown.
                if (TrackPoints.Count > 2)
                    throw new InvalidOperationException("Station can be only on stright track with two points.");

                var position = GetPosition();
                PlatformText.transform.position = new Vector3(position.x, position.y);
                PlatformText.ForceMeshUpdate();
                var bounds = PlatformText.GetComponent<Renderer>().bounds;

                // The main line runs from the first point to 20 units left of the label and the
                // platform line from the second point to 20 units right, both at the first point's
                // height; a label centred at x 100 with extent 15 leaves a gap from 65 to 135.
                BoardTrackLine.SetPositions(new[]
                {
                    points[0],
                    new Vector3(bounds.center.x - bounds.extents.x - 20f, points[0].y, points[0].z)
                });
                BoardTrackLinePlatform.SetPositions(new[]
                {
                    points[1],
                    new Vector3(bounds.center.x + bounds.extents.x + 20f, points[0].y, points[0].z)
                });
            }
        }

        public override void Refresh()
        {
            base.Refresh();

            if (TagTitlePanel.gameObject.activeInHierarchy)
            {
                var position = GetPosition();
                TagTitlePanel.transform.position = new Vector3(position.x, position.y + 48f);
            }

            // Highlighted and selected states bring colliders forward to z -5, but only in the
            // editor or when no semaphore is selected for route preview; otherwise their depth is
            // left unchanged.
            switch (State)
            {
                case VisualState.HighlightedForWaiting:
                case VisualState.HighlightedForSelection:
                case VisualState.HighlightedForSignal:
                case VisualState.HighlightedForStop:
                case VisualState.HighlightedForHelp:
                case VisualState.Selected:
                case VisualState.SelectedForSignal:
                    if (InEditor || !Ctx.Deps.GameControllers.ManualRoutingController.SemaphoreSelectedForRoutePreview)
                        SetColliderElevation(5f);
                    break;
                default:
                    if (Track.Active)
                        SetColliderElevation(0f);
                    else
                        // ghost layer is in the background
                        SetColliderElevation(-0.1f);

                    break;
            }

            // The color is compared before SetColor below, so the punch and blink play only when
            // the color changes while in one of these states.
            if (BoardTrackLine.LineRenderer.startColor != CurrentColor &&
                State is VisualState.HighlightedForPoints or VisualState.HighlightedForSelection or VisualState.Selected)
                HighlightedAnimation();
            BoardTrackLine.SetColor(CurrentColor);
            BoardTrackLinePlatform.SetColor(CurrentColor);

            if (Track != null && Track.Station != null && Track.StationNumber > 0)
            {
                Color platformColor;
                if (State == VisualState.HighlightedForBuy)
                    platformColor = Colors.HighlightedColor;
                else if (State == VisualState.PossibleToBuy)
                    platformColor = Colors.PossibleBuildColor;
                else if (Track.Active && State != VisualState.Hidden)
                    platformColor = Colors.DefaultColor;
                else
                    platformColor = Colors.NonActiveColor;

                PlatformText.color = platformColor;
            }

            // Runs on every refresh but returns at once when colliders exist or the track has
            // fewer than two points.
            CreateColliders();
        }

        public void HighlightedAnimation()
        {
            highlightTween.Restart();
            BoardTrackLine.Blink();
            if (Track != null && Track.Station != null) BoardTrackLinePlatform.Blink();
        }

        private void CreateColliders()
        {
            if (TrackCollider.MouseColliders.Count > 0 || TrackPoints.Count <= 1) return;

            TrackCollider.CreateColliders(this);
            smallColliders = false;
        }

        private void SetColliderElevation(float f)
        {
            foreach (var mouseCollider in TrackCollider.MouseColliders)
            {
                var transform = mouseCollider.transform;
                var position = transform.position;
                position.z = -f;
                transform.position = position;
            }
        }

        public override Vector3 GetPosition()
        {
            // Takes the last point of the overlay over the first half of the length; for a
            // 200-unit track that is the point 100 units along the path, not the straight-line
            // centre.
            return Overlay(0, Length / 2).Last();
        }

        public override void Clear()
        {
            ClearColliders();

            if (Track != null)
            {
                // Each conflicting track drops its link back to this one before this track's own
                // list is cleared, so the link is removed on both sides.
                foreach (var track in Track.ConflictingTracks) track.ConflictingTracks.Remove(Track);
                Track.ConflictingTracks.Clear();
            }

            base.Clear();
        }

        public void ClearColliders()
        {
            TrackCollider.ClearColliders();
            // DestroyImmediate removes the collider objects at once, so the list can be cleared
            // and rebuilt within the same frame.
            foreach (var collider2D in TrackCollider.MouseColliders)
                DestroyImmediate(collider2D.gameObject);
            TrackCollider.MouseColliders.Clear();
        }

        public override Bounds GetBounds()
        {
            var bounds = BoardTrackLine.GetBounds();
            var result = new Bounds(bounds.center, bounds.size);

            // For a numbered station, the bounds also cover the platform line beyond the label.
            if (Track != null && Track.Station != null && Track.StationNumber > 0)
                result.Encapsulate(BoardTrackLinePlatform.GetBounds());
            return result;
        }

        private List<Vector3> Overlay(float offset, float length)
        {
            return Overlay(TrackPoints, offset, length);
        }

        public Vector2 MiddleGridPoint()
        {
            // Straight-line midpoint of the first and last grid points, ignoring any bends; (0,0)
            // and (4,2) give (2,1).
            return Vector2.Lerp(Track.GridTrackPoints.First(), Track.GridTrackPoints.Last(), 0.5f);
        }

        public void SmallSizeColliders()
        {
            if (smallColliders) return;
            smallColliders = true;
            foreach (var collider in TrackCollider.MouseColliders)
                collider.size = new Vector2(collider.size.x, 25f);
        }

        public void DefaultSizeColliders()
        {
            if (!smallColliders) return;
            smallColliders = false;

            foreach (var collider in TrackCollider.MouseColliders)
                collider.size = new Vector2(collider.size.x, 96f);
        }

        public override Vector2 GetGridPoint()
        {
            return Vector2.Lerp(Track.GridTrackPoints.First(), Track.GridTrackPoints.Last(), 0.5f);
        }

        public int GetGridTracksCount()
        {
            if (Track.GridTrackPoints.Count <= 1) return 0;

            var p1 = Track.GridTrackPoints.First();
            var result = 0;
            foreach (var p2 in Track.GridTrackPoints.Skip(1))
            {
                var delta = p2 - p1;
                // Each segment counts its y difference when x does not change, else its x
                // difference, doubled; (0,0) to (3,0) to (3,2) gives 3*2 + 2*2 = 10, and a
                // diagonal (0,0) to (2,2) counts only x, giving 4.
                var d = (int)Math.Abs(Math.Abs(delta.x - 0) < float.Epsilon ? delta.y : delta.x);
                result += d * 2;
                p1 = p2;
            }

            return result;
        }

        public override void BuildModeOn()
        {
            base.BuildModeOn();

            SmallSizeColliders();
        }

        public override void BuildModeOff()
        {
            base.BuildModeOff();

            DefaultSizeColliders();
        }
    }
}
