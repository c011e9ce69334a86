/*
 * Serializable snapshot of an arrival sensor that stores the station by name, the raw advanced
 * flag and each routing entry with its platform number. Load first applies the semaphore state
 * through the base class, then resolves the station and sets the advanced flag, both of which
 * reset the sensor's list. After that it rebuilds the list from the saved entries, or from the
 * obsolete DefaultPlatform when no list was saved and advanced mode is off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

namespace Game.Railroad.Sensor
{
    [Serializable]
    public class SavedArrivalSensorState : SavedAutoSignalSensorState
    {
        /// <summary>
        /// Resolved through the station repository on load; null when the sensor had no station.
        /// </summary>
        public readonly string StationName;

        /// <summary>
        /// Single default platform from older saves, read only when no saved list exists and
        /// advanced mode is off; 0 means none.
        /// </summary>
        [Obsolete]
        public readonly int DefaultPlatform;

        public readonly bool UsingAdvancedConfig;

        /// <summary>
        /// Stores the platform by its StationNumber, which Load uses as the key into the station's
        /// Tracks.
        /// </summary>
        public class SavedAdvancedArrivalSensorConfig
        {
            public bool RoutingEnabled;
            public bool RouteAnyTrains;
            public bool RoutePassTroughTrains;
            public int PlatformNumber;

            private SavedAdvancedArrivalSensorConfig()
            {
            }

            public SavedAdvancedArrivalSensorConfig(
                ArrivalSensor.AdvancedArrivalSensorConfig advancedArrivalSensorConfig)
            {
                RouteAnyTrains = advancedArrivalSensorConfig.RouteAnyTrains;
                RoutePassTroughTrains = advancedArrivalSensorConfig.RoutePassTroughTrains;
                PlatformNumber = advancedArrivalSensorConfig.Platform.StationNumber;
            }

            public ArrivalSensor.AdvancedArrivalSensorConfig Load(Station arrivalSensorStation)
            {
                // PlatformNumber must be a key of the given station's Tracks.
                return new ArrivalSensor.AdvancedArrivalSensorConfig(RouteAnyTrains, RoutePassTroughTrains,
                    arrivalSensorStation.Tracks[PlatformNumber]);
            }
        }

        public readonly List<SavedAdvancedArrivalSensorConfig> SavedSensorConfiguration;    

        private SavedArrivalSensorState()
        {
        } // Preventing serialization errors

        /// <summary>
        /// Takes the advanced flag as an argument, so the caller chooses between the raw field and
        /// the property; ArrivalSensor passes its raw field.
        /// </summary>
        public SavedArrivalSensorState(ArrivalSensor arrivalSensor, bool usingAdvancedConfig) : base(
            arrivalSensor)
        {
            if (arrivalSensor.Station != null)
            {
                StationName = arrivalSensor.Station.Name;
            }

            UsingAdvancedConfig = usingAdvancedConfig;
            SavedSensorConfiguration = new List<SavedAdvancedArrivalSensorConfig>();
            arrivalSensor.AdvancedConfiguration.ForEach(config =>
            {
                SavedSensorConfiguration.Add(new SavedAdvancedArrivalSensorConfig(config));
            });
        }

        /// <summary>
        /// Order matters: setting Station and then the advanced flag each reset the sensor's list,
        /// so the saved entries are applied last and replace what ResetConfiguration built.
        /// </summary>
        public override void Load(Node toNode, INodeRepository nodeRepository)
        {
            base.Load(toNode, nodeRepository);

            if (!(toNode is ArrivalSensor arrivalSensor))
            {
                return;
            }

            // Without a saved station name the sensor keeps its current station and list, and only
            // the base state is applied.
            if (StationName == null)
            {
                return;
            }

            arrivalSensor.Station = Game.Context.Ctx.Deps.StationRepository.GetStationByName(StationName);
            arrivalSensor.SetUsingAdvancedConfiguration(UsingAdvancedConfig);

            // Older save format with no list and simple mode: DefaultPlatform 2 gives one entry
            // for Tracks[2] with both flags on, and 0 leaves the list empty.
            if (SavedSensorConfiguration == null && !UsingAdvancedConfig)
            {
                arrivalSensor.AdvancedConfiguration = new List<ArrivalSensor.AdvancedArrivalSensorConfig>();
                if (DefaultPlatform != 0)
                {
                    arrivalSensor.AdvancedConfiguration.Add(new ArrivalSensor.AdvancedArrivalSensorConfig(
                        true, true,
                        arrivalSensor.Station.Tracks[DefaultPlatform]));
                }

                return;
            }

            // An empty saved list or an unresolved station leaves an empty list, even in advanced
            // mode.
            arrivalSensor.AdvancedConfiguration = new List<ArrivalSensor.AdvancedArrivalSensorConfig>();
            if (SavedSensorConfiguration != null)
            {
                if (SavedSensorConfiguration.Any() && arrivalSensor.Station != null) 
                {
                    SavedSensorConfiguration.ForEach(config =>
                    {
                        arrivalSensor.AdvancedConfiguration.Add(config.Load(arrivalSensor.Station));
                    });
                }
            }
        }
    }
}
