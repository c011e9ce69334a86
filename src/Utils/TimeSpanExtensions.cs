using System;
using Game.Time;

namespace Utils
{
	public static class TimeSpanExtensions
	{
		/// <summary>
		/// The time plus <paramref name="offset"/>, rounded up to a whole minute.
		/// </summary>
		public static TimeSpan CeilToNextMinute(this TimeSpan time, TimeSpan offset = default)
		{
			return TimeController.CeilToNextMinute(time, offset);
		}
	}
}
