// Stand-in for UnityEngine.Texture, Texture2D and their enums (Unity engine, not available outside the editor): real pixels, PNG through StbImageSharp/StbImageWriteSharp.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        RG16 = 62,
        R8 = 63
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public class Texture : Object
    {
        public Texture()
        {
            name = "";
        }

        public virtual int width => 0;
        public virtual int height => 0;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public sealed class Texture2D : Texture
    {
        private int _width;
        private int _height;
        private Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        /// <summary>
        /// mipChain and linear are ignored: no mip levels are made, and values are stored the same
        /// either way.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            Allocate(width, height);
            // a new texture shows Unity's grey until something is written
            Color grey = Quantize(new Color(205f / 255f, 205f / 255f, 205f / 255f, 1f));
            for (int i = 0; i < _pixels.Length; i++)
            {
                _pixels[i] = grey;
            }
        }

        public override int width => _width;

        public override int height => _height;

        public TextureFormat format { get; private set; }

        /// <summary>
        /// Always true here, even after Apply with makeNoLongerReadable or LoadImage with
        /// markNonReadable; in Unity such a texture is no longer readable.
        /// </summary>
        public bool isReadable => true;

        // Resources-relative path without extension this texture was loaded from (set by Resources).
        public string HostResourcePath { get; set; }

        //-------------- PIXELS --------------

        // Row 0 is the bottom of the image. Out-of-range coordinates follow wrapMode.
        public Color GetPixel(int x, int y)
        {
            if (_width == 0 || _height == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            return _pixels[Wrap(y, _height) * _width + Wrap(x, _width)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= _width || y >= _height)
            {
                return;
            }
            _pixels[y * _width + x] = Quantize(color);
        }

        public Color[] GetPixels() => (Color[])_pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < _pixels.Length)
            {
                throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data available in the source array.");
            }
            for (int i = 0; i < _pixels.Length; i++)
            {
                _pixels[i] = Quantize(colors[i]);
            }
        }

        /// <summary>
        /// There is nothing to upload: pixel writes already show in GetPixel and GetPixels, no mip
        /// levels are built, and makeNoLongerReadable is ignored.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }

        //-------------- FILES --------------

        // PNG or JPG bytes: the texture takes the image's size (JPG → RGB24, anything else → ARGB32, as Unity).
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (image == null || image.Data == null)
            {
                return false;
            }
            bool isJpg = data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8;
            format = isJpg ? TextureFormat.RGB24 : TextureFormat.ARGB32;
            Allocate(image.Width, image.Height);
            byte[] src = image.Data;
            for (int row = 0; row < _height; row++)
            {
                int srcRow = _height - 1 - row;
                for (int x = 0; x < _width; x++)
                {
                    int s = (srcRow * _width + x) * 4;
                    _pixels[row * _width + x] = Quantize(new Color(src[s] / 255f, src[s + 1] / 255f, src[s + 2] / 255f, src[s + 3] / 255f));
                }
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            bool rgb = format == TextureFormat.RGB24 || format == TextureFormat.RGB565;
            int comps = rgb ? 3 : 4;
            byte[] data = new byte[_width * _height * comps];
            for (int row = 0; row < _height; row++)
            {
                int dstRow = _height - 1 - row;
                for (int x = 0; x < _width; x++)
                {
                    Color32 c = ToColor32(_pixels[row * _width + x]);
                    int d = (dstRow * _width + x) * comps;
                    data[d] = c.r;
                    data[d + 1] = c.g;
                    data[d + 2] = c.b;
                    if (!rgb)
                    {
                        data[d + 3] = c.a;
                    }
                }
            }
            using (MemoryStream stream = new MemoryStream())
            {
                StbImageWriteSharp.ImageWriter writer = new StbImageWriteSharp.ImageWriter();
                writer.WritePng(data, _width, _height, rgb ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        //-------------- INTERNALS --------------

        private void Allocate(int w, int h)
        {
            _width = Math.Max(0, w);
            _height = Math.Max(0, h);
            _pixels = new Color[_width * _height];
        }

        private int Wrap(int v, int size)
        {
            switch (wrapMode)
            {
                case TextureWrapMode.Clamp:
                    return Math.Clamp(v, 0, size - 1);
                case TextureWrapMode.Mirror:
                {
                    int period = size * 2;
                    int m = ((v % period) + period) % period;
                    return m < size ? m : period - 1 - m;
                }
                case TextureWrapMode.MirrorOnce:
                {
                    int m = v < 0 ? -v - 1 : v;
                    return Math.Min(m, size - 1);
                }
                default:
                    return ((v % size) + size) % size;
            }
        }

        // Stored as the format holds it: 8-bit channels round to /255, RGB24 has no alpha, float formats keep the value.
        private Color Quantize(Color c)
        {
            switch (format)
            {
                case TextureFormat.RHalf:
                case TextureFormat.RGHalf:
                case TextureFormat.RGBAHalf:
                case TextureFormat.RFloat:
                case TextureFormat.RGFloat:
                case TextureFormat.RGBAFloat:
                    return c;
                // RGB565 and DXT1 keep 8 bits per channel here, finer than the 5-6-5 bits or block
                // compression Unity stores, so values read back can differ from Unity's.
                case TextureFormat.RGB24:
                case TextureFormat.RGB565:
                case TextureFormat.DXT1:
                {
                    Color32 q = ToColor32(c);
                    return new Color(q.r / 255f, q.g / 255f, q.b / 255f, 1f);
                }
                // ARGB4444, RGBA4444 and DXT5 also keep full 8-bit channels here, rather than 4
                // bits per channel or block compression as in Unity.
                default:
                {
                    Color32 q = ToColor32(c);
                    return new Color(q.r / 255f, q.g / 255f, q.b / 255f, q.a / 255f);
                }
            }
        }

        private static Color32 ToColor32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        private static byte ToByte(float f)
        {
            return (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f);
        }

    }
}
