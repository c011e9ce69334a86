/*
 * Serializes a Vector3 as three floats under the keys x, y and z and rebuilds it from them.
 */
using System.Runtime.Serialization;
using UnityEngine;

namespace Serialization
{
    /// <summary>
    /// A serialization surrogate for UnityEngine.Vector3 values, storing and restoring their x, y and z components.
    /// </summary>
    public class Vector3SerializationSurrogate : ISerializationSurrogate
    {
        public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context)
        {
            Vector3 v3 = (Vector3)obj;
            info.AddValue("x", v3.x);
            info.AddValue("y", v3.y);
            info.AddValue("z", v3.z);
        }

        /// <summary>
        /// Vector3 is a struct, so setting fields changes only the unboxed copy; the value is
        /// reboxed and returned so the deserialized object carries the new components.
        /// </summary>
        public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            Vector3 v3 = (Vector3)obj;
            v3.x = (float)info.GetValue("x", typeof(float));
            v3.y = (float)info.GetValue("y", typeof(float));
            v3.z = (float)info.GetValue("z", typeof(float));
            obj = v3;
            return obj;
        }
    }
}
