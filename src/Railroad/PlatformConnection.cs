/*
 * A platform track segment that decides whether a train should stop on it and reacts when trains
 * enter, stop on and leave it. ShallTrainStopHere skips shunting trains and asks
 * StationTrackToStopAt whether the train's schedule wants this platform. It then compares a
 * computed stopping point with the train's lookahead. Each enter, stop and exit hook calls the
 * base first and then does nothing more unless SetStation has assigned a Station. When one is
 * assigned, the hooks hand departure automation and auto-reverse to that Station and mark the
 * train's last visit as exited.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Schedule;
using Game.Train;

namespace Game.Railroad
{
    public abstract class PlatformConnection : Connection, Platform
    {
        public Station Station { get; set; }
        public int StationNumber { get; private set; }
        public bool HasSink => EndPoints[0] is SinkEntry || EndPoints[1] is SinkEntry;

        public virtual void SetStation(Station station, int platformNumber)
        {
            StationNumber = platformNumber;
            Station = station;
        }

        public override StopReason ShallTrainStopHere(Train.Train train, Node previousNode)
        {
            if (train.OperationMode == OperationMode.Shunting)
            {
                return StopReason.NoStop;
            }

            if (!StationTrackToStopAt(train))
            {
                return StopReason.NoStop;
            }

            // We want the train to stop with head in the middle of this segment UP TO "half of the station length" far off.
            var stoppingPosition = Math.Min(Length - TrainMetrics.SafetyMargin, (Length + train.Length) / 2f);
            // With the head on this segment, the train stops once head position plus lookahead
            // reaches the stopping point.
            if (train.Head == this)
            {
                if (train.HeadPosition + train.NecessaryLookahead >= stoppingPosition)
                {
                    return StopReason.Station;
                }

                return StopReason.NoStop;
            }

            // With the head elsewhere, this segment is looked for among the nodes ahead within the
            // lookahead reduced by the stopping position.
            if (train.NodesAhead(train.NecessaryLookahead - stoppingPosition).Contains(this))
            {
                return StopReason.Station;
            }

            return base.ShallTrainStopHere(train, previousNode);
        }

        public override void AfterTrainEntered(Train.Train train)
        {
            base.AfterTrainEntered(train);

            if (Station == null)
            {
                return;
            }

            var nextStationVisit = train.NextStationVisit();

            // No automation when the train has no next scheduled visit or when that visit is to
            // this same station.
            if (nextStationVisit == null || nextStationVisit.Station.Equals(Station))
            {
                return;
            }

            // The train's next scheduled visit is to a different station, so this Station
            // automates its departure.
            Station.AutomateTrainDeparture(train, false);
        }

        public override void AfterTrainStopped(Train.Train train)
        {
            base.AfterTrainStopped(train);

            if (Station == null)
            {
                return;
            }

            Station.ProcessAutoReverse(train, this);
        }

        public override void AfterTrainExited(Train.Train train)
        {
            base.AfterTrainExited(train);

            // Only the visit made at this exact platform of this station is marked exited; leaving
            // any other platform leaves LastVisited untouched.
            if (Station == null) return;
            if (train.LastVisited == null) return;
            if (!Station.Equals(train.LastVisited.Station)) return;
            if (!ReferenceEquals(train.LastVisited.Platform, this)) return;

            train.LastVisited.Exited = true;
        }

        /// <summary>
        /// An implicit unvisited stop wins. Otherwise the scheduled unvisited visit decides: no
        /// stop if it is the same station and visit already in progress, no stop if there is none,
        /// else stop unless it is NonStop.
        /// </summary>
        private bool StationTrackToStopAt(Train.Train train)
        {
            if (train.ImplicitUnvisited(this))
            {
                return true;
            }

            StationVisit nextVisit = train.ScheduledUnvisited(this);

            if (train.SameStationSameVisit(nextVisit?.Station))
            {
                return false;
            }

            if (nextVisit == null)
            {
                return false;
            }

            return !nextVisit.NonStop;
        }

        public override bool ShallDisposeTrain(Train.Train train)
        {
            // The count check comes first, so LastVisited is read only when the train has at least
            // one visit.
            if (train.ActualVisits.Count > 0
                && train.LastVisited.Terminus
                && train.LastVisited.Departed
                && !train.StableAtTerminus)
            {
                return true;
            }

            return base.ShallDisposeTrain(train);
        }

        /// <summary>
        /// Unlike HasSink, which checks the two end points, this looks for a SinkEntry among all
        /// neighbours.
        /// </summary>
        public bool CanAcceptTrain()
        {
            return Active
                   && AllocationState == State.Free
                   && GetNeighbours().OfType<SinkEntry>().Any();
        }

        public abstract Connection Connection { get; }
    }
}
