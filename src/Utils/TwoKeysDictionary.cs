using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Utils
{
	/// <summary>
	/// Stores values under an ordered pair of keys, so (a, b) and (b, a) are separate entries.
	/// </summary>
	public class TwoKeysDictionary<K, V> : IEnumerable<V>
	{
		private readonly Dictionary<K, Dictionary<K, V>> cache = new Dictionary<K, Dictionary<K, V>>();

		/// <summary>
		/// Indicates whether combination of two keys is used to store a value
		/// </summary>
		public bool Contains(K origin, K destination)
		{
			if (!cache.ContainsKey(origin)) return false;
			return cache[origin].ContainsKey(destination);
		}
		
		public V Get(K origin, K destination)
		{
			// Throws KeyNotFoundException if either key is absent, so call Contains first when
			// unsure.
			return cache[origin][destination];
		}
		
		public void Add(K origin, K destination, V value)
		{
			if (!cache.ContainsKey(origin))
				cache[origin] = new Dictionary<K, V>();

			// Adding an existing pair overwrites its value instead of adding a second one.
			cache[origin][destination] = value;
		}
		
		public void Clear()
		{
			cache.Clear();
		}

		/// <summary>
		/// Loose all keys and returns values as one common array.
		/// </summary>
		public IEnumerator<V> GetEnumerator()
		{
			// Yields values only, grouped by first key.
			return cache.Values.SelectMany(vs => vs.Values).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
