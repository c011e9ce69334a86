using System;
using System.IO;
using UnityEngine;

namespace Utils
{
	public static class ImageUtils
	{
		/// <summary>
		/// Reads a PNG or JPEG file. Returns null when the file is missing or is not an image.
		/// </summary>
		public static Texture2D LoadTexture(string path)
		{
			if (!File.Exists(path))
			{
				return null;
			}

			var texture = new Texture2D(2, 2);
			if (!texture.LoadImage(File.ReadAllBytes(path)))
			{
				UnityEngine.Object.Destroy(texture);
				return null;
			}

			return texture;
		}

		/// <summary>
		/// A new texture with both sides multiplied by <paramref name="scaleFactor"/> (at least one
		/// pixel), sampled bilinearly from the source.
		/// </summary>
		public static Texture2D ScaleTexture(Texture2D source, double scaleFactor)
		{
			var width = Math.Max(1, (int)(source.width * scaleFactor));
			var height = Math.Max(1, (int)(source.height * scaleFactor));
			var pixels = new Color[width * height];
			for (var y = 0; y < height; y++)
			{
				for (var x = 0; x < width; x++)
				{
					pixels[y * width + x] = source.GetPixelBilinear((x + 0.5f) / width, (y + 0.5f) / height);
				}
			}

			var result = new Texture2D(width, height, TextureFormat.RGBA32, false);
			result.SetPixels(pixels);
			result.Apply();
			return result;
		}

		public static void WriteToPng(Texture2D texture, string path)
		{
			File.WriteAllBytes(path, texture.EncodeToPNG());
		}
	}
}
