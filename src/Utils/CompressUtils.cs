using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Utils
{
	/// <summary>
	/// Turns a level's text into a short string players can copy and paste, and back.
	/// </summary>
	public static class CompressUtils
	{
		private static readonly Encoding StrictUtf8 = new UTF8Encoding(false, true);

		/// <summary>
		/// UTF-8, gzip, then Base64.
		/// </summary>
		public static string Compress(string text)
		{
			using (var output = new MemoryStream())
			{
				using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
				{
					var bytes = StrictUtf8.GetBytes(text);
					gzip.Write(bytes, 0, bytes.Length);
				}

				return Convert.ToBase64String(output.ToArray());
			}
		}

		/// <summary>
		/// Reverses <see cref="Compress"/>. White space that pasting adds is ignored, and so is the
		/// URL-safe Base64 alphabet. Returns null for anything that is not such a string.
		/// </summary>
		public static string Decompress(string compressed)
		{
			if (string.IsNullOrWhiteSpace(compressed))
			{
				return null;
			}

			try
			{
				var base64 = new StringBuilder(compressed.Length + 3);
				foreach (var c in compressed)
				{
					if (!char.IsWhiteSpace(c))
					{
						base64.Append(c == '-' ? '+' : c == '_' ? '/' : c);
					}
				}

				while (base64.Length % 4 != 0)
				{
					base64.Append('=');
				}

				var bytes = Convert.FromBase64String(base64.ToString());
				// A gzip stream is at least 18 bytes and ends with the text's length, which also
				// catches a string cut short while copying.
				if (bytes.Length < 18)
				{
					return null;
				}

				using (var input = new MemoryStream(bytes))
				using (var gzip = new GZipStream(input, CompressionMode.Decompress))
				using (var output = new MemoryStream())
				{
					gzip.CopyTo(output);
					var end = bytes.Length;
					var storedLength = (uint)(bytes[end - 4] | bytes[end - 3] << 8 | bytes[end - 2] << 16 | bytes[end - 1] << 24);
					if ((uint)output.Length != storedLength)
					{
						return null;
					}

					return StrictUtf8.GetString(output.ToArray());
				}
			}
			catch (Exception e) when (e is FormatException || e is InvalidDataException || e is ArgumentException || e is IOException)
			{
				return null;
			}
		}
	}
}
