// Stand-in for Unity's Texture, Texture2D, RenderTexture, Sprite and Graphics.Blit: RGBA pixels kept in memory, rows bottom-up.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        int w, h;
        byte[] px;
        public virtual int width { get => w; set { w = value; px = null; } }
        public virtual int height { get => h; set { h = value; px = null; } }
        internal byte[] Pixels => px ??= new byte[w * h * 4];
        internal void SetPixelData(int width, int height, byte[] rgba) { w = width; h = height; px = rgba; }
        internal void Fill(Color c)
        {
            Color32 k = c;
            var p = Pixels;
            for (int i = 0; i < p.Length; i += 4) { p[i] = k.r; p[i + 1] = k.g; p[i + 2] = k.b; p[i + 3] = k.a; }
        }
        internal static byte[] FlipRows(byte[] src, int width, int height, int bpp)
        {
            var dst = new byte[src.Length];
            int row = width * bpp;
            for (int y = 0; y < height; y++) Buffer.BlockCopy(src, y * row, dst, (height - 1 - y) * row, row);
            return dst;
        }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        public Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The mipChain argument is ignored, so no mipmaps exist.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height; format = textureFormat;
        }

        static int Bpp(TextureFormat f) => f == TextureFormat.RGB24 ? 3 : 4;

        public void LoadRawTextureData(byte[] data)
        {
            int bpp = Bpp(format), n = width * height;
            if (data == null || data.Length < n * bpp)
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            var p = Pixels;
            for (int i = 0; i < n; i++)
            {
                int s = i * bpp, d = i * 4;
                if (format == TextureFormat.ARGB32) { p[d + 3] = data[s]; s++; }
                p[d] = data[s]; p[d + 1] = data[s + 1]; p[d + 2] = data[s + 2];
                if (format == TextureFormat.RGBA32) p[d + 3] = data[s + 3];
                else if (format == TextureFormat.RGB24) p[d + 3] = 255;
            }
        }

        public byte[] GetRawTextureData()
        {
            int bpp = Bpp(format), n = width * height;
            var p = Pixels;
            var data = new byte[n * bpp];
            for (int i = 0; i < n; i++)
            {
                int s = i * 4, d = i * bpp;
                if (format == TextureFormat.ARGB32) data[d++] = p[s + 3];
                data[d] = p[s]; data[d + 1] = p[s + 1]; data[d + 2] = p[s + 2];
                if (format == TextureFormat.RGBA32) data[d + 3] = p[s + 3];
            }
            return data;
        }

        /// <summary>
        /// Both overloads do nothing; pixels live only in memory, so there is nothing to upload as
        /// Unity's Apply does.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }

        public bool LoadImage(byte[] data)
        {
            try
            {
                var img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                SetPixelData(img.Width, img.Height, FlipRows(img.Data, img.Width, img.Height, 4));
                format = img.SourceComp == StbImageSharp.ColorComponents.RedGreenBlue ? TextureFormat.RGB24 : TextureFormat.RGBA32;
                return true;
            }
            catch (Exception) { return false; }
        }

        public byte[] EncodeToPNG()
        {
            bool rgb = format == TextureFormat.RGB24;
            var src = rgb ? GetRawTextureData() : Pixels;
            using var ms = new MemoryStream();
            new ImageWriter().WritePng(FlipRows(src, width, height, rgb ? 3 : 4), width, height,
                rgb ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var rt = RenderTexture.active;
            if (rt == null) throw new InvalidOperationException("ReadPixels: no active RenderTexture.");
            Blit(rt, this, (int)source.x, (int)source.y, destX, destY, (int)source.width, (int)source.height);
        }

        internal static void Blit(Texture src, Texture dst, int sx, int sy, int dx, int dy, int w, int h)
        {
            byte[] s = src.Pixels, d = dst.Pixels;
            for (int y = 0; y < h; y++)
            {
                int ys = sy + y, yd = dy + y;
                if (ys < 0 || yd < 0 || ys >= src.height || yd >= dst.height) continue;
                for (int x = 0; x < w; x++)
                {
                    int xs = sx + x, xd = dx + x;
                    if (xs < 0 || xd < 0 || xs >= src.width || xd >= dst.width) continue;
                    Buffer.BlockCopy(s, (ys * src.width + xs) * 4, d, (yd * dst.width + xd) * 4, 4);
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        /// <summary>
        /// Always allocates a new texture, where Unity reuses pooled temporaries.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();
        /// <summary>
        /// Only clears RenderTexture.active; the pixel buffer stays, unlike Unity's Release, which
        /// frees the texture's GPU memory.
        /// </summary>
        public void Release() { if (active == this) active = null; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        public Vector2 pivot { get; set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name };
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies with nearest-pixel sampling and no shader; with no destination and no active
        /// target it draws nothing, where Unity would draw to the screen.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            var target = dest ?? RenderTexture.active;
            if (target == null) return;
            var d = target.Pixels;
            for (int y = 0; y < target.height; y++)
                for (int x = 0; x < target.width; x++)
                    Buffer.BlockCopy(source.Pixels, (y * source.height / target.height * source.width + x * source.width / target.width) * 4, d, (y * target.width + x) * 4, 4);
        }
    }
}
