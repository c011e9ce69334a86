/*
 * Base type for railroad graph nodes. It records the trains on the node, an allocation state and
 * an active flag, and refreshes the board node when these change. AddTrain and RemoveTrain move
 * the state between Free, Occupied and the states set by routing, and CanEnter lets routing test a
 * node. Static helpers link points and connections in both directions.
 */
using System;
using System.Collections.Generic;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.Railroad
{
    public abstract class Node
    {
        public List<Train.Train> Trains { get; private set; } = new List<Train.Train>();

        public string Name
        {
            get => nodeName;
            // Setting a name also assigns a FriendlyName once, if none exists: the prefix, a space
            // and the first four characters of a new GUID.
            private set
            {
                nodeName = value;
                if (FriendlyName == null)
                {
                    FriendlyName = GetNamePrefix() + " " + Guid.NewGuid().ToString().Substring(0, 4);
                }

                if (GetBoardNode() != null)
                {
                    GetBoardNode().SetName(value);
                }
            }
        }

        public string FriendlyName;

        public abstract float Length { get; }
        public virtual float MaxSpeed => 55.555557f;

        public abstract BoardNode GetBoardNode();
        public abstract string GetNamePrefix();
        public abstract HashSet<Node> GetNeighbours();

        private State allocationState;
        private string nodeName;
        private bool active;
        public bool Destroyed;
        public int UsageCount;
        public bool BuiltFromInventory;

        /// <summary>
        /// Activate runs only on a change from false to true, and Deactivate only on a change from
        /// true to false. The board refreshes on every set.
        /// </summary>
        public bool Active
        {
            get => active;
            set
            {
                var old = active;
                active = value;
                if (!old && active)
                {
                    Activate();
                }

                if (!active & old)
                {
                    Deactivate();
                }

                if (GetBoardNode() != null)
                {
                    GetBoardNode().Refresh();
                }
            }
        }

        /// <summary>
        /// Every set refreshes the board node, even when the value is unchanged.
        /// </summary>
        public virtual State AllocationState
        {
            get => allocationState;
            set
            {
                allocationState = value;
                if (GetBoardNode() != null)
                {
                    GetBoardNode().Refresh();
                }
            }
        }

        /// <summary>
        /// Overrides that skip the base call stop UsageCount from growing.
        /// </summary>
        protected virtual void AfterTrainAdded(Train.Train train)
        {
            UsageCount++;
        }
        
        protected virtual void AfterTrainRemoved(Train.Train train)
        {
        }
        
        public virtual void AfterTrainEntered(Train.Train train)
        {
        }
        
        public virtual void AfterTrainExited(Train.Train train)
        {
        }

        protected virtual void Activate()
        {
        }

        protected virtual void Deactivate()
        {
        }

        /// <summary>
        /// Any state except Shunting becomes Occupied, including Allocated.
        /// </summary>
        public void AddTrain(Train.Train train)
        {
            Trains.Add(train);
            AllocationState = AllocationState == State.Shunting ? State.Shunting : State.Occupied;
            AfterTrainAdded(train);
        }

        /// <summary>
        /// Allocated is kept. Otherwise the state stays as it is while trains remain and becomes
        /// Free when none are left, e.g. a Shunting track losing its last train turns Free.
        /// </summary>
        public void RemoveTrain(Train.Train train)
        {
            Trains.Remove(train);
            AllocationState = AllocationState == State.Allocated ? State.Allocated :
                Trains.Count > 0 ? AllocationState : State.Free;
            AfterTrainRemoved(train);
        }

        public virtual void AfterTrainStopped(Train.Train train)
        {
        }
        
        /// <summary>
        /// Requires Free and active unless the flags waive either check; from is unused here.
        /// </summary>
        public virtual bool CanEnter(Node from, bool allowNonFreeNodes, bool allowInactiveNodes)
        {
            return (allowNonFreeNodes || AllocationState == State.Free) && (allowInactiveNodes || Active);
        }

        /// <summary>
        /// Names take the form Node:&lt;type&gt;:x:y, with the runtime type name by default, e.g. a
        /// Track at (3, 4) gives Node:Track:3:4. Floats are formatted using the current culture.
        /// </summary>
        public void SetName(float x, float y)
        {
            Name = $"Node:{GetNodeRepositoryName()}:{x}:{y}";
        }

        public void SetName(float x, float y, string guid)
        {
            Name = $"Node:{GetNodeRepositoryName()}:{x}:{y}:{guid}";
        }

        protected void SetName(float x, float y, float xx, float yy, int firstAngle)
        {
            Name = $"Node:{GetNodeRepositoryName()}:{x},{y}-{xx},{yy}:{firstAngle}";
        }

        protected virtual string GetNodeRepositoryName()
        {
            return GetType().Name;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Null arguments are ignored; the link is added on both sides.
        /// </summary>
        public static void Connect(Point point, Connection connection)
        {
            if (point == null || connection == null)
            {
                return;
            }

            connection.AddNeighbour(point);
            point.AddConnection(connection);
        }

        public static void Disconnect(Point point, Connection connection)
        {
            if (point == null || connection == null)
            {
                return;
            }

            point.RemoveConnection(connection);
            connection.RemoveNeighbour(point);
        }

        /// <summary>
        /// Clears and returns the first of the track's two end slots that holds a TrackEnd at the
        /// given grid position, or returns null. No connection links are removed.
        /// </summary>
        public static TrackEnd RemoveTrackEnd(Track track, Vector2 at)
        {
            for (int i = 0; i < 2; i++)
            {
                if (track.EndPoints[i] is TrackEnd && track.EndPoints[i].GridPoint == at)
                {
                    var result = track.EndPoints[i] as TrackEnd;
                    track.EndPoints[i] = null;
                    return result;
                }
            }

            return null;
        }

        public virtual ISavedNodeState GetSavedState()
        {
            return new SavedNodeState(this);
        }

        /// <summary>
        /// Compares only the stored names; a null argument gives false.
        /// </summary>
        public bool EqualsByName(Node other)
        {
            if (other == null)
            {
                return false;
            }

            return string.Equals(nodeName, other.nodeName);
        }

        public enum State
        {
            Free,
            Allocated,
            Occupied,
            Shunting,
        }

        /// <summary>
        /// An inactive node stops trains as a track end.
        /// </summary>
        public virtual StopReason ShallTrainStopHere(Train.Train train, Node previousNode)
        {
            if (!active)
            {
                return StopReason.TrackEnd;
            }

            return StopReason.NoStop;
        }

        public virtual bool ShallDisposeTrain(Train.Train train)
        {
            return false;
        }
        public virtual void Destroy()
        {
            // Should be overriden by actual nodes
            Destroyed = true;
        }
    }
}
