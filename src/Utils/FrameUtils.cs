using UnityEngine;

namespace Utils
{
	public static class FrameUtils
	{
		private static int nextFreeFrame;

		/// <summary>
		/// Waits for a frame no other caller has been given, so many list items each do their heavy
		/// work on a frame of their own: three calls in one frame resume on the next three frames.
		/// </summary>
		public static CustomYieldInstruction WaitForOwnFrame()
		{
			var frame = Mathf.Max(Time.frameCount + 1, nextFreeFrame);
			nextFreeFrame = frame + 1;
			return new WaitUntil(() => Time.frameCount >= frame);
		}
	}
}
