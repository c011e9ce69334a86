using System;
using System.Collections;
using UnityEngine;

namespace Utils
{
	/// <summary>
	/// Lets async methods await what coroutines yield. Awaiting starts a coroutine, so it must
	/// happen on the main thread, and the method continues on the main thread.
	/// </summary>
	public static class IEnumeratorAwaitExtensions
	{
		public static CoroutineAwaiter<object> GetAwaiter(this YieldInstruction instruction)
		{
			return GetAwaiter(YieldOnce(instruction));
		}

		/// <summary>
		/// The result is the routine's last yielded value; for an addressable load that is the
		/// loaded object. An exception from the routine is thrown at the await.
		/// </summary>
		public static CoroutineAwaiter<object> GetAwaiter(this IEnumerator routine)
		{
			var awaiter = new CoroutineAwaiter<object>();
			AsyncCoroutineRunner.Instance.StartCoroutine(Run(routine, awaiter));
			return awaiter;
		}

		private static IEnumerator YieldOnce(YieldInstruction instruction)
		{
			yield return instruction;
		}

		private static IEnumerator Run(IEnumerator routine, CoroutineAwaiter<object> awaiter)
		{
			while (true)
			{
				bool moved;
				try
				{
					moved = routine.MoveNext();
				}
				catch (Exception e)
				{
					awaiter.Complete(null, e);
					yield break;
				}

				if (!moved)
				{
					break;
				}

				yield return routine.Current;
			}

			awaiter.Complete(routine.Current, null);
		}
	}
}
