/*
 * Lays out a train's vehicles on the board as start and end points along the polylines of the
 * tracks it occupies, and reports whether that layout changed since the last call. TrackPoints
 * walks the track points across OccupiedNodes in order, keeping each point's distance and flagging
 * jumps over discontinuous connections. VehiclePoints yields each vehicle's start and end
 * distance, spaced by PieceLength. ConstructTrainOverlay merges the two walks into overlay and
 * Prototypes, stores the first point in Position and keeps the rest relative to it. The BoardTrain
 * setter must run before ConstructTrainOverlay.
 */
namespace Game.Board {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Game.Train;
    using JetBrains.Annotations;
    using UnityEngine;

    public class TrackOverlay {
        [NotNull]
        private readonly List<Vector3> overlay = new List<Vector3>(8);
        /// <summary>
        /// Holds the overlay from the previous call, used only to detect whether anything changed.
        /// </summary>
        private readonly List<Vector3> oldOverlay = new List<Vector3>(8);
        [NotNull]
        public readonly List<Vehicle> Prototypes = new List<Vehicle>(4);
        private VehiclePoints vehiclePoints;
        private TrackPoints trackPoints;

        public BoardTrain BoardTrain {
            // Both walkers are rebuilt for the new train; ConstructTrainOverlay dereferences them,
            // so it needs this setter to have run first.
            set {
                this.vehiclePoints = new VehiclePoints(value.Train);
                this.trackPoints = new TrackPoints(value.Train);
            }
        }

        public bool OnBoard => this.overlay.Count > 1;

        /// <summary>
        /// Direction of the first piece, from its start to its end, or Vector3.left when there are
        /// fewer than two points.
        /// </summary>
        public Vector3 Heading =>
            this.overlay.Count < 2 ? Vector3.left : this.overlay[1] - this.overlay[0];

        public int Count => this.Prototypes.Count;
        /// <summary>
        /// Absolute board position of the first overlay point; it stays unchanged when the train is
        /// not on the board.
        /// </summary>
        public Vector3? Position { get; private set; }

        public Vector3 VehicleOverlayStart(int vehicleIdx) {
            return this.overlay[vehicleIdx * 2];
        }

        public Vector3 VehicleOverlayEnd(int vehicleIdx) {
            return this.overlay[vehicleIdx * 2 + 1];
        }

        public override string ToString() {
            return $"Overlay {this.Prototypes.GetType().Name}: [{string.Join(", ", this.overlay.ToArray())}]";
        }

        /// <summary>
        /// Advances whichever walk is behind, comparing the next vehicle distance with the current
        /// track point distance. If the vehicle point lies past the track point, the track walk
        /// moves on; otherwise the vehicle point is placed on the current segment and the vehicle
        /// walk moves on. Returns true when the point count or any relative point differs from the
        /// previous call.
        /// </summary>
        public bool ConstructTrainOverlay() {
            this.oldOverlay.Clear();
            this.oldOverlay.AddRange(this.overlay);
            this.vehiclePoints!.Reset();
            this.trackPoints!.Reset();
            this.Prototypes.Clear();
            this.overlay.Clear();

            bool cleanLastVehicleTrack = false; // train on end of track
            while (this.trackPoints.HasCurrent() && this.vehiclePoints!.HasCurrent()) {
                var vdist = this.vehiclePoints!.Distance();
                var previousDistance = this.trackPoints.PreviousDistance();
                var currentDistance = this.trackPoints.CurrentDistance();

                if (vdist > currentDistance) {
                    // train is going too far, going to another track
                    // train start (may be finish)
                    // train start (passed finish)
                    if (!this.trackPoints.IsTrackSegmentContinuous() &&
                        !this.vehiclePoints.IsStartPoint() &&
                        this.overlay.Last() != this.trackPoints.Current()) {
                        this.overlay.Add(this.trackPoints.Previous());
                        this.overlay.Add(this.trackPoints.Current());
                        this.Prototypes.Add(this.vehiclePoints.VehicleType());
                        cleanLastVehicleTrack = false;
                    }

                    this.trackPoints.MoveToNext();
                } else {
                    Vector3 p;
                    if (this.trackPoints.IsTrackSegmentContinuous()) {
                        // For example, a segment from (0,0) to (100,0) that begins at distance
                        // 200, with the vehicle point at 230, gives (30,0).
                        p = Vector3.MoveTowards(
                            this.trackPoints.Previous(),
                            this.trackPoints.Current(),
                            vdist - previousDistance);
                    } else {
                        // if we are going to switch the track, we have to use the last recorded type
                        p = this.vehiclePoints.IsStartPoint()
                            ? this.trackPoints.Current()
                            : this.trackPoints.Previous();
                    }

                    this.overlay.Add(p);
                    if (this.vehiclePoints.IsStartPoint()) {
                        // starting new vehicle
                        this.Prototypes.Add(this.vehiclePoints.VehicleType());
                        // A vehicle that starts on a discontinuous jump is marked. If its end also
                        // lands on one with no split in between, the branch below drops its
                        // prototype and both of its points.
                        cleanLastVehicleTrack = !this.trackPoints.IsTrackSegmentContinuous();
                    } else {
                        cleanLastVehicleTrack &= !this.trackPoints.IsTrackSegmentContinuous();
                        if (cleanLastVehicleTrack) {
                            this.Prototypes.RemoveAt(this.Prototypes.Count - 1);
                            this.overlay.RemoveRange(this.overlay.Count - 2, 2);
                        }
                    }

                    this.vehiclePoints.MoveToNext();
                }
            }

            // This closes the last open pair with the last track point reached; vehicles beyond it
            // are left out.
            if (this.vehiclePoints!.HasCurrent() && !this.vehiclePoints.IsStartPoint()) {
                //  When train did not make brake with drive option, last piece may be on track where is off,
                //  because we wanted visibility of train, for immediate reaction.
                this.overlay.Add(this.trackPoints.Previous());
            }

            // Fewer than two points means the train is off the board, and a change is reported
            // only if it was on the board last time.
            if (!this.OnBoard) {
                return this.oldOverlay.Count > 1;
            }

            // Points become offsets from the first point, so (10,5),(40,5) becomes Position (10,5)
            // with (0,0),(30,0).
            var startPosition = this.overlay[0];
            this.Position = startPosition;
            var anyChange = this.oldOverlay.Count != this.overlay.Count;
            for (var i = 0; i < this.overlay.Count; i++) {
                this.overlay[i] = this.overlay[i] - startPosition;
                if (!anyChange && this.overlay[i] != this.oldOverlay[i]) {
                    anyChange = true;
                }
            }

            return anyChange;
        }

        /// <summary>
        /// Steps through each vehicle's two points in order: start at point index 0, then end at
        /// index 1, then the next vehicle's start.
        /// </summary>
        public class VehiclePoints {
            private readonly Train train;
            private int vehicleIdx;
            private int vehiclePointIdx;

            public VehiclePoints(Train train) {
                this.train = train;
            }

            public void Reset() {
                this.vehicleIdx = 0;
                this.vehiclePointIdx = 0;
            }

            public bool HasCurrent() {
                return this.vehicleIdx < this.train.Vehicles.Count;
            }

            public void MoveToNext() {
                if (this.vehiclePointIdx == 0) {
                    this.vehiclePointIdx++;
                    return;
                }

                this.vehicleIdx++;
                this.vehiclePointIdx = 0;
            }

            public Vehicle VehicleType() {
                return this.train.Vehicles[this.vehicleIdx];
            }

            public bool IsStartPoint() {
                return this.vehiclePointIdx == 0;
            }

            /// <summary>
            /// Adds one PieceLength per step to the first occupied node's length minus
            /// HeadPosition, so each vehicle's end coincides with the next vehicle's start. With
            /// length 300, HeadPosition 100 and PieceLength 50, vehicle 0 spans 200 to 250 and
            /// vehicle 1 spans 250 to 300.
            /// </summary>
            public float Distance() {
                return this.train.OccupiedNodes[0].Length - this.train.HeadPosition
                    + (this.vehicleIdx + this.vehiclePointIdx) * TrainMetrics.PieceLength;
            }
        }

        /// <summary>
        /// Walks the board points of every Track among the train's OccupiedNodes, keeping the
        /// cumulative distance at the current point and at the one before it. Lengths of non-track
        /// nodes between tracks are added to the distance. Passing a discontinuous connection marks
        /// the segment that crosses it.
        /// </summary>
        public class TrackPoints {
            private readonly Train train;
            private int nodeIdx;
            private int pointIdx;
            private Railroad.Track currentTrack;

            private Vector3? previousPoint;
            private bool discontinuity;
            private bool iterationFinished;
            private bool reverseTrackPoints;
            private float currentDistance;
            private float previousDistance;

            public TrackPoints(Train train) {
                this.train = train;
            }

            public void Reset() {
                this.nodeIdx = -1;
                this.pointIdx = 0;
                this.previousDistance = 0f;
                this.currentDistance = 0f;
                this.iterationFinished = false;
                this.previousPoint = null;
                this.discontinuity = false;
                // Unless a discontinuous connection comes before the first track, the walk steps
                // to that track's second point so it starts on a real segment; otherwise Previous
                // equals Current at the first point.
                if (NextTrack() && !this.discontinuity) {
                    MoveToNext();
                }
            }

            public bool HasCurrent() {
                return !this.iterationFinished;
            }

            public float CurrentDistance() {
                return this.currentDistance;
            }

            public float PreviousDistance() {
                return this.previousDistance;
            }

            public void MoveToNext() {
                this.previousPoint = Current();
                this.previousDistance = this.currentDistance;
                this.pointIdx++;
                this.discontinuity = false;
                // Within a track the segment length is added to the distance. At a track's end the
                // walk jumps to the next track's first point, adding only the skipped node
                // lengths, and the segment from the previous track's last point spans the
                // connection.
                if (this.pointIdx < this.currentTrack.BoardTrack.TrackPoints.Count) {
                    this.currentDistance += (Current() - Previous()).magnitude;
                } else if (NextTrack()) {
                    this.pointIdx = 0;
                }
            }

            private bool NextTrack() {
                bool found = false;
                // A track's own Length is never summed here, because its distance is counted
                // through its point segments.
                for (var i = this.nodeIdx + 1; i < this.train.OccupiedNodes.Count; i++) {
                    var node = this.train.OccupiedNodes[i];
                    switch (node) {
                        case Railroad.Track track:
                            this.nodeIdx = i;
                            this.currentTrack = track;
                            found = true;
                            break;
                        case Railroad.Connection connection
                            when connection.Discontinuity:
                            this.discontinuity = true;
                            break;
                    }

                    if (found) {
                        break;
                    }

                    this.currentDistance += node.Length;
                }

                if (!found) {
                    this.iterationFinished = true;
                    return false;
                }

                // Points are read starting from the end attached to the node before the track, or
                // to HeadsTowards for the first node; if that end is not EndPoints[0], they are
                // read backwards.
                var loc = (this.nodeIdx == 0
                    ? this.train.HeadsTowards
                    : this.train.OccupiedNodes[this.nodeIdx - 1]) as Railroad.Point;
                this.reverseTrackPoints = this.currentTrack.EndPoints[0] != loc;
                return found;
            }

            public Vector3 Previous() {
                // Before the first step, the previous point falls back to the current one, which
                // gives a zero-length segment.
                return this.previousPoint ?? Current();
            }

            public Vector3 Current() {
                var pts = this.currentTrack.BoardTrack.TrackPoints;
                // In a reversed walk over 5 points, pointIdx 0 reads index 4.
                var idx = this.reverseTrackPoints
                    ? pts.Count - this.pointIdx - 1
                    : this.pointIdx;
                
                var c = pts[idx];
                
                return c;
            }

            public bool IsTrackSegmentContinuous() {
                return !this.discontinuity;
            }
        }
    }
}
