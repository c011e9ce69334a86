/*
 * Models the off-board end of a border track as a connection tied to a BoardSink, setting the
 * spawn speed of trains and deciding when a train that has left through it is removed.
 */
using System;
using Game.Board;
using Game.Train;
using UnityEngine;

namespace Game.Railroad
{
    public class Sink : Connection
    {
        public BoardSink BoardSink;

        /// <summary>
        /// Offsets both board coordinates by 100000, so the far end point lies well away from the
        /// sink's own grid point.
        /// </summary>
        public Vector2 TrackEndGridPoint => new Vector2(100000f + BoardSink.GridPoint.x, 100000f + BoardSink.GridPoint.y);

        private Vector2[] endPointGridPoints;
        public override bool Discontinuity => true;
        public override float Length => 10000f;
        public override Vector2[] EndPointGridPoints => endPointGridPoints;

        public override BoardConnection BoardConnection => BoardSink;
        public override int MaxSpeedIdx => Speeds.Count - 1;

        public Sink(BoardSink boardSink)
        {
            BoardSink = boardSink;
            if (boardSink != null)
            {
                boardSink.Sink = this;
                endPointGridPoints = new[] { boardSink.GridPoint, TrackEndGridPoint };
            }
        }

        public override string GetNamePrefix() => "Sink";

        /// <summary>
        /// If brakingDistance minus SafetyMargin is 50, the result is sqrt(2 × 50) = 10.
        /// </summary>
        public override float TrainSpawnSpeed(Train.Train train, float brakingDistance)
        {
            return (float)Math.Sqrt(2f * (brakingDistance - TrainMetrics.SafetyMargin));
        }

        /// <summary>
        /// True only while the train occupies this sink alone, with head and tail both on it, and
        /// is not heading toward a SinkEntry.
        /// </summary>
        public override bool ShallDisposeTrain(Train.Train train)
        {
            return train.Head == this && train.Head == train.Tail && train.HeadsTowards is not SinkEntry;
        }
    }
}
