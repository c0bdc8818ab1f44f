// Stand-in for the Unity engine: Texture2D, a texture whose pixels scripts set. It holds them;
// nothing is uploaded or drawn.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public class Texture2D : Texture
    {
        private readonly Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        /// <summary>Sets every pixel, row by row from the bottom; colors must cover the texture.</summary>
        public void SetPixels(Color[] colors)
        {
            if (colors.Length < _pixels.Length)
            {
                throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data passed.");
            }
            Array.Copy(colors, _pixels, _pixels.Length);
        }

        /// <summary>Coordinates outside the texture repeat or clamp, by wrapMode.</summary>
        public void SetPixel(int x, int y, Color color)
        {
            _pixels[Wrap(y, height) * width + Wrap(x, width)] = color;
        }

        /// <summary>Uploads the pixels to the GPU in Unity; the stand-in has none.</summary>
        public void Apply()
        {
        }

        private int Wrap(int coordinate, int size)
        {
            return wrapMode == TextureWrapMode.Clamp
                ? Mathf.Clamp(coordinate, 0, size - 1)
                : (coordinate % size + size) % size;
        }
    }
}
