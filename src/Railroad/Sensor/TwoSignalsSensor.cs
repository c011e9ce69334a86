/*
 * Routing sensor served by two semaphores, one for each grid direction, instead of a single
 * signal. Triggering tries east and then west for a path to the chosen route. It reverses the
 * train when the train is not heading toward the semaphore that got the path. Validity needs every
 * configured connection to be reachable from the two semaphores together.
 */
using System.Linq;
using Game.Board.Sensor;
using Game.Context;
using Game.Schedule;
using Game.Train;
using UnityEngine;

namespace Game.Railroad.Sensor {
    public abstract class TwoSignalsSensor : RoutingSensor {
        public Semaphore SemaphoreEast;
        public Semaphore SemaphoreWest;

        protected TwoSignalsSensor(Vector2 gridPoint, BoardRoutingSensor boardRoutingSensor) :
                base(gridPoint, boardRoutingSensor) {
        }

        /// <summary>
        /// One Auto semaphore on either side is enough.
        /// </summary>
        public override bool IsSignalOk() {
            if (SemaphoreEast != null && SemaphoreEast.Type == Semaphore.SemaphoreType.Auto) return true;
            return SemaphoreWest != null && SemaphoreWest.Type == Semaphore.SemaphoreType.Auto;
        }

        /// <summary>
        /// Each semaphore endpoint fills the east or west slot according to its grid direction;
        /// when both face the same way, the second one wins.
        /// </summary>
        public void AssignToConnection(Connection connection) {
            if (connection.EndPoints[0] != null) {
                if (connection.EndPoints[0] is Semaphore semaphore) {
                    if (semaphore.GridDirection.IsEast)
                        SemaphoreEast = semaphore;
                    else
                        SemaphoreWest = semaphore;
                }
            }

            if (connection.EndPoints[1] != null) {
                if (connection.EndPoints[1] is Semaphore semaphore) {
                    if (semaphore.GridDirection.IsEast)
                        SemaphoreEast = semaphore;
                    else
                        SemaphoreWest = semaphore;
                }
            }

            CheckConfiguration();
        }

        /// <summary>
        /// No signal check comes first here; each semaphore's Auto type is checked when a path is
        /// attempted.
        /// </summary>
        public override bool TriggerAutomation(Train.Train train) {
            if (!IsTrainEligible(train)) return false;

            Semaphore semaphore = null;

            var config = Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AdvancedRoutingSensor)
                    ? OverrideConfiguration[train.TrainType]
                    : BaseConfiguration;
            var nextStationVisit = train.NextStationVisit();
            if (nextStationVisit != null) {
                if (config.RoutingTable.ContainsKey(nextStationVisit.Station)) {
                    semaphore = CreatePathFromOneOfSemaphores(config.RoutingTable[nextStationVisit.Station]);
                } else if (config.OthersRoute != null) {
                    semaphore = CreatePathFromOneOfSemaphores(config.OthersRoute);
                }
            } else {
                // Trains made only of locomotives skip the finished-schedule route, as does a
                // train with no vehicles, since All is true on an empty sequence.
                if (config.FinishedScheduleRoute != null && !train.Vehicles.All(vehicle => vehicle is Locomotive)) {
                    semaphore = CreatePathFromOneOfSemaphores(config.FinishedScheduleRoute);
                }
            }

            if (semaphore == null) return false;

            if (!train.HeadsTowards.Equals(semaphore))
                train.ReverseAsap(false);

            return true;
        }

        /// <summary>
        /// East goes first. A semaphore counts only if it is Auto and CreatePath returns non-null,
        /// and the one used is returned.
        /// </summary>
        private Semaphore CreatePathFromOneOfSemaphores(Connection pathTo) {
            if (SemaphoreEast != null && SemaphoreEast.Type == Semaphore.SemaphoreType.Auto &&
                Ctx.Deps.GameControllers.RoutingController.CreatePath(SemaphoreEast, pathTo, false, false) != null) {
                return SemaphoreEast;
            }

            if (SemaphoreWest != null && SemaphoreWest.Type == Semaphore.SemaphoreType.Auto &&
                Ctx.Deps.GameControllers.RoutingController.CreatePath(SemaphoreWest, pathTo, false, false) != null) {
                return SemaphoreWest;
            }

            return null;
        }

        public override bool IsConfigurationValid() {
            if (!IsSignalOk()) return false;
            
            if (Ctx.Deps.CurrentMode == GameMode.Editor)
                return true;

            // West runs first and removes what it reaches from the shared set, so east only has to
            // cover the rest. For example, with {C1,C2,C3} required, west reaching C1 and C2
            // returns false and leaves {C3}; east reaching C3 then returns true.
            var requiredDestinations = RoutingDestinations();

            if (ClearReachableConnections(requiredDestinations, SemaphoreWest)) return true;

            if (ClearReachableConnections(requiredDestinations, SemaphoreEast)) return true;

            return false;
        }
    }
}
