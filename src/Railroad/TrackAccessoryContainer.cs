/*
 * Holds up to one arrival sensor and one routing sensor at a single grid point, with zero length
 * and no board node. When a train enters, the arrival sensor gets the first chance to act, and the
 * routing sensor runs only if the arrival sensor reports it did nothing. If the container was
 * given an autoblock, adding a two-signal sensor assigns that sensor to the autoblock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Railroad.Sensor;
using UnityEngine;
using Utils;

namespace Game.Railroad
{
    public class TrackAccessoryContainer : Point
    {
        public override Vector2 GridPoint { get; }

        public override float Length => 0;

        /// <summary>
        /// A new list is built on each read, with the arrival sensor first and empty slots filtered
        /// out.
        /// </summary>
        public IEnumerable<TrackAccessory> TrackAccessories => new List<TrackAccessory> { ArrivalSensor, RoutingSensor }.Where(ObjectUtils.NotNull);
        public AutoBlock? AutoBlock { get; }

        public ArrivalSensor? ArrivalSensor { get; private set; }

        public RoutingSensor? RoutingSensor { get; private set; }

        public TrackAccessoryContainer(Vector2 point, AutoBlock? autoBlock = null)
        {
            GridPoint = point;
            AutoBlock = autoBlock;
        }

        public override BoardNode? GetBoardNode() { return null; }

        public override string GetNamePrefix() { return "Track accessory container"; }

        public override void AfterTrainEntered(Train.Train train)
        {
            TriggerAutomation(train);
        }

        public void TriggerAutomation(Train.Train train)
        {
            // A missing arrival sensor yields false through ??, so the routing sensor still runs.
            if (ArrivalSensor?.TriggerAutomation(train) ?? false)
            {
                return;
            }
            RoutingSensor?.TriggerAutomation(train);
        }

        public void AddTrackAccessory(TrackAccessory trackAccessory)
        {
            // A new sensor replaces any existing one of the same kind; any other accessory type
            // throws.
            switch (trackAccessory)
            {
                case ArrivalSensor sensor:
                    ArrivalSensor = sensor;
                    break;
                case RoutingSensor sensor:
                    RoutingSensor = sensor;
                    break;
                default:
                    throw new ArgumentException($"{trackAccessory.GetType()} not supported");
            }

            // Autoblock assignment happens only when an autoblock exists and the accessory is a
            // TwoSignalsSensor.
            if (AutoBlock != null && trackAccessory is TwoSignalsSensor accessory)
            {
                accessory.AssignToConnection(AutoBlock);
            }
        }

        public void RemoveTrackAccessory(TrackAccessory trackAccessory)
        {
            // The slot is cleared by type, not by identity, so passing any sensor of that kind
            // empties the slot.
            switch (trackAccessory)
            {
                case ArrivalSensor _:
                    ArrivalSensor = null;
                    break;
                case RoutingSensor _:
                    RoutingSensor = null;
                    break;
                default:
                    throw new ArgumentException($"{trackAccessory.GetType()} not supported");
            }
        }

        public bool IsEmpty() => ArrivalSensor == null && RoutingSensor == null;   
    }
}
