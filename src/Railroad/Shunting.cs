/*
 * Follows the trains sharing one Track during shunting. It decides whether a train must brake or
 * has collided with its neighbour, and which pair of trains should merge. Each call builds a
 * TrainSpan for every train on Track, sorted by Start, giving that train's range on Track and its
 * signed speed towards EndPoints[1]. ShallStopBesideTrain uses ResolveNextTrain to find the
 * nearest train ahead and its gap. It then compares that gap with SafetyMargin and with the two
 * trains' combined lookahead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Train;
using UnityEngine;
using UnityEngine.Assertions;

namespace Game.Railroad
{
    public class Shunting
    {
        /// <summary>
        /// One tenth of a piece length. A smaller gap counts as a collision, and a gap up to this
        /// size lets a closing pair merge.
        /// </summary>
        private static readonly float SafetyMargin = TrainMetrics.PieceLength / 10;
        public static readonly int MaxSpeedKmph = 30;
        /// <summary>
        /// Converts 30 km/h into per-second units: 30 / 3.6 ≈ 8.33.
        /// </summary>
        public static readonly float MaxSpeed = MaxSpeedKmph / 3.6f;

        public Track Track;
        private List<Train.Train> Trains => Track.Trains;

        private class TrainSpan
        {
            public readonly Train.Train Train;
            public readonly float Start;
            public readonly float End;
            public readonly float SpeedTowardsEnd;

            /// <summary>
            /// Precondition: Track must be among the train's occupied segments; Start and End come
            /// from the first matching segment.
            /// </summary>
            public TrainSpan(Shunting shunting, Train.Train train)
            {
                Train = train;
                var segments = Train.OccupiedSegments;

                var iOfTrackManaged = -1;
                for(int i=0; i<segments.Count; ++i)
                {
                    if (segments.Nodes[i] == shunting.Track)
                    {
                        iOfTrackManaged = i;
                        break;
                    }
                }

                Start = segments.Starts[iOfTrackManaged];
                End = segments.Ends[iOfTrackManaged];
                
                Point towards;
                // With the head off Track, the first occupied node that is an end point of Track
                // gives the direction.
                if (train.Head == shunting.Track)
                {
                    towards = Train.HeadsTowards;
                }
                else
                {
                    var idxTrackOp = -1;
                    for (var i = 0; i < segments.Count; ++i)
                    {
                        if (shunting.Track.EndPoints.Contains(segments.Nodes[i]))
                        {
                            idxTrackOp = i;
                            break;
                        }
                    }

                    towards = segments.Nodes[idxTrackOp] as Point;
                }

                // Positive towards EndPoints[1], negative towards EndPoints[0]. Example: speed 5
                // heading to EndPoints[0] gives -5.
                if (towards == shunting.Track.EndPoints[1])
                {
                    SpeedTowardsEnd = train.CurrentSpeed;
                }
                else
                {
                    SpeedTowardsEnd = -train.CurrentSpeed;
                }
            }
        }

        public Shunting(Track track)
        {
            Track = track;
        }

        private class NextTrain
        {
            public readonly TrainSpan trainSpan;
            public readonly float distance;

            public NextTrain(TrainSpan trainSpan, float distance)
            {
                this.trainSpan = trainSpan;
                this.distance = distance;
            }
        }

        public StopMode ShallStopBesideTrain(Train.Train runningTrain)
        {
            if (!Trains.Contains(runningTrain))
            {
                throw new NotImplementedException("runningTrain outside managed Track is not supported yet");
            }
            
            var trackAllocation = Trains.ToList().Select(train => new TrainSpan(this, train))
                .OrderBy(span => span.Start).ToList();

            var nextTrain = ResolveNextTrain(runningTrain, trackAllocation);
            
            if (nextTrain == null)
            {
                return StopMode.NONE;
            }
            
            // Example: lookaheads 20 and 15 against a gap of 30 give BRAKING, and a gap of 40
            // gives NONE.
            if (nextTrain.distance < SafetyMargin)
            {
                return StopMode.COLISION;
            }

            if (runningTrain.NecessaryLookahead + nextTrain.trainSpan.Train.NecessaryLookahead > nextTrain.distance)
            {
                return StopMode.BRAKING;
            }
            
            return StopMode.NONE;
        }

        /**
         * Returns in one pair the trains that are going to collide at the front connection end of Track, or null if none.
         */
        public Train.Train[] TrainsToMerge()
        {
            var trackAllocation = Trains.ToList().Select(train => new TrainSpan(this, train))
                .OrderBy(span => span.Start).ToList();

            var empty = new List<Train.Train[]>();
            // idx indexes t1 because of Skip(1). A pair merges when its gap is within the margin
            // and t1 closes on t2. Pairs where t1 starts at 0 or t2 reaches Track.Length are excluded. Only
            // the first pair is returned.
            return trackAllocation.Skip(1).SelectMany((t2,idx) =>
            {
                var t1 = trackAllocation[idx];
                if (t2.Start - t1.End > SafetyMargin)
                {
                    return empty;
                }

                // A negative difference means the pair is closing. Example: t1 at +3 and t2 at -2
                // gives -5, while t1 at +3 and t2 at +4 gives 1, which is skipped.
                if (t2.SpeedTowardsEnd - t1.SpeedTowardsEnd >= 0)
                {
                    return empty;
                }

                if (t1.Start == 0 || t2.End >= Track.Length)
                {
                    return empty;
                }

                // A one-element list, so SelectMany yields the pair and FirstOrDefault returns the
                // first pair or null.
                var l = new List<Train.Train[]>();
                l.Add(new Train.Train[] { t1.Train, t2.Train });
                return l;
            }).FirstOrDefault();
        }
        
        public enum StopMode
        {
            NONE,
            BRAKING,
            COLISION
        }

        private NextTrain ResolveNextTrain(Train.Train runningTrain, List<TrainSpan> trackAllocation)
        {
            if (trackAllocation.Count == 0)
            {
                return null;
            }

            var trains = trackAllocation.Select(trainSpan => trainSpan.Train).ToList();

            // With the head on Track, the neighbour in sorted order on the heading side is the
            // next train.
            if (runningTrain.Head == Track)
            {
                var trainIndex = trains.IndexOf(runningTrain);
                if (runningTrain.HeadsTowards == Track.EndPoints[1])
                {
                    // no more trains in front
                    if (runningTrain == trackAllocation.Last().Train)
                    {
                        return null;
                    }

                    var trainSpan = trackAllocation[trainIndex + 1];
                    var distance = trainSpan.Start - trackAllocation[trainIndex].End;
                    return new NextTrain(trainSpan, distance);
                } 
                
                if (runningTrain.HeadsTowards == Track.EndPoints[0])
                {
                    if (trainIndex == 0)
                    {
                        return null;
                    }

                    var trainSpan = trackAllocation[trainIndex - 1];
                    var distance = trackAllocation[trainIndex].Start - trainSpan.End;
                    return new NextTrain(trainSpan, distance);
                }
                
                // Reached only when HeadsTowards matches neither end point of Track.
                throw new AssertionException("Error in code - conditions shall be complementary but are not", null);
            }
            else
            {
                // A train partly on Track with its head elsewhere gets no next train.
                if (runningTrain.OccupiedNodes.Contains(Track))
                {
                    return null;
                }
                
                var runningTrainSegments = runningTrain.SegmentsInLookahead;
                var len = runningTrainSegments.Count;
                var idxFromOurSegment = -1;
                var distance = 0f;
                
                // Loop through this Train's segments in lookahead to find one that ends at this Track
                for(var i=0; i<len; ++i)
                {
                    // The length of each lookahead segment, including the one reaching the end
                    // point, is added; points add zero.
                    distance += runningTrainSegments.Length(i);
                    if (Track.EndPoints.Contains(runningTrainSegments.Nodes[i]))
                    {
                        idxFromOurSegment = i;
                        break;
                    }
                }

                if (idxFromOurSegment == -1)
                {
                    // Our Track is not in the lookahead window of this Train, it doesn't care.
                    return null;
                }

                TrainSpan trainSpan;

                // Entering at EndPoints[0] meets the first span, whose Start is added. Otherwise
                // the last span is met, adding Track.Length minus its End. Example: 12 to the end
                // point, Length 100 and End 90 give 22.
                if (runningTrainSegments.Nodes[idxFromOurSegment] as Point == Track.EndPoints[0])
                {
                    trainSpan = trackAllocation.First();
                    distance += trainSpan.Start;
                }
                else
                {
                    trainSpan = trackAllocation.Last();
                    distance += Track.Length - trainSpan.End;
                }

                return new NextTrain(trainSpan, distance);
            }
        }
    }
}
