// Stand-in for the Unity engine: ImageConversion (PNG encode and decode, baseline JPEG encode) for Texture2D.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static partial class ImageConversion
    {
        private static readonly uint[] CrcTable = BuildCrcTable();
        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>
        /// Unity requires the texture to be readable before it will encode it, but this stub reads
        /// tex.pixels without any such check.
        /// </summary>
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            bool alpha = tex.HasAlpha;
            int channels = alpha ? 4 : 3;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + w * channels];
                for (int y = h - 1; y >= 0; y--)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = tex.pixels[y * w + x];
                        int o = 1 + x * channels;
                        row[o] = c.r;
                        row[o + 1] = c.g;
                        row[o + 2] = c.b;
                        if (alpha)
                        {
                            row[o + 3] = c.a;
                        }
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            var png = new MemoryStream();
            png.Write(PngSignature, 0, PngSignature.Length);
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)w);
            WriteBigEndian(header, 4, (uint)h);
            header[8] = 8;
            header[9] = (byte)(alpha ? 6 : 2);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);

        public static byte[] EncodeToJPG(this Texture2D tex, int quality) => JpegWriter.Encode(tex, Math.Max(1, Math.Min(100, quality)));

        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        /// <summary>
        /// Unity's LoadImage also decodes JPEG data and, when markNonReadable is true, makes the
        /// texture non-readable. This stub decodes PNG only, returns false for any other data and
        /// ignores markNonReadable.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (data == null || !TryDecodePng(data, out int w, out int h, out Color32[] topDown))
            {
                return false;
            }
            tex.Reinitialize(w, h, TextureFormat.RGBA32, false);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    tex.pixels[(h - 1 - y) * w + x] = topDown[y * w + x];
                }
            }
            return true;
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint ReadBigEndian(byte[] buffer, int offset) =>
            ((uint)buffer[offset] << 24) | ((uint)buffer[offset + 1] << 16) | ((uint)buffer[offset + 2] << 8) | buffer[offset + 3];

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            WriteBigEndian(len, 0, (uint)data.Length);
            s.Write(len, 0, 4);
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = Crc(Crc(0xFFFFFFFFu, typeBytes, 0, 4), data, 0, data.Length) ^ 0xFFFFFFFFu;
            var crcBytes = new byte[4];
            WriteBigEndian(crcBytes, 0, crc);
            s.Write(crcBytes, 0, 4);
        }

        private static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        private static uint Crc(uint crc, byte[] data, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                crc = CrcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        private static bool TryDecodePng(byte[] data, out int width, out int height, out Color32[] result)
        {
            width = height = 0;
            result = null;
            if (data.Length < 8)
            {
                return false;
            }
            for (int i = 0; i < 8; i++)
            {
                if (data[i] != PngSignature[i])
                {
                    return false;
                }
            }
            int bitDepth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, transparency = null;
            var idat = new MemoryStream();
            int pos = 8;
            while (pos + 8 <= data.Length)
            {
                int length = (int)ReadBigEndian(data, pos);
                string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                int start = pos + 8;
                if (length < 0 || start + length > data.Length)
                {
                    return false;
                }
                switch (type)
                {
                    case "IHDR":
                        width = (int)ReadBigEndian(data, start);
                        height = (int)ReadBigEndian(data, start + 4);
                        bitDepth = data[start + 8];
                        colorType = data[start + 9];
                        interlace = data[start + 12];
                        break;
                    case "PLTE":
                        palette = new byte[length];
                        Array.Copy(data, start, palette, 0, length);
                        break;
                    case "tRNS":
                        transparency = new byte[length];
                        Array.Copy(data, start, transparency, 0, length);
                        break;
                    case "IDAT":
                        idat.Write(data, start, length);
                        break;
                }
                pos = start + length + 4;
                if (type == "IEND")
                {
                    break;
                }
            }
            // Interlaced PNGs are rejected here, while Unity decodes them as well.
            if (width <= 0 || height <= 0 || interlace != 0)
            {
                return false;
            }
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0 || (colorType == 3 && palette == null))
            {
                return false;
            }
            int bitsPerPixel = channels * bitDepth;
            int stride = (width * bitsPerPixel + 7) / 8;
            int bpp = Math.Max(1, bitsPerPixel / 8);
            byte[] raw;
            try
            {
                idat.Position = 0;
                using var z = new ZLibStream(idat, CompressionMode.Decompress);
                var output = new MemoryStream();
                z.CopyTo(output);
                raw = output.ToArray();
            }
            catch (InvalidDataException)
            {
                return false;
            }
            if (raw.Length < height * (stride + 1))
            {
                return false;
            }
            var current = new byte[stride];
            var previous = new byte[stride];
            result = new Color32[width * height];
            int max = (1 << Math.Min(bitDepth, 8)) - 1;
            for (int y = 0; y < height; y++)
            {
                int rowStart = y * (stride + 1);
                byte filter = raw[rowStart];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? current[i - bpp] : 0, b = previous[i], c = i >= bpp ? previous[i - bpp] : 0;
                    int x = raw[rowStart + 1 + i];
                    current[i] = (byte)(filter switch
                    {
                        1 => x + a,
                        2 => x + b,
                        3 => x + ((a + b) >> 1),
                        4 => x + Paeth(a, b, c),
                        _ => x
                    });
                }
                for (int x = 0; x < width; x++)
                {
                    int Sample(int channel)
                    {
                        int index = x * channels + channel;
                        if (bitDepth == 8)
                        {
                            return current[index];
                        }
                        if (bitDepth == 16)
                        {
                            return current[index * 2];
                        }
                        int bit = index * bitDepth;
                        return (current[bit >> 3] >> (8 - bitDepth - (bit & 7))) & ((1 << bitDepth) - 1);
                    }
                    byte Scale(int v) => bitDepth >= 8 ? (byte)v : (byte)(v * 255 / max);
                    Color32 px;
                    switch (colorType)
                    {
                        case 0:
                        {
                            int g = Sample(0);
                            byte alpha = transparency != null && transparency.Length >= 2 && ((transparency[0] << 8) | transparency[1]) == g ? (byte)0 : (byte)255;
                            px = new Color32(Scale(g), Scale(g), Scale(g), alpha);
                            break;
                        }
                        case 2:
                            px = new Color32((byte)Sample(0), (byte)Sample(1), (byte)Sample(2), 255);
                            break;
                        case 3:
                        {
                            int i = Sample(0);
                            if (i * 3 + 2 >= palette.Length)
                            {
                                return false;
                            }
                            byte alpha = transparency != null && i < transparency.Length ? transparency[i] : (byte)255;
                            px = new Color32(palette[i * 3], palette[i * 3 + 1], palette[i * 3 + 2], alpha);
                            break;
                        }
                        case 4:
                            px = new Color32((byte)Sample(0), (byte)Sample(0), (byte)Sample(0), (byte)Sample(1));
                            break;
                        default:
                            px = new Color32((byte)Sample(0), (byte)Sample(1), (byte)Sample(2), (byte)Sample(3));
                            break;
                    }
                    result[y * width + x] = px;
                }
                (previous, current) = (current, previous);
            }
            return true;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        private static class JpegWriter
        {
            private static readonly int[] BaseQuant =
            {
                16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55,
                14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
                18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92,
                49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99
            };

            private static readonly int[] ZigZag = BuildZigZag();
            private static readonly double[,] Cos = BuildCos();

            private static int[] BuildZigZag()
            {
                var order = new int[64];
                int n = 0;
                for (int s = 0; s < 15; s++)
                {
                    for (int i = 0; i <= s; i++)
                    {
                        int row = s % 2 == 0 ? s - i : i, col = s - row;
                        if (row < 8 && col < 8)
                        {
                            order[n++] = row * 8 + col;
                        }
                    }
                }
                return order;
            }

            private static double[,] BuildCos()
            {
                var c = new double[8, 8];
                for (int u = 0; u < 8; u++)
                {
                    for (int x = 0; x < 8; x++)
                    {
                        c[u, x] = (u == 0 ? Math.Sqrt(0.125) : 0.5) * Math.Cos((2 * x + 1) * u * Math.PI / 16);
                    }
                }
                return c;
            }

            private sealed class BitWriter
            {
                public readonly MemoryStream Out = new MemoryStream();
                private int buffer;
                private int count;

                public void Write(int bits, int length)
                {
                    for (int i = length - 1; i >= 0; i--)
                    {
                        buffer = (buffer << 1) | ((bits >> i) & 1);
                        if (++count == 8)
                        {
                            Out.WriteByte((byte)buffer);
                            if (buffer == 0xFF)
                            {
                                Out.WriteByte(0);
                            }
                            buffer = 0;
                            count = 0;
                        }
                    }
                }

                public void Flush()
                {
                    while (count != 0)
                    {
                        Write(1, 1);
                    }
                }
            }

            private static int Category(int v)
            {
                int a = Math.Abs(v), n = 0;
                while (a > 0)
                {
                    n++;
                    a >>= 1;
                }
                return n;
            }

            private static void WriteValue(BitWriter w, int v, int size)
            {
                if (size > 0)
                {
                    w.Write(v < 0 ? (v - 1) & ((1 << size) - 1) : v, size);
                }
            }

            public static byte[] Encode(Texture2D tex, int quality)
            {
                int width = tex.width, height = tex.height;
                int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
                var quant = new int[64];
                for (int i = 0; i < 64; i++)
                {
                    quant[i] = Math.Max(1, Math.Min(255, (BaseQuant[i] * scale + 50) / 100));
                }
                var acSymbols = new List<byte> { 0x00, 0xF0 };
                for (int run = 0; run < 16; run++)
                {
                    for (int size = 1; size <= 10; size++)
                    {
                        acSymbols.Add((byte)((run << 4) | size));
                    }
                }
                var acCode = new int[256];
                for (int i = 0; i < acSymbols.Count; i++)
                {
                    acCode[acSymbols[i]] = i;
                }

                var s = new MemoryStream();
                void Marker(int m, byte[] payload)
                {
                    s.WriteByte(0xFF);
                    s.WriteByte((byte)m);
                    if (payload != null)
                    {
                        s.WriteByte((byte)((payload.Length + 2) >> 8));
                        s.WriteByte((byte)(payload.Length + 2));
                        s.Write(payload, 0, payload.Length);
                    }
                }
                Marker(0xD8, null);
                Marker(0xE0, new byte[] { 0x4A, 0x46, 0x49, 0x46, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });
                var dqt = new byte[65];
                for (int i = 0; i < 64; i++)
                {
                    dqt[1 + i] = (byte)quant[ZigZag[i]];
                }
                Marker(0xDB, dqt);
                Marker(0xC0, new byte[] { 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3, 1, 0x11, 0, 2, 0x11, 0, 3, 0x11, 0 });
                var dht = new List<byte> { 0x00 };
                for (int len = 1; len <= 16; len++)
                {
                    dht.Add((byte)(len == 4 ? 12 : 0));
                }
                for (int i = 0; i < 12; i++)
                {
                    dht.Add((byte)i);
                }
                dht.Add(0x10);
                for (int len = 1; len <= 16; len++)
                {
                    dht.Add((byte)(len == 8 ? acSymbols.Count : 0));
                }
                dht.AddRange(acSymbols);
                Marker(0xC4, dht.ToArray());
                Marker(0xDA, new byte[] { 3, 1, 0x00, 2, 0x00, 3, 0x00, 0, 63, 0 });

                var bits = new BitWriter();
                var previousDc = new int[3];
                var block = new double[3][] { new double[64], new double[64], new double[64] };
                var temp = new double[64];
                for (int by = 0; by < height; by += 8)
                {
                    for (int bx = 0; bx < width; bx += 8)
                    {
                        for (int y = 0; y < 8; y++)
                        {
                            for (int x = 0; x < 8; x++)
                            {
                                int px = Math.Min(width - 1, bx + x), py = Math.Min(height - 1, by + y);
                                Color32 c = tex.pixels[(height - 1 - py) * width + px];
                                block[0][y * 8 + x] = 0.299 * c.r + 0.587 * c.g + 0.114 * c.b - 128;
                                block[1][y * 8 + x] = -0.168736 * c.r - 0.331264 * c.g + 0.5 * c.b;
                                block[2][y * 8 + x] = 0.5 * c.r - 0.418688 * c.g - 0.081312 * c.b;
                            }
                        }
                        for (int comp = 0; comp < 3; comp++)
                        {
                            double[] f = block[comp];
                            for (int y = 0; y < 8; y++)
                            {
                                for (int u = 0; u < 8; u++)
                                {
                                    double sum = 0;
                                    for (int x = 0; x < 8; x++)
                                    {
                                        sum += Cos[u, x] * f[y * 8 + x];
                                    }
                                    temp[y * 8 + u] = sum;
                                }
                            }
                            var q = new int[64];
                            for (int v = 0; v < 8; v++)
                            {
                                for (int u = 0; u < 8; u++)
                                {
                                    double sum = 0;
                                    for (int y = 0; y < 8; y++)
                                    {
                                        sum += Cos[v, y] * temp[y * 8 + u];
                                    }
                                    q[v * 8 + u] = (int)Math.Round(sum / quant[v * 8 + u]);
                                }
                            }
                            int dc = q[0], diff = dc - previousDc[comp];
                            previousDc[comp] = dc;
                            int dcSize = Category(diff);
                            bits.Write(dcSize, 4);
                            WriteValue(bits, diff, dcSize);
                            int zeros = 0;
                            for (int k = 1; k < 64; k++)
                            {
                                int ac = q[ZigZag[k]];
                                if (ac == 0)
                                {
                                    zeros++;
                                    continue;
                                }
                                while (zeros > 15)
                                {
                                    bits.Write(acCode[0xF0], 8);
                                    zeros -= 16;
                                }
                                ac = Math.Max(-1023, Math.Min(1023, ac));
                                int size = Category(ac);
                                bits.Write(acCode[(zeros << 4) | size], 8);
                                WriteValue(bits, ac, size);
                                zeros = 0;
                            }
                            if (zeros > 0)
                            {
                                bits.Write(acCode[0x00], 8);
                            }
                        }
                    }
                }
                bits.Flush();
                byte[] scan = bits.Out.ToArray();
                s.Write(scan, 0, scan.Length);
                Marker(0xD9, null);
                return s.ToArray();
            }
        }
    }
}
