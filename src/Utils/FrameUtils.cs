using UnityEngine;

namespace Utils
{
	public static class FrameUtils
	{
		private static int nextFreeFrame;
		private static int lastRequestFrame;

		/// <summary>
		/// Waits for a frame no other caller has been given, so many list items each do their heavy
		/// work on a frame of their own: three calls in one frame resume on the next three frames.
		/// </summary>
		public static CustomYieldInstruction WaitForOwnFrame()
		{
			// A frame counter that went back means the engine restarted, so earlier frames are free.
			if (Time.frameCount < lastRequestFrame)
			{
				nextFreeFrame = 0;
			}

			lastRequestFrame = Time.frameCount;
			var frame = Mathf.Max(Time.frameCount + 1, nextFreeFrame);
			nextFreeFrame = frame + 1;
			return new WaitUntil(() => Time.frameCount >= frame);
		}
	}
}
