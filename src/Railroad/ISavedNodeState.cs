/*
 * Declares a saved node state that loads itself into a Node, with an INodeRepository passed in.
 * MessagePack serializes it as a union of eight subtypes.
 */
using MessagePack;

namespace Game.Railroad
{
    /// <summary>
    /// Keys 0 to 7 are stored in serialized data to select the subtype, so each existing key must
    /// keep its type.
    /// </summary>
    [Union(0, typeof(SavedNodeState))]
    [Union(1, typeof(SavedSemaphoreState))]
    [Union(2, typeof(SavedSwitchState))]
    [Union(3, typeof(Sensor.SavedAutoSignalSensorState))]
    [Union(4, typeof(Sensor.SavedArrivalSensorState))]
    [Union(5, typeof(Sensor.SavedRoutingSensorState))]
    [Union(6, typeof(SavedConnectionState))]
    [Union(7, typeof(SavedCoachYardState))]
    public interface ISavedNodeState
    {
        void Load (Node toNode, INodeRepository nodeRepository);
    }
}
