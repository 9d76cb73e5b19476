// Stand-in for the PNG codec behind Texture2D.EncodeToPNG/LoadImage: RGBA8 encoding, and decoding of 8-bit non-interlaced PNGs (grey, RGB, palette, grey+alpha, RGBA), with zlib from System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    internal static class Png
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static readonly uint[] CrcTable = BuildCrcTable();

        static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        static uint Crc(byte[] data, int start, int length)
        {
            uint c = 0xFFFFFFFFu;
            for (int i = start; i < start + length; i++) c = CrcTable[(c ^ data[i]) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFFu;
        }

        static void WriteInt(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static int ReadInt(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];

        static void WriteChunk(Stream s, string type, byte[] body)
        {
            var chunk = new byte[body.Length + 4];
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 0);
            Buffer.BlockCopy(body, 0, chunk, 4, body.Length);
            WriteInt(s, (uint)body.Length);
            s.Write(chunk, 0, chunk.Length);
            WriteInt(s, Crc(chunk, 0, chunk.Length));
        }

        /// <summary>Encodes bottom-up RGBA32 pixels as an RGBA8 PNG (rows top-down, filter 0).</summary>
        public static byte[] Encode(int width, int height, byte[] rgba)
        {
            var header = new MemoryStream();
            WriteInt(header, (uint)width);
            WriteInt(header, (uint)height);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);

            var compressed = new MemoryStream();
            using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                for (int y = height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    z.Write(rgba, y * width * 4, width * 4);
                }

            var png = new MemoryStream();
            png.Write(Signature, 0, Signature.Length);
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        /// <summary>Decodes a PNG into bottom-up RGBA32 pixels; false for anything else.</summary>
        public static bool TryDecode(byte[] data, out int width, out int height, out byte[] rgba)
        {
            width = height = 0;
            rgba = null;
            if (data == null || data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(Signature)) return false;
            try
            {
                int depth = 0, colorType = 0, interlace = 0;
                byte[] palette = null, paletteAlpha = null;
                var idat = new MemoryStream();
                for (int i = 8; i + 8 <= data.Length;)
                {
                    int length = ReadInt(data, i);
                    string type = Encoding.ASCII.GetString(data, i + 4, 4);
                    int body = i + 8;
                    if (type == "IHDR")
                    {
                        width = ReadInt(data, body); height = ReadInt(data, body + 4);
                        depth = data[body + 8]; colorType = data[body + 9]; interlace = data[body + 12];
                    }
                    else if (type == "PLTE") palette = data.AsSpan(body, length).ToArray();
                    else if (type == "tRNS") paletteAlpha = data.AsSpan(body, length).ToArray();
                    else if (type == "IDAT") idat.Write(data, body, length);
                    else if (type == "IEND") break;
                    i = body + length + 4;
                }
                int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
                if (depth != 8 || interlace != 0 || channels == 0 || width <= 0 || height <= 0) return false;

                int stride = width * channels;
                var raw = new byte[(stride + 1) * height];
                idat.Position = 0;
                using (var z = new ZLibStream(idat, CompressionMode.Decompress))
                {
                    int read = 0, n;
                    while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0) read += n;
                    if (read < raw.Length) return false;
                }

                rgba = new byte[width * height * 4];
                var previous = new byte[stride];
                var line = new byte[stride];
                for (int row = 0; row < height; row++)
                {
                    int filter = raw[row * (stride + 1)];
                    Buffer.BlockCopy(raw, row * (stride + 1) + 1, line, 0, stride);
                    for (int x = 0; x < stride; x++)
                    {
                        int a = x >= channels ? line[x - channels] : 0, b = previous[x], c = x >= channels ? previous[x - channels] : 0;
                        int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                        int predictor = filter switch
                        {
                            1 => a, 2 => b, 3 => (a + b) / 2,
                            4 => pa <= pb && pa <= pc ? a : pb <= pc ? b : c,
                            _ => 0
                        };
                        line[x] = (byte)(line[x] + predictor);
                    }
                    int y = height - 1 - row;
                    for (int x = 0; x < width; x++)
                    {
                        int o = (y * width + x) * 4, s = x * channels;
                        byte r, g, bl, al = 255;
                        switch (colorType)
                        {
                            case 0: r = g = bl = line[s]; break;
                            case 4: r = g = bl = line[s]; al = line[s + 1]; break;
                            case 3:
                                int idx = line[s];
                                r = palette[idx * 3]; g = palette[idx * 3 + 1]; bl = palette[idx * 3 + 2];
                                if (paletteAlpha != null && idx < paletteAlpha.Length) al = paletteAlpha[idx];
                                break;
                            default: r = line[s]; g = line[s + 1]; bl = line[s + 2]; if (colorType == 6) al = line[s + 3]; break;
                        }
                        rgba[o] = r; rgba[o + 1] = g; rgba[o + 2] = bl; rgba[o + 3] = al;
                    }
                    (previous, line) = (line, previous);
                }
                return true;
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is ArgumentException || e is InvalidDataException)
            {
                return false;
            }
        }
    }
}
