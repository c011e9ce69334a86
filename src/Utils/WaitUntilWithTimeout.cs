using System;
using UnityEngine;

namespace Utils
{
	public class WaitUntilWithTimeout : CustomYieldInstruction
	{
		public bool TimedOut { get; private set; }
		private readonly Func<bool> predicate;

		/// <summary>
		/// The predicate is evaluated every frame until it returns true or the timeout elapses.
		/// </summary>
		public override bool keepWaiting => !predicate.Invoke() && !TimedOut;

		/// <summary>
		/// Example usage:
		/// yield return new WaitUntilWithTimeout(() => just_any_func() == true, 3);
		/// Now the waiting will stop either when the function passed returns true or after 3 seconds.
		/// Just check the TimedOut property, is it true then you've not achieved your goal in this time
		/// </summary>
		public WaitUntilWithTimeout(Func<bool> predicate, float timeoutSeconds)
		{
			this.predicate = predicate;
			// The interval is in milliseconds, and Elapsed is raised on a thread-pool thread, not
			// the main thread.
			var t = new System.Timers.Timer(timeoutSeconds*1000);
			t.Elapsed += TimerElapsed;
			t.Enabled = true;
		}

		private void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Disposing the timer stops it after its first firing, so TimedOut is set once.
			TimedOut = true;
			(sender as System.Timers.Timer)?.Dispose();
		}
	}
}
