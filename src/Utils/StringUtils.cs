using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Utils
{
	public static class StringUtils
	{
		private const string IconFont = "Font Awesome Pro-Regular-400 SDF";
		private static readonly Regex IconCode = new Regex(@"\[([eEfF][0-9a-fA-F]{3})\]", RegexOptions.Compiled);
		private static readonly char[] ExtraTrimChars = { '\uFEFF', '\u200B', '\u0000' };
		private static readonly HashSet<char> ForbiddenNameChars = new HashSet<char>("<>:\"/\\|?*");
		private static readonly Dictionary<int, string> CachedNumbers = new Dictionary<int, string>();
		[ThreadStatic] private static StringBuilder reusableStringBuilder;

		public static string Money(this int amount)
		{
			return amount.ToString("n0", CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Signed amount: "+1,000", "-250" or "0". Callers colour the text by its first character.
		/// </summary>
		public static string MoneyDelta(int amount)
		{
			return Signed(amount);
		}

		/// <summary>
		/// Change from <paramref name="from"/> to <paramref name="to"/> in whole percent of the
		/// size of <paramref name="from"/>, signed like <see cref="MoneyDelta"/>: 200 to 250 gives
		/// "+25 %". Empty when there is nothing to compare with.
		/// </summary>
		public static string PercentualDelta(int from, int to)
		{
			if (from == 0)
			{
				return "";
			}

			var percent = (int)Math.Round(((double)to - from) * 100 / Math.Abs((double)from));
			return Signed(percent) + " %";
		}

		/// <summary>
		/// Rank as the top percentage of all entries, rounded up so any ranked entry shows at least
		/// 1: rank 5 of 1000 gives "1 %". Null without entries; rank 0 (unranked) gives "0 %".
		/// </summary>
		public static string Percentile(this int rank, int totalCount)
		{
			if (totalCount <= 0)
			{
				return null;
			}

			var percent = (int)Math.Ceiling(Math.Max(0, rank) * 100.0 / totalCount);
			return $"{Math.Min(percent, 100)} %";
		}

		/// <summary>
		/// Share of <paramref name="maximum"/> in whole percent, rounded down and kept within 0 to
		/// 100: 45 of 60 gives "75 %".
		/// </summary>
		public static string PercentCeiling100(this double value, double maximum)
		{
			if (!(maximum > 0))
			{
				return "0 %";
			}

			var percent = Math.Floor(value * 100.0 / maximum);
			return $"{Math.Clamp(percent, 0, 100):0} %";
		}

		public static string PercentCeiling100(this int value, int maximum)
		{
			return PercentCeiling100((double)value, maximum);
		}

		public static string Score(this int score)
		{
			return score.ToString("n0", CultureInfo.CurrentCulture);
		}

		public static string Kmph(this int speed)
		{
			return $"{speed} km/h";
		}

		public static string Kmph(this double speed)
		{
			return Kmph((int)Math.Round(speed));
		}

		/// <summary>
		/// Clock time of day, wrapped into 00:00 to 23:59: 9 h 5 min gives "09:05", 25 h gives
		/// "01:00" and -1 h gives "23:00".
		/// </summary>
		public static string TimeHHMM(this TimeSpan time)
		{
			var minutes = (int)Math.Floor(time.TotalMinutes) % (24 * 60);
			if (minutes < 0)
			{
				minutes += 24 * 60;
			}

			return $"{minutes / 60:00}:{minutes % 60:00}";
		}

		/// <summary>
		/// Whole hours, minutes and seconds, hours not wrapped: 25 h 3 min gives "25:03:00".
		/// </summary>
		public static string TimeHHMMSS(TimeSpan time)
		{
			var seconds = WholeSeconds(time, out var sign);
			return $"{sign}{seconds / 3600:00}:{seconds / 60 % 60:00}:{seconds % 60:00}";
		}

		/// <summary>
		/// Whole minutes and seconds, minutes not wrapped: 75 s gives "01:15", -5 s gives "-00:05".
		/// </summary>
		public static string TimeMMSS(TimeSpan time)
		{
			var seconds = WholeSeconds(time, out var sign);
			return $"{sign}{seconds / 60:00}:{seconds % 60:00}";
		}

		/// <summary>
		/// Turns icon codes such as "[f85d]" into that glyph of the icon font.
		/// </summary>
		public static string ReplaceHighlight(string text)
		{
			if (string.IsNullOrEmpty(text) || text.IndexOf('[') < 0)
			{
				return text;
			}

			return IconCode.Replace(text,
				match => $"<font=\"{IconFont}\">{(char)Convert.ToInt32(match.Groups[1].Value, 16)}</font>");
		}

		public static bool IsNullEmptyOrWhiteSpace(this string text)
		{
			return string.IsNullOrWhiteSpace(text);
		}

		/// <summary>
		/// Compares dotted versions part by part as numbers, so "1.10.0" comes after "1.9.2". A
		/// missing part counts as 0 and a null version as the oldest. Returns a negative number,
		/// zero or a positive number like <see cref="string.CompareOrdinal(string, string)"/>.
		/// </summary>
		public static int CompareVersions(string first, string second)
		{
			var firstParts = VersionParts(first);
			var secondParts = VersionParts(second);
			for (var i = 0; i < Math.Max(firstParts.Length, secondParts.Length); i++)
			{
				var a = i < firstParts.Length ? firstParts[i] : 0;
				var b = i < secondParts.Length ? secondParts[i] : 0;
				if (a != b)
				{
					return a.CompareTo(b);
				}
			}

			return 0;
		}

		/// <summary>
		/// Packs "major.minor.patch" into one number, three decimal digits per part below the
		/// major: "1.10.3" gives 1010003. <see cref="IntToVersion"/> reverses it.
		/// </summary>
		public static int VersionToInt(string version)
		{
			var parts = VersionParts(version);
			var result = 0;
			for (var i = 0; i < 3; i++)
			{
				result = result * 1000 + (i < parts.Length ? Math.Min(parts[i], 999) : 0);
			}

			return result;
		}

		public static string IntToVersion(int version)
		{
			return $"{version / 1000000}.{version / 1000 % 1000}.{version % 1000}";
		}

		/// <summary>
		/// Drops what a file name cannot hold, because save files are named after the level.
		/// </summary>
		public static string SanitizeLevelName(string name)
		{
			if (name == null)
			{
				return null;
			}

			var result = new StringBuilder(name.Length);
			foreach (var c in name)
			{
				if (!char.IsControl(c) && !ForbiddenNameChars.Contains(c))
				{
					result.Append(c);
				}
			}

			return result.ToString();
		}

		/// <summary>
		/// The seed as 8 upper-case hex digits, as players type it back into
		/// <see cref="StringToSeed"/>.
		/// </summary>
		public static string SeedToString(int seed)
		{
			return unchecked((uint)seed).ToString("X8", CultureInfo.InvariantCulture);
		}

		public static bool StringToSeed(string text, out int seed)
		{
			seed = 0;
			var trimmed = text?.Trim();
			if (string.IsNullOrEmpty(trimmed) || trimmed.Length > 8 ||
			    !uint.TryParse(trimmed, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var value))
			{
				return false;
			}

			seed = unchecked((int)value);
			return true;
		}

		public static byte[] SHA256Hash(string text)
		{
			using (var sha = SHA256.Create())
			{
				return sha.ComputeHash(Encoding.UTF8.GetBytes(text));
			}
		}

		/// <summary>
		/// Trims white space and also byte order marks and zero-width spaces, which
		/// <see cref="string.Trim()"/> keeps.
		/// </summary>
		public static string TrimFull(string text)
		{
			return text?.Trim().Trim(ExtraTrimChars).Trim();
		}

		/// <summary>
		/// The same string instance for the same number, so labels updated every frame do not
		/// allocate.
		/// </summary>
		public static string GetCachedNumber(int number)
		{
			if (!CachedNumbers.TryGetValue(number, out var text))
			{
				text = number.ToString(CultureInfo.InvariantCulture);
				CachedNumbers[number] = text;
			}

			return text;
		}

		public static string GetPlatformNumber(this int platformNumber)
		{
			return GetCachedNumber(platformNumber);
		}

		/// <summary>
		/// One emptied builder per thread. It is the same instance on every call, so the text must
		/// be taken out before the next call.
		/// </summary>
		public static StringBuilder ReusableStringBuilder()
		{
			reusableStringBuilder ??= new StringBuilder();
			return reusableStringBuilder.Clear();
		}

		private static string Signed(int value)
		{
			var sign = value > 0 ? "+" : value < 0 ? "-" : "";
			return sign + Math.Abs((long)value).ToString("n0", CultureInfo.CurrentCulture);
		}

		private static long WholeSeconds(TimeSpan time, out string sign)
		{
			var seconds = (long)Math.Abs(Math.Truncate(time.TotalSeconds));
			sign = time < TimeSpan.Zero && seconds > 0 ? "-" : "";
			return seconds;
		}

		private static int[] VersionParts(string version)
		{
			if (string.IsNullOrWhiteSpace(version))
			{
				return Array.Empty<int>();
			}

			var parts = version.Trim().Split('.');
			var result = new int[parts.Length];
			for (var i = 0; i < parts.Length; i++)
			{
				var digits = 0;
				while (digits < parts[i].Length && char.IsDigit(parts[i][digits]))
				{
					digits++;
				}

				int.TryParse(parts[i].Substring(0, digits), NumberStyles.None, CultureInfo.InvariantCulture, out result[i]);
			}

			return result;
		}
	}
}
