using System;
using System.Collections.Generic;

namespace Game
{
	/// <summary>
	/// In the game's root namespace, so every game file reaches it without an import.
	/// </summary>
	public static class EnumerableExtensions
	{
		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (var item in source)
			{
				action(item);
			}
		}
	}
}
