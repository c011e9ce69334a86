/*
 * Base for sensors bound to one semaphore at a fixed grid point, with zero track length. Changing
 * the semaphore reruns CheckConfiguration. IsSignalOk drops a destroyed semaphore and accepts only
 * auto signals, and IsTrainEligible filters trains before derived sensors act on them. PasteConfig
 * and IsConfigTransferable accept any saved auto-signal sensor state.
 */
using System.Collections.Generic;
using Game.Contract;
using Game.Schedule;
using Game.Train;
using UnityEngine;

namespace Game.Railroad.Sensor
{
    public abstract class AutoSignalSensor : TrackAccessory
    {
        private readonly Vector2 gridPoint;
        protected Semaphore semaphore;
        public virtual Semaphore Semaphore
        {
            get => semaphore;
            set
            {
                if (semaphore == value)
                {
                    return;
                }

                semaphore = value;
                CheckConfiguration();
            }
        }

        public override Vector2 GridPoint => gridPoint;

        public override float Length => 0;

        protected AutoSignalSensor(AccessoryType type, Vector2 gridPoint) : base(type)
        {
            this.gridPoint = gridPoint;
        }

        public virtual bool IsSignalOk()
        {
            // Clears the field, not the property, so dropping a destroyed semaphore does not
            // trigger CheckConfiguration.
            if (Semaphore != null && Semaphore.Destroyed)
            {
                semaphore = null;
            }
            
            return Semaphore != null && Semaphore.Type == Semaphore.SemaphoreType.Auto;
        }

        protected virtual bool IsTrainEligible(Train.Train train)
        {
            // Rejects only an urban prototype train on a trial contract that still has a next
            // station visit; every other train passes.
            if (train.TrainType == TrainType.URBAN)
            {
                if (train.Contract?.Status == ContractStatus.TRIAL)
                {
                    if (train.IsPrototype && train.NextStationVisit() != null)
                    {
                        return false; // don't show the free trial train in city stations
                    }
                }
            }

            return true;
        }

        public override void PasteConfig(ISavedNodeState savedState)
        {
            // A state with no semaphore reference, or one that does not resolve to a Semaphore,
            // sets Semaphore to null.
            Semaphore =
                (savedState as SavedAutoSignalSensorState)?.Semaphore?.GetNode() as Semaphore;
        }

        public override bool IsConfigTransferable(ISavedNodeState savedState)
        {
            return savedState is SavedAutoSignalSensorState;
        }

        public override IEnumerable<IConfigTransferable> NeighboursForConfigPaste()
        {
            return null; // not implemented
        }
    }
}
