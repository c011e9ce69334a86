using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils
{
	public static class RandomUtils
	{
		/// <summary>
		/// Shared generator of the helpers below. Replacing it with a seeded one makes their draws
		/// repeat for the same seed.
		/// </summary>
		public static System.Random Random { get; set; } = new System.Random();

		/// <summary>
		/// A normal draw around <paramref name="mean"/>, rounded to a whole number and never below
		/// zero, since every caller draws an amount of money.
		/// </summary>
		public static int GaussianRounded(double mean, double standardDeviation)
		{
			// Box-Muller; 1 - NextDouble() lies in (0, 1], so the logarithm is finite.
			var u1 = 1.0 - Random.NextDouble();
			var u2 = Random.NextDouble();
			var normal = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2.0 * Math.PI * u2);
			return Math.Max(0, (int)Math.Round(mean + standardDeviation * normal));
		}

		/// <summary>
		/// Index drawn with probability proportional to its weight: weights {2, 0, 1} give 0 two
		/// times in three and never 1.
		/// </summary>
		/// <exception cref="WheelFailedException">No weight is positive, or one is negative or not a
		/// number.</exception>
		public static int RouletteWheel(IList<double> weights)
		{
			return RouletteWheel(Random, weights);
		}

		public static int RouletteWheel(System.Random random, IList<int> weights)
		{
			return RouletteWheel(random, weights.Select(weight => (double)weight).ToList());
		}

		public static int RouletteWheel(System.Random random, IList<double> weights)
		{
			if (weights == null || weights.Count == 0 || weights.Any(weight => weight < 0 || double.IsNaN(weight)))
			{
				throw new WheelFailedException();
			}

			var total = weights.Sum();
			if (!(total > 0) || double.IsInfinity(total))
			{
				throw new WheelFailedException();
			}

			var spin = random.NextDouble() * total;
			var lastPositive = -1;
			for (var i = 0; i < weights.Count; i++)
			{
				if (weights[i] <= 0)
				{
					continue;
				}

				lastPositive = i;
				spin -= weights[i];
				if (spin < 0)
				{
					return i;
				}
			}

			// Rounding can leave the spin just past the last slot.
			return lastPositive;
		}

		public class WheelFailedException : Exception
		{
			public WheelFailedException() : base("No weight to draw from.")
			{
			}
		}
	}
}
