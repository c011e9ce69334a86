/*
 * Models a freight platform bound to a station. It records which trains are currently held there
 * and refreshes the board view when they arrive or depart. Its stop rule lets commuter trains pass
 * through, while other types stop at the track end unless the base class already demands a stop.
 */
using System.Collections.Generic;
using Game.Board;
using Game.Context;
using Game.Contract;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace Game
{
    public class FreightPlatform : PlatformConnection, IConnectionBoundToStation
    {
        public const int MaxDistFromStation = 6;
        
        public BoardFreightPlatform BoardFreightPlatform;
        
        // Train -> (never mind)
        public HashSet<Train.Train> StoredTrains = new HashSet<Train.Train>();

        /// <summary>
        /// Adds 20000 to each grid coordinate, so (3, 4) yields (20003, 20004); this becomes the
        /// second endpoint.
        /// </summary>
        public Vector2 TrackEndGridPoint => new Vector2(20000 + BoardFreightPlatform.GridPoint.x, 20000 + BoardFreightPlatform.GridPoint.y);

        public override float Length => 1200f;
        
        public override bool Discontinuity => true;
        
        public override Connection Connection => this;
        
        public int MaxDistanceFromStation => MaxDistFromStation;


        public bool Empty => StoredTrains.Count == 0;

        public override string GetNamePrefix()
        {
            return "Freight Platform";
        }


        private Vector2[] endPointGridPoints;

        public override Vector2[] EndPointGridPoints => endPointGridPoints;

        public override BoardConnection BoardConnection => BoardFreightPlatform;


        public FreightPlatform(BoardFreightPlatform boardFreightPlatform)
        {
            BoardFreightPlatform = boardFreightPlatform;
            boardFreightPlatform.FreightPlatform = this;
            endPointGridPoints = new[] {boardFreightPlatform.GridPoint, TrackEndGridPoint};
            MaxSpeedIdx = Speeds.Count - 1;
        }

        public void WholeTrainArrived(Train.Train train)
        {
            StoredTrains.Add(train);
            // Without game controllers there is no board to refresh; the stored set is already
            // updated.
            if (Ctx.Deps.GameControllers == null)
            {
                return;
            }
            BoardFreightPlatform.Refresh();
        }
        
        public void TrainHeadDeparted(Train.Train train)
        {
            StoredTrains.Remove(train);
            if (Ctx.Deps.GameControllers == null)
            {
                return;
            }
            BoardFreightPlatform.Refresh();
        }

        public override StopReason ShallTrainStopHere(Train.Train train, Node previousNode)
        {
            var baseResult = base.ShallTrainStopHere(train, previousNode);
            if (baseResult != StopReason.NoStop)
            {
                return baseResult;
            }
            return train.TrainType switch
            {
                TrainType.COMMUTER => StopReason.NoStop,
                _ => StopReason.TrackEnd
            };
        }
    }
}
