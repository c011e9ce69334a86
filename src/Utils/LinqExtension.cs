using System;
using System.Collections.Generic;

namespace Utils
{
	public static class LinqExtension
	{
		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (var item in source)
			{
				action(item);
			}
		}

		public static bool IsNullOrEmpty<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
		{
			return dictionary == null || dictionary.Count == 0;
		}
	}
}
