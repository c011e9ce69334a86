/*
 * Priority queue that keeps first-in-first-out order among equal priorities. The sorted dictionary
 * puts the lowest priority number first, and each entry holds a queue of items.
 */
using System.Collections.Generic;
using System.Linq;

namespace Utils
{
	public class PriorityQueue<T>
	{
		private SortedDictionary<int, Queue<T>> queue = new SortedDictionary<int, Queue<T>>();

		public void Add(T item, int priority)
		{
			if (!queue.ContainsKey(priority))
			{
				queue[priority] = new Queue<T>();
			}
			
			queue[priority].Enqueue(item);
		}

		public int PeekPriority()
		{
			return queue.First().Key;
		}

		public T Dequeue()
		{
			if (IsEmpty())
			{
				return default;
			}

			var first = queue.First();
			var item = first.Value.Dequeue();

			// Empty buckets are removed, so IsEmpty and PeekPriority only see priorities that
			// still hold items.
			if (first.Value.Count == 0)
			{
				queue.Remove(first.Key);
			}
			
			return item;
		}

		public bool IsEmpty()
		{
			return queue.Count == 0;
		}
	}
}
