using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Utils
{
	/// <summary>
	/// Completed by a coroutine. The awaiting method continues inside that coroutine, so on the
	/// main thread.
	/// </summary>
	public class CoroutineAwaiter<T> : INotifyCompletion
	{
		private Action continuation;
		private Exception exception;
		private T result;

		public bool IsCompleted { get; private set; }

		public T GetResult()
		{
			if (exception != null)
			{
				ExceptionDispatchInfo.Capture(exception).Throw();
			}

			return result;
		}

		public void OnCompleted(Action continuation)
		{
			if (IsCompleted)
			{
				continuation();
				return;
			}

			this.continuation += continuation;
		}

		public void Complete(T result, Exception exception)
		{
			this.result = result;
			this.exception = exception;
			IsCompleted = true;
			var pending = continuation;
			continuation = null;
			pending?.Invoke();
		}
	}
}
