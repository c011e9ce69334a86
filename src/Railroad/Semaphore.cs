/*
 * A signal placed on a point. It has zero length and faces one of its connections, the ActingFrom
 * side, which is derived from GridDirection. A train arriving from that side stops unless the
 * semaphore is allocated, and setting the allocation to Free resets the route. The semaphore keeps
 * a current route and a queue of auto-route destinations. In perpetual mode the queue holds one
 * destination that stays after each completed route. BoardSemaphore, when present, is the board
 * counterpart that is told about changes to direction, queue and route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Train;
using Game.Board.Build;
using Game.Context;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.Railroad
{
    public class Semaphore : Point
    {
        public enum SemaphoreType
        {
            Manual,
            Auto,
            Shunting,
            None
        }

        [Obsolete]
        private RailroadDirection direction;
        /// <summary>
        /// Drives ActingFrom; set through GridDirection so the board is notified.
        /// </summary>
        private GridDirection gridDirection;
        public BoardSemaphore BoardSemaphore;
        public SemaphoreType Type;
        public bool IsActing = true;
        private Vector2 point;
        public Connection CurrentRouteTo;
        /// <summary>
        /// When true, the first queue entry is a destination that AutoRouteDone does not remove.
        /// </summary>
        private bool perpetualAutoRoute;

        private readonly LinkedList<Connection> autoRouteQueue = new LinkedList<Connection>();

        [Obsolete]
        public RailroadDirection Direction
        {
            get => direction;
            set
            {
                direction = value;
                if (BoardSemaphore != null)
                {
                    BoardSemaphore.UpdateDirection();
                }
            }
        }

        public GridDirection GridDirection
        {
            get => gridDirection;
            // An unchanged value returns early without updating the board, including during
            // construction.
            set
            {
                if (value == gridDirection)
                {
                    return;
                }

                gridDirection = value;
                if (BoardSemaphore != null)
                {
                    BoardSemaphore.UpdateDirection();
                }
            }
        }

        public override float Length => 0f;

        public Connection ActingFrom
        {
            // The connection whose azimuth from this point equals the azimuth opposite
            // GridDirection, or null if none matches.
            get { return Connections.FirstOrDefault(Connection => Connection.AzimuthFrom(this)== GridDirection.Opposite().GetAzimuth()); }
        }

        public override State AllocationState
        {
            set
            {
                // Freeing re-enables acting and drops the current route.
                if (value == State.Free)
                {
                    IsActing = true;
                    CurrentRouteTo = null;
                }

                // The board selection is cleared on every allocation change, not only on Free.
                BoardSemaphore?.Deselect();
                base.AllocationState = value;
            }
        }

        public bool Locked { get; set; }

        public override UnityEngine.Vector2 GridPoint
        {
            get { return point; }
        }

        public Connection Front
        {
            get { return ActingFrom; }
        }

        public Connection Rear
        {
            // SingleOrDefault throws if more than one connection is not the acting one.
            get { return Connections.SingleOrDefault(Connection => Connection != ActingFrom); }
        }

        public Connection PerpetualAutoRouteTo
        {
            // The getter reads the queue head only in perpetual mode. The setter replaces the
            // whole queue, including ordinary entries, and null turns perpetual mode off.
            get { return perpetualAutoRoute ? autoRouteQueue.First.Value : null; }
            set
            {
                autoRouteQueue.Clear();
                if (value != null)
                {
                    autoRouteQueue.AddFirst(value);
                }

                perpetualAutoRoute = value != null;
                if (BoardSemaphore != null && value != null)
                {
                    BoardSemaphore.LabelAnimation();
                }
            }
        }

        public LinkedList<Connection> AutoRouteQueue { get { return autoRouteQueue; } }

        /// <summary>
        /// The board link is made both ways before GridDirection is set, so the setter can notify
        /// the board.
        /// </summary>
        public Semaphore(GridDirection direction, Vector2 point, SemaphoreType type, BoardSemaphore boardSemaphore)
        {
            this.point = point;
            Type = type;
            BoardSemaphore = boardSemaphore;
            if (boardSemaphore != null)
            {
                boardSemaphore.Semaphore = this;
                boardSemaphore.InitSemaphore(point);
            }

            GridDirection = direction;
        }

        public override BoardNode GetBoardNode()
        {
            return BoardSemaphore;
        }

        public override string GetNamePrefix()
        {
            return "Signal";
        }

        public bool IsActingFrom(Connection connection)
        {
            return connection == ActingFrom;
        }

        public List<Node> PathToNextSemaphore()
        {
            var connection = ActingFrom;
            return PathToNextSemaphore(connection);
        }

        public override void AddConnection(Connection connection)
        {
            // Any connection that is an AutoBlock locks the semaphore.
            if (connection is AutoBlock)
            {
                Locked = true;
            }

            base.AddConnection(connection);
            // When no connection matches the current direction, the direction is re-derived so
            // that the newly added connection becomes the acting side.
            if (ActingFrom == null && Connections.Count > 1)
            {
                GridDirection = GridDirection.AzimuthToDirection(connection.AzimuthFrom(this)).Opposite();
            }

            if (BoardSemaphore != null)
            {
                BoardSemaphore.UpdateDirection();
            }
        }

        public override void RemoveConnection(Connection connection)
        {
            base.RemoveConnection(connection);
            if (BoardSemaphore != null)
            {
                BoardSemaphore.UpdateDirection();
            }
        }
        public override void AfterTrainEntered(Train.Train train)
        {
            base.AfterTrainEntered(train);

            if (train.OperationMode == OperationMode.Shunting)
            {
                return;
            }

            // No check when the train's head is the acting connection.
            if (IsActingFrom(train.Head))
            {
                return;
            }

            // The path starts from ActingFrom as the previous connection. Discontinuity
            // connections are skipped, and the event fires once, for the first node holding
            // another train.
            foreach (var node in PathToNextSemaphore())
            {
                if (node is Connection possibleDiscontinuity && possibleDiscontinuity.Discontinuity)
                {
                    continue;
                }

                var hasTrain = false;
                foreach (var t in node.Trains)
                {
                    if (t != train)
                    {
                        hasTrain = true;
                        break;
                    }
                }

                if (hasTrain)
                {
                    Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.OccupiedSegmentEntered, train, this);
                    return;
                }
            }
        }

        public bool PartOfAutoBlock()
        {
            return Locked && ActingFrom is AutoBlock;
        }

        public virtual void EnqueueAutoRoute(Connection destination)
        {
            EnqueueAutoRouteInternal(destination);
            
            if (BoardSemaphore != null)
            {
                BoardSemaphore.UpdateQueueNumber();
            }
        }
        
        private void EnqueueAutoRouteInternal(Connection destination)
        {
            // Adding any entry ends perpetual mode, and the former perpetual destination stays in
            // the queue as an ordinary entry ahead of the new one.
            if (PerpetualAutoRouteTo != null)
            {
                perpetualAutoRoute = false;
            }
            
            autoRouteQueue.AddLast(destination);
        }
        
        public void AutoRouteDone(Connection destination)
        {
            // In perpetual mode the completed destination stays queued. Otherwise the first
            // matching entry is removed, and the board is told either way.
            if (PerpetualAutoRouteTo == null)
            {
                autoRouteQueue.Remove(destination);
            }

            if (BoardSemaphore != null)
            {
                BoardSemaphore.AutoRouteDone(destination);
            }
        }

        /// <summary>
        /// No board update here; callers that need one do it themselves.
        /// </summary>
        public void ClearAutoRouteQueue()
        {
            if (PerpetualAutoRouteTo != null)
            {
                PerpetualAutoRouteTo = null;
            }
            else
            {
                autoRouteQueue.Clear();
            }
        }
        
        public void RemoveFromAutoRouteQueue(int ordinal)
        {
            // Removing entry 0 in perpetual mode ends perpetual mode and empties the queue.
            if (ordinal == 0 && perpetualAutoRoute)
            {
                PerpetualAutoRouteTo = null;
                return;
            }
            // Rebuilds the queue without the given position, with one board update at the end.
            // Example: A, B, C with ordinal 1 gives A, C, and an out-of-range ordinal leaves the
            // queue unchanged.
            var newQueue = autoRouteQueue.Where((connection, i) => i != ordinal).ToList();
            ClearAutoRouteQueue();
            newQueue.ForEach(EnqueueAutoRouteInternal);
            if (BoardSemaphore != null)
            {
                BoardSemaphore.UpdateQueueNumber();
            }
        }

        public override ISavedNodeState GetSavedState()
        {
            return new SavedSemaphoreState(this);
        }

        public override bool IsDestinationForRouting(Connection incomingConnection)
        {
            return IsActingFrom(incomingConnection);
        }

        public override bool IsBfsTerminal(Connection incomingConnection)
        {
            // Shunting semaphores never end a BFS even when reached from their acting side.
            return IsDestinationForRouting(incomingConnection) && Type != SemaphoreType.Shunting;
        }
        
        public override StopReason ShallTrainStopHere(Train.Train train, Node previousNode)
        {
            // A train coming from the acting side stops unless this semaphore is allocated.
            if (ActingFrom == previousNode && AllocationState != State.Allocated)
            {
                return StopReason.Semaphore;
            }

            return base.ShallTrainStopHere(train, previousNode);
        }
    }
}
