/*
 * Saved state shared by auto-signal sensors: it records the semaphore as a name reference and
 * restores it on load after the base node state. A non-free allocation state is moved from the
 * sensor to its container.
 */
using System;
using UnityEngine;

namespace Game.Railroad.Sensor
{
    [Serializable]
    public class SavedAutoSignalSensorState : SavedNodeState
    {
        public readonly SavedNodeNameReference Semaphore = null;

        protected SavedAutoSignalSensorState()
        {
        } // needed for deserialization

        public SavedAutoSignalSensorState(AutoSignalSensor autoSignalSensor) : base(
            autoSignalSensor)
        {
            if (autoSignalSensor.Semaphore != null)
            {
                Semaphore = new SavedNodeNameReference(autoSignalSensor.Semaphore);
            }
        }

        public override void Load(Node toNode, INodeRepository nodeRepository)
        {
            base.Load(toNode, nodeRepository);

            if (!(toNode is AutoSignalSensor autoSignalSensor))
            {
                return;
            }

            // When the sensor sits in a TrackAccessoryContainer, a non-free saved state goes to
            // the container and the sensor is marked Free; outside a container nothing is changed
            // here.
            if (allocationState != Node.State.Free)
            {
                if (autoSignalSensor.BelongsTo is TrackAccessoryContainer trackAccessoryContainer)
                {
                    trackAccessoryContainer.AllocationState = allocationState;
                    autoSignalSensor.AllocationState = Node.State.Free;
                }
            }

            if (Semaphore == null)
            {
                return;
            }

            // Goes through the Semaphore setter, so CheckConfiguration runs when the value
            // differs.
            autoSignalSensor.Semaphore = (Semaphore)Semaphore.GetNode();
        }
    }
}
