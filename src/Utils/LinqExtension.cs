/*
 * Treats a null dictionary the same as an empty one.
 */
using System.Collections.Generic;

namespace Utils
{
	public static class LinqExtension
	{
		public static bool IsNullOrEmpty<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
		{
			return dictionary == null || dictionary.Count == 0;
		}
	}
}
