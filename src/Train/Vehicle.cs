/*
 * Defines the base for train vehicles and copies vehicle lists by saving each vehicle's kind and
 * then loading a new instance of that kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;

namespace Game.Train
{
    public abstract class Vehicle
    {
        public abstract bool HasControlPost { get; }

        public abstract char GetChar();

        /// <summary>
        /// Deep copies the given list of vehicles (typically a prototype), optionally reverses 
        /// the vehicles (so front car becomes the last and vice versa)
        /// </summary>
        public static List<Vehicle> DeepCopy(List<Vehicle> prototypeVehicles, bool reverse)
        {
            // Each copy is a newly built vehicle of the same kind, so only the kind carries over
            // from the prototype.
            var vehicles = prototypeVehicles
                .Select(vehicle => new SavedVehicle(vehicle).Load())
                .ToList();

            if (reverse)
            {
                // Reversal acts on the new list and leaves the order of the prototype list as it
                // was.
                vehicles.Reverse();
            }

            return vehicles;
        }

        [Serializable]
        public class SavedVehicle
        {
            private readonly VehicleType type;

            /// <summary>
            /// Leaves type at its default value, Passenger.
            /// </summary>
            private SavedVehicle()
            {
            }

            public SavedVehicle(Vehicle vehicle)
            {
                // Kinds are checked in order, and a vehicle that is none of the three throws.
                if (vehicle is PassengerCar)
                {
                    type = VehicleType.Passenger;
                }
                else if (vehicle is CargoCar)
                {
                    type = VehicleType.Cargo;
                }
                else if (vehicle is Locomotive)
                {
                    type = VehicleType.Locomotive;
                }
                else
                {
                    throw new Exception("Cannot save type " + vehicle);
                }
            }

            public Vehicle Load()
            {
                // Each kind maps back to a new instance built with its parameterless constructor.
                switch (type)
                {
                    case VehicleType.Cargo:
                        return new CargoCar();
                    case VehicleType.Passenger:
                        return new PassengerCar();
                    case VehicleType.Locomotive:
                        return new Locomotive();
                }

                // Reached only when type holds a value outside the three enum members.
                throw new Exception("Cannoed load vehicel type " + type);
            }

            private enum VehicleType
            {
                Passenger,
                Cargo,
                Locomotive,
            }
        }
    }
}
