/*
 * Lets a Process be awaited for its exit code, and lets a Task be awaited without the caller
 * awaiting it.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Utils
{
	public static class AwaitExtensions
	{
		public static TaskAwaiter<int> GetAwaiter(this Process process)
		{
			var tcs = new TaskCompletionSource<int>();
			process.EnableRaisingEvents = true;
			process.Exited += (s, e) => tcs.TrySetResult(process.ExitCode);

			// Checked after subscribing, so a process that had already exited still completes.
			// TrySetResult ignores a second result if both paths fire.
			if (process.HasExited)
			{
				tcs.TrySetResult(process.ExitCode);
			}

			return tcs.Task.GetAwaiter();
		}

		public static async void WrapErrors(this Task task)
		{
			await task;
		}
	}
}
