/*
 * Models a track as a polyline of grid points between two end nodes, optionally paired with a
 * board track that it links back to itself. Length comes from the board track when one exists and
 * otherwise from the polyline. Entry checks cover this track and every track in ConflictingTracks.
 * Adding or removing a train keeps a Shunting object in step with the allocation state. Assigning
 * a station locks the track, its exit semaphores and its sinks, and Activate and Deactivate switch
 * those endpoints and the station sign together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using FMODUnity;
using Game.Board;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.Railroad
{
    public class Track : PlatformConnection
    {
        public List<Vector2> GridTrackPoints { get; private set; }

        public BoardTrack BoardTrack;

        /// <summary>
        /// Order follows the polyline: first grid point, then last.
        /// </summary>
        public override Vector2[] EndPointGridPoints => new Vector2[] {GridTrackPoints.First(), GridTrackPoints.Last()};

        public override BoardConnection BoardConnection => BoardTrack;

        public override float Length
        {
            get
            {
                // Without a board track, segment lengths are summed; for points (0,0),(3,0),(3,4)
                // the pairs give 3 + 4 = 7.
                if (BoardTrack == null)
                {
                    return GridTrackPoints.Zip(GridTrackPoints.Skip(1), (a, b) => (a-b).magnitude).Sum();
                }
                return BoardTrack.Length;
            }
        }

        public Shunting Shunting { get; private set; }

        /// <summary>
        /// Tracks that must also be enterable before this one may be entered.
        /// </summary>
        public readonly HashSet<Track> ConflictingTracks = new();

        public override Connection Connection => this;

        public Vector2 FreeEndGridPoint
        {
            // Endpoint slot 0 maps to the first grid point and slot 1 to the last; the first empty
            // slot wins, and a track with both ends connected throws.
            get
            {
                if (EndPoints[0] == null)
                {
                    return GridTrackPoints.First();
                }

                if (EndPoints[1] == null)
                {
                    return GridTrackPoints.Last();
                }

                throw new InvalidOperationException("No free end");

            }
        }

        public Track(BoardTrack boardTrack, List<Vector2> bendPoints, bool createName = true)
        {
            // Points are stored before naming because CreateName reads them; passing createName
            // false leaves naming to the caller.
            UpdatePoints(bendPoints);
            BoardTrack = boardTrack;
            if (boardTrack != null)
            {
                boardTrack.Track = this;
            }

            if (createName)
            {
                CreateName();
            }
        }

        public void UpdatePoints(List<Vector2> bendPoints)
        {
            GridTrackPoints = bendPoints;
        }

        public void CreateName()
        {
            if (GridTrackPoints == null)
            {
                return;
            }

            var p0 = GridTrackPoints.First();
            var pn = GridTrackPoints.Last();

            Vector2 pFrom;
            Vector2 pTo;
            Vector2 pA;
            if (p0.x < pn.x)
            {
                pFrom = p0;
                pA = GridTrackPoints[1];
                pTo = pn;
            }
            else if (p0.x > pn.x)
            {
                pFrom = pn;
                pA = GridTrackPoints[GridTrackPoints.Count - 2];
                pTo = p0;
            }
            else if (p0.y < pn.y)
            {
                pFrom = p0;
                pA = GridTrackPoints[1];
                pTo = pn;
            }
            else
            {
                pFrom = pn;
                pA = GridTrackPoints[GridTrackPoints.Count - 2];
                pTo = p0;
            }

            var angleRad = Mathf.Atan2((pA.y - pFrom.y), (pA.x - pFrom.x));
            const float r2d = 180f / Mathf.PI;
            var angleDeg = angleRad * r2d;

            // The first segment's angle is cast to int and then divided as an integer, truncating
            // toward zero: 45° gives 1, -90° gives -2, -30° gives 0.
            SetName(pFrom.x, pFrom.y, pTo.x, pTo.y, (int)angleDeg / 45);
        }

        public override bool CanEnter(Node from, bool allowNonFreeNodes, bool allowInactiveNodes)
        {
            // The base check uses the real entry node, while conflicting tracks are checked
            // through the private overload with a null node.
            if (!base.CanEnter(from, allowNonFreeNodes, allowInactiveNodes))
            {
                return false;
            }
            foreach (var conflictingTrack in ConflictingTracks)
            {
                if (!conflictingTrack.CanEnter(allowNonFreeNodes, allowInactiveNodes))
                {
                    return false;
                }
            }
            return true;
        }

        public override string GetNamePrefix() { return "Track"; }

        private bool CanEnter(bool allowNonFreeNodes, bool allowInactiveNodes) { return base.CanEnter(null, allowNonFreeNodes, allowInactiveNodes); }

        protected override void AfterTrainAdded(Train.Train train)
        {
            base.AfterTrainAdded(train);
            UpdateShunting();
        }

        protected override void AfterTrainRemoved(Train.Train train)
        {
            base.AfterTrainRemoved(train);
            UpdateShunting();
        }

        /// <summary>
        /// Called after a train is added or removed, so AllocationState already reflects the
        /// change; an existing Shunting is kept rather than recreated.
        /// </summary>
        public void UpdateShunting()
        {
            if (AllocationState == State.Shunting && Shunting == null)
            {
                Shunting = new Shunting(this);
            }
            if (AllocationState != State.Shunting && Shunting != null)
            {
                Shunting = null;
            }
        }
        public override void SetStation(Station station, int platformNumber)
        {
            // The station is assigned before locking, and the board platform is refreshed only
            // when a board track exists.
            base.SetStation(station, platformNumber);
            LockStationTrack();

            if (BoardTrack != null)
            {
                BoardTrack.UpdatePlatform();
            }
        }


        /// <summary>
        /// Method disables a station track together with its exit semaphores and sinks.
        /// </summary>
        public void LockStationTrack()
        {
            Active = false;
            EndPoints.OfType<Semaphore>().ForEach(semaphore =>
            {
                semaphore.Active = false;
                semaphore.Locked = true;
                // Each exit semaphore's name is built from this track's FriendlyName followed by
                // its localized direction.
                semaphore.FriendlyName = FriendlyName + " " + Context.Ctx.Deps.LocalizationController.LocalizeDirection(semaphore.GridDirection);
            });    // Lock exit semaphores
            EndPoints.OfType<SinkEntry>().ForEach(sink =>
            {
                sink.Active = false; // Disable sinks
            });
        }

        protected override void Activate()
        {
            base.Activate();
            // Only station tracks re-enable their endpoints and the station sign.
            if (Station != null)
            {
                if (Station.StationSign != null)
                    Station.StationSign.SignEnabled = true;
                EndPoints.Where(ObjectUtils.NotNull).ForEach(point =>
                {
                    point.Active = true;
                });
            }
        }

        protected override void Deactivate()
        {
            base.Deactivate();
            if (Station != null)
            {
                EndPoints.Where(ObjectUtils.NotNull).ForEach(point =>
                {
                    point.Active = false;
                });
                if (Station.StationSign != null)
                    Station.StationSign.SignEnabled = Station.Tracks.Values.Any(track => track != null && track.Active);
            }
        }


        public override float AzimuthFrom(Point point)
        {
            return Angle(point.GridPoint);
        }

        public float Angle(Vector2 from)
        {
            // from must be one of the two ends; the direction vector runs to that end's
            // neighbouring point.
            Debug.Assert(GridTrackPoints.First() == from || GridTrackPoints.Last() == from);

            var v = from == GridTrackPoints.First() ? (GridTrackPoints[1] - from) : (GridTrackPoints[GridTrackPoints.Count - 2] - from);

            // SignedAngle counts counter-clockwise from up, so negating it gives a clockwise
            // azimuth; (1,0) gives 90 and (-1,0) gives -90, which becomes 270 after adding 360 and
            // taking the remainder.
            var angle = -Vector2.SignedAngle(Vector2.up, v);
            return (angle + 360) % 360;
        }

        public override RailroadDirection HeadingFrom(Point point)
        {
            var azimuth = AzimuthFrom(point);
            // Azimuths in (0,180] count as East; 0 and (180,360) count as West, so 90 is East and
            // 270 is West.
            if (0 < azimuth && azimuth <= 180) { return RailroadDirection.East; }
            return RailroadDirection.West;
        }

        public void ResetMaxSpeed()
        {
            MaxSpeedIdx = 0;
        }

    }
}
