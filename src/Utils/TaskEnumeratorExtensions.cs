using System.Collections;
using System.Threading.Tasks;

namespace Utils
{
	public static class TaskEnumeratorExtensions
	{
		/// <summary>
		/// Lets a coroutine wait for the task. A failed task throws its exception into the
		/// coroutine.
		/// </summary>
		public static IEnumerator AsIEnumerator(this Task task)
		{
			while (!task.IsCompleted)
			{
				yield return null;
			}

			task.GetAwaiter().GetResult();
		}
	}
}
