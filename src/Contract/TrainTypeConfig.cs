/*
 * Maps each TrainType to its fixed traits: localized name and prefix, car counts, top speed, a
 * duration factor and whether it runs in both directions, with 0 or false for types not listed.
 * Two checks compare an existing train against these traits: its vehicle list against a freshly
 * built reference list for the type, and its max speed against the table.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.Schedule;
using Game.Train;

namespace Game.Contract
{
    public static class TrainTypeConfig
    {
        public static string Name(TrainType type)
        {
            return Ctx.Deps.LocalizationController.LocalizeTrainType(type);
        }

        public static string Prefix(TrainType type)
        {
            return Ctx.Deps.LocalizationController.LocalizeTrainTypePrefix(type);
        }

        public static int CargoCars(TrainType type) => type switch
        {
            TrainType.FREIGHT => 4,
            _ => 0
        };

        public static int PassengerCars(TrainType type) => type switch
        {
            TrainType.IC => 5,
            TrainType.REG => 4,
            TrainType.COMMUTER => 3,
            TrainType.URBAN => 1,
            _ => 0
        };

        public static int MaxSpeed(TrainType type) => type switch
        {
            TrainType.FREIGHT => 80,
            TrainType.IC => 200,
            TrainType.REG => 160,
            TrainType.COMMUTER => 120,
            TrainType.URBAN => 100,
            _ => 0
        };

        /// <summary>
        /// IC gets 1.63; every other type leaves durations unscaled.
        /// </summary>
        public static double DurationFactor(TrainType type) => type switch
        {
            TrainType.IC => 1.63,
            _ => 1
        };

        public static bool Bidirectional(TrainType type) => type switch
        {
            TrainType.COMMUTER => true,
            TrainType.URBAN => true,
            _ => false
        };

        /// <summary>
        /// Builds the reference vehicles for the type with TrainBuilder.ConstructVehicles and
        /// compares the GetChar values of both lists in order, so the same vehicles in a different
        /// order or count do not match.
        /// </summary>
        public static bool VehiclesMatchType(List<Vehicle> vehicles, TrainType trainType)
        {
            var built = TrainBuilder.ConstructVehicles(trainType);

            var a = built.Select(vehicle => vehicle.GetChar());
            var b = vehicles.Select(v => v.GetChar());

            return a.SequenceEqual(b);
        }

        /// <summary>
        /// Exact float comparison against the integer table value: 160f matches REG but 159.9f does
        /// not, and an unlisted type matches only 0.
        /// </summary>
        public static bool MaxSpeedMatchesType(float maxSpeed, TrainType trainType)
        {
            return maxSpeed == MaxSpeed(trainType);
        }
    }
}
