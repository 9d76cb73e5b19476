// Stand-in for UnityEngine's textures (Texture, Texture2D, RenderTexture, Cubemap), Graphics.Blit and ImageConversion: real RGBA32 pixel buffers, PNG in and out, no GPU.
using System;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

    public class Texture : Object
    {
        // RGBA32, four bytes a pixel, rows from the bottom up as Unity stores them.
        internal byte[] pixels = Array.Empty<byte>();
        int w, h;

        public int width => w;
        public int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        internal void Resize(int newWidth, int newHeight)
        {
            w = Math.Max(0, newWidth);
            h = Math.Max(0, newHeight);
            if (pixels.Length != w * h * 4) pixels = new byte[w * h * 4];
        }

        internal Color32 Pixel(int x, int y)
        {
            int i = (y * w + x) * 4;
            return new Color32(pixels[i], pixels[i + 1], pixels[i + 2], pixels[i + 3]);
        }

        internal void SetPixel32(int x, int y, Color32 c)
        {
            int i = (y * w + x) * 4;
            pixels[i] = c.r; pixels[i + 1] = c.g; pixels[i + 2] = c.b; pixels[i + 3] = c.a;
        }

        /// <summary>Nearest-pixel copy of source into this texture, scaled to this size.</summary>
        internal void CopyScaled(Texture source)
        {
            if (source.w == 0 || source.h == 0) return;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    SetPixel32(x, y, source.Pixel(x * source.w / w, y * source.h / h));
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// In this stub, pixels are always kept as four bytes of RGBA whatever the format, and
        /// linear is ignored; in Unity the raw data layout and size follow the format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            hasMipChain = mipChain;
            Resize(width, height);
        }

        readonly bool hasMipChain;

        public TextureFormat format { get; private set; }

        // 1 without a mip chain; with one, a level for each halving of the larger side down to 1 pixel.
        public int mipmapCount => hasMipChain ? 1 + System.Numerics.BitOperations.Log2((uint)Math.Max(1, Math.Max(width, height))) : 1;

        // Coordinates out of range repeat, as under the default wrap mode (Repeat).
        public Color GetPixel(int x, int y) => width == 0 || height == 0 ? default(Color)
            : (Color)Pixel(Wrap(x, width), Wrap(y, height));

        public void SetPixel(int x, int y, Color color)
        {
            if (width > 0 && height > 0) SetPixel32(Wrap(x, width), Wrap(y, height), color);
        }

        static int Wrap(int v, int n) => (v % n + n) % n;

        public Color[] GetPixels()
        {
            var result = new Color[width * height];
            for (int i = 0; i < result.Length; i++) result[i] = Pixel(i % width, i / width);
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < colors.Length && i < width * height; i++) SetPixel32(i % width, i / width, colors[i]);
        }

        public Color32[] GetPixels32()
        {
            var result = new Color32[width * height];
            for (int i = 0; i < result.Length; i++) result[i] = Pixel(i % width, i / width);
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < colors.Length && i < width * height; i++) SetPixel32(i % width, i / width, colors[i]);
        }

        /// <summary>Bilinear sample at normalised coordinates, wrapping (Unity's default wrap mode is Repeat).</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            if (width == 0 || height == 0) return default;
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color At(int x, int y) => Pixel(((x % width) + width) % width, ((y % height) + height) % height);
            Color bottom = Color.Lerp(At(x0, y0), At(x0 + 1, y0), tx);
            Color top = Color.Lerp(At(x0, y0 + 1), At(x0 + 1, y0 + 1), tx);
            return Color.Lerp(bottom, top, ty);
        }

        /// <summary>
        /// Apply does nothing in this stub, since the pixel buffer is the texture; in Unity, Apply
        /// uploads the CPU-side pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }

        /// <summary>A view of the pixel bytes: writes through it change the texture.</summary>
        public NativeArray<T> GetRawTextureData<T>() where T : struct => new NativeArray<T>(pixels);

        public void LoadRawTextureData(NativeArray<byte> data)
        {
            byte[] source = data.ToArray();
            if (source.Length < pixels.Length) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            Buffer.BlockCopy(source, 0, pixels, 0, pixels.Length);
        }

        /// <summary>Copies a region of RenderTexture.active (blank when none is active) into this texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Texture active = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (dx < 0 || dy < 0 || dx >= width || dy >= height) continue;
                    bool inside = active != null && sx >= 0 && sy >= 0 && sx < active.width && sy < active.height;
                    SetPixel32(dx, dy, inside ? active.Pixel(sx, sy) : default);
                }
        }

        /// <summary>Decodes PNG bytes (8-bit, non-interlaced) into this texture; other data leaves it unchanged and answers false.</summary>
        public bool LoadImage(byte[] data)
        {
            if (!Png.TryDecode(data, out int w, out int h, out byte[] rgba)) return false;
            format = TextureFormat.RGBA32;
            Resize(w, h);
            Buffer.BlockCopy(rgba, 0, pixels, 0, rgba.Length);
            return true;
        }

        public byte[] EncodeToPNG() => Png.Encode(width, height, pixels);
    }

    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data) => tex.LoadImage(data);
    }

    public class Cubemap : Texture { }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { Resize(width, height); this.depth = depth; }

        static RenderTexture() => EngineLoop.Resetting += () => active = null;
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public GraphicsFormat graphicsFormat { get; set; } = GraphicsFormat.R8G8B8A8_UNorm;
        public bool IsCreated() => created;
        bool created;

        public bool Create() => created = true;
        public void Release() => created = false;

        /// <summary>
        /// In this stub, GetTemporary builds a new texture on every call and ignores format; Unity
        /// hands out render textures from a pool and uses the requested format.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
            new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();
    }

    /// <summary>Blit copies pixels (nearest, scaled to the destination); a material's shader is not run.</summary>
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => dest?.CopyScaled(source);
        public static void Blit(Texture source, RenderTexture dest, Material mat) => dest?.CopyScaled(source);
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8G8B8A8_UNorm = 8 }
}
