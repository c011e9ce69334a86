/*
 * Sets up departures from a station through the routing of its two-signal base class, and does
 * nothing until Station is assigned. AutomateDepartureFromStation triggers automation with no
 * further checks. AutomateDepartureAfterTrainEntered first filters out some prototypes and any
 * train whose last visit was to the platform it now stands on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board.Sensor;
using Game.Contract;
using Game.Train;
using UnityEngine;

namespace Game.Railroad.Sensor
{
    public class DepartureSensor : TwoSignalsSensor
    {
        public Station Station;

        public DepartureSensor(Vector2 gridPoint, BoardDepartureSensor boardRoutingSensor) : base(gridPoint,
            boardRoutingSensor)
        {
        }

        public virtual void AutomateDepartureFromStation(Train.Train train)
        {
            if (Station == null)
            {
                return;
            }

            TriggerAutomation(train);
        }

        public virtual void AutomateDepartureAfterTrainEntered(Train.Train train)
        {
            if (Station == null)
            {
                return;
            }

            
            // Prototype trains whose contract stops at every station are left alone; a null
            // contract counts as not stopping everywhere.
            if (train.IsPrototype)
            {
                if (train.Contract?.StopsAtEveryStation ?? false)
                {
                    return;
                }
            }

            // Stays -1 when the train head matches no station track by name.
            int platformNumber = -1;
            foreach (var trackPair in Station.Tracks)
            {
                if (trackPair.Value.EqualsByName(train.Head))
                {
                    platformNumber = trackPair.Key;
                    break;
                }
            }

            // if train last visited this station on the same or an unknown platform, do not depart it
            if (train.LastVisited.Station.Equals(Station) && 
                (platformNumber == -1 || train.LastVisited.PlatformNumber == platformNumber))
            {
                return;
            }
            
            // Example: with a last visit to this station on platform 2, a train whose head is on
            // platform 2 or on no station track is skipped, one on platform 3 triggers, and so
            // does any train last seen at another station.
            TriggerAutomation(train);
        }

        public override string GetNamePrefix()
        {
            return "Departure sensor";
        }

        public override IEnumerable<IConfigTransferable> NeighboursForConfigPaste()
        {
            // Pasting a configuration targets every departure sensor of the same station; Station
            // must be set.
            return Station.DepartureSensors.Values.ToList();
        }
    }
}
