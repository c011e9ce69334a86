/*
 * Maps type names read from a serialized stream onto current type names by plain substring
 * replacement, then resolves each one with Type.GetType against the assembly named in the stream.
 */
using System;
using System.Runtime.Serialization;

namespace Game.Level
{
    internal sealed class RailRouteDeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Replacements run in order on the full type name; a name that matches no pattern
            // passes through unchanged, and a name that cannot be resolved makes Type.GetType
            // return null.
            typeName = typeName
                .Replace("Game.Narration.", "Game.Narrations.")
                .Replace("SavedNodeReference", "SavedNodeFull")
                .Replace("SavedStationSelectorState", "SavedRoutingSensorState")
                .Replace("SavedPlatformSelectorState", "SavedArrivalSensorState");
            var typeToDeserialize = string.Format("{0}, {1}", typeName, assemblyName);
            return Type.GetType(typeToDeserialize);
        }
    }
}
