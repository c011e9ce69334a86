using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
	public static class MathUtils
	{
		private const float SilenceDecibels = -80f;

		/// <summary>
		/// Gain for a level in decibels, as FMOD counts it: 0 dB gives 1, -20 dB gives 0.1 and -80
		/// dB or less gives silence.
		/// </summary>
		public static float DecibelToLinear(float decibels)
		{
			return decibels <= SilenceDecibels ? 0f : Mathf.Pow(10f, decibels / 20f);
		}

		/// <summary>
		/// Rounds up to a multiple of <paramref name="step"/>: 123 with step 10 gives 130.
		/// </summary>
		public static int Ceiling(double value, int step)
		{
			return (int)(Math.Ceiling(value / step) * step);
		}

		/// <summary>
		/// Length of the polyline through the points in order.
		/// </summary>
		public static float Length(IEnumerable<Vector3> points)
		{
			var length = 0f;
			Vector3? previous = null;
			foreach (var point in points)
			{
				if (previous != null)
				{
					length += Vector3.Distance(previous.Value, point);
				}

				previous = point;
			}

			return length;
		}

		/// <summary>
		/// Maps a value linearly from one range onto another, in whole numbers: 30 from 10..50 onto
		/// 60..100 gives 80.
		/// </summary>
		public static int Map(int value, int fromMin, int fromMax, int toMin, int toMax)
		{
			if (fromMax == fromMin)
			{
				return toMin;
			}

			return (int)((long)(value - fromMin) * (toMax - toMin) / (fromMax - fromMin)) + toMin;
		}

		public static float Map(float value, float fromMin, float fromMax, float toMin, float toMax)
		{
			if (fromMax == fromMin)
			{
				return toMin;
			}

			return (value - fromMin) * (toMax - toMin) / (fromMax - fromMin) + toMin;
		}

		public static double ToMegabytes(long bytes)
		{
			return Math.Round(bytes / (1024.0 * 1024.0), 2);
		}

		/// <summary>
		/// The first four bytes read as a little-endian int, so the same bytes give the same
		/// number on every platform.
		/// </summary>
		public static int BytesToInt(byte[] bytes)
		{
			var result = 0;
			for (var i = 0; i < 4 && bytes != null && i < bytes.Length; i++)
			{
				result |= bytes[i] << (8 * i);
			}

			return result;
		}

		/// <summary>
		/// Travel time over a distance in kilometres at a speed in km/h.
		/// </summary>
		public static TimeSpan DistanceToTime(int distance, int speed)
		{
			return TimeSpan.FromHours((double)distance / speed);
		}

		/// <summary>
		/// Direction of the vector in degrees counterclockwise from the x axis, in 0..360.
		/// </summary>
		public static float GetAngleFromVectorFloat(Vector3 direction)
		{
			var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
			return angle < 0 ? angle + 360f : angle;
		}

		/// <summary>
		/// The decimal digit at <paramref name="place"/> (1, 10, 100...): 47 at place 10 gives 4.
		/// </summary>
		public static int GetDigit(int number, int place)
		{
			return Math.Abs(number) / place % 10;
		}

		/// <summary>
		/// Remainder that is never negative for a positive divisor: -1 mod 10 gives 9.
		/// </summary>
		public static int Mod(this int value, int divisor)
		{
			var remainder = value % divisor;
			return remainder < 0 ? remainder + divisor : remainder;
		}
	}
}
