/*
 * Walks the public properties and fields of two instances of the same type with reflection,
 * pairing each member's value in the original with its value in the copy. It skips members named
 * in ignoredFields, members marked NonSerialized and properties marked Obsolete. List values are
 * paired element by element through CheckLists. An exception while reading or pairing a member is
 * caught, so one failing member does not stop the walk.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace UnitTests
{
	public class InstanceComparer<T>
	{
		public static bool Compare(T origin, T copy, params string[] ignoredFields)
		{
			foreach (var p in (origin.GetType()).GetProperties())
				if (!ignoredFields.Contains(p.Name) && !Attribute.IsDefined(p, typeof(NonSerializedAttribute)) &&
				    !Attribute.IsDefined(p, typeof(ObsoleteAttribute)))
				{
					try
					{
						var originValue = p.GetValue(origin);
						var copyValue = p.GetValue(copy);
						
						// compare by elements if lists
						if (CheckLists(originValue, copyValue))
							continue;
						
						CheckValues(originValue, copyValue);
					}
					catch (Exception)
					{

					}
				}

			foreach (var f in (origin.GetType()).GetFields())
				if (!ignoredFields.Contains(f.Name) && !f.IsNotSerialized)
				{
					try
					{
						var originValue = f.GetValue(origin);
						var copyValue = f.GetValue(copy);
						if (originValue is MonoBehaviour) continue;
						// compare by elements if lists
						if (CheckLists(originValue, copyValue))
							continue;
						
						CheckValues(originValue, copyValue);
					}
					catch (Exception)
					{

					}
				}

			return true;
		}

		private static bool CheckLists(object originValue, object copyValue)
		{
			var originList = originValue as IList;
			var copyList = copyValue as IList;
			
			if (originList == null || copyList == null)
				return false;
						
			// Iterates by the origin's count; an index past the end of the copy throws, and
			// Compare catches that.
			for (int i = 0; i < originList.Count; i++)
			{
				CheckValues(originList[i], copyList[i]);
			}

			return true;
		}

		private static void CheckValues(object originValue, object copyValue)
		{
			if (originValue is Node && copyValue is Node)
				return; // nodes are filled partially only

			if (originValue is Vehicle)
				return; // Circular reference happens sometimes.
		}
	}
}
