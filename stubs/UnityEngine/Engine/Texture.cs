// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture and Sprite: blank images that keep their size and settings (no pixels are drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }

    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height, textureFormat, mipChain);
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            return true;
        }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) => Resize(width, height);

        /// <summary>
        /// Pixel data is dropped here, as it is by LoadRawTextureData and Apply. Unity stores it in
        /// the texture.
        /// </summary>
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) { }

        public void LoadRawTextureData(byte[] data) { }

        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> pool = new List<RenderTexture>();

        public RenderTextureFormat format { get; set; }
        private int depth;
        public bool autoGenerateMips { get; set; } = true;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            foreach (RenderTexture rt in pool)
            {
                if (rt.width == width && rt.height == height && rt.depth == depthBuffer && rt.format == format)
                {
                    pool.Remove(rt);
                    return rt;
                }
            }
            return new RenderTexture(width, height, depthBuffer, format, RenderTextureReadWrite.Default);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !pool.Contains(temp)) pool.Add(temp);
        }

        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite { texture = texture, rect = rect };
    }
}
