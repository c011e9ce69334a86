/*
 * Plain serializable x, y, z struct that converts implicitly to and from Unity's Vector3, so it
 * can be assigned and read wherever a Vector3 is expected.
 */
using UnityEngine;

namespace Utils
{
	[System.Serializable]
	public struct SerializableVector3
	{
		public float x;
		public float y;
		public float z;
		
		public SerializableVector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public override string ToString()
		{
			return $"[{x}, {y}, {z}]";
		}

		public static implicit operator Vector3(SerializableVector3 rValue)
		{
			return new Vector3(rValue.x, rValue.y, rValue.z);
		}

		public static implicit operator SerializableVector3(Vector3 rValue)
		{
			return new SerializableVector3(rValue.x, rValue.y, rValue.z);
		}
	}
}
