// Stand-in for Mono.Android's Android.Graphics (Bitmap, BitmapFactory, Matrix, Color over SkiaSharp with real
// pixel work; Canvas, Paint, Shader, LinearGradient by signature), Android.Graphics.Drawables and
// Android.Media.ExifInterface (reads the EXIF orientation of a JPEG).
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : IDisposable
    {
        internal SKBitmap Sk;

        internal Bitmap(SKBitmap sk) { Sk = sk; }

        public int Width => Sk.Width;
        public int Height => Sk.Height;

        /// <summary>
        /// Always answers Argb8888, whatever the pixels were decoded as; Android reports the
        /// bitmap's actual configuration.
        /// </summary>
        public Config GetConfig() => Config.Argb8888;

        /// <summary>
        /// Both arguments are ignored and the copy keeps the source's pixel format, whereas Android
        /// converts the copy to the requested configuration and sets its mutability.
        /// </summary>
        public Bitmap Copy(Config config, bool isMutable) => new Bitmap(Sk.Copy());

        /// <summary>ARGB ints of the rectangle (x, y, width, height) into pixels[offset + row * stride + column].</summary>
        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            SKColor[] all = Sk.Pixels;
            for (int r = 0; r < height; r++)
                for (int c = 0; c < width; c++)
                    pixels[offset + r * stride + c] = (int)(uint)all[(y + r) * Sk.Width + x + c];
        }

        /// <summary>
        /// No mutability check is made here; Android throws IllegalStateException when the bitmap
        /// is immutable.
        /// </summary>
        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            SKColor[] all = Sk.Pixels;
            for (int r = 0; r < height; r++)
                for (int c = 0; c < width; c++)
                    all[(y + r) * Sk.Width + x + c] = (SKColor)(uint)pixels[offset + r * stride + c];
            Sk.Pixels = all;
        }

        public bool Compress(CompressFormat format, int quality, Stream stream) =>
            Sk.Encode(stream, format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality);

        public void Recycle() => Sk.Dispose();

        public void Dispose() => Sk.Dispose();

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            SKBitmap sk = new SKBitmap(dstWidth, dstHeight);
            src.Sk.ScalePixels(sk, filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : new SKSamplingOptions(SKFilterMode.Nearest));
            return new Bitmap(sk);
        }

        /// <summary>The rectangle (x, y, width, height) of source transformed by m, moved to the new bitmap's origin.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            SKMatrix mat = m?.Sk ?? SKMatrix.Identity;
            SKRect rect = mat.MapRect(new SKRect(0, 0, width, height));
            SKBitmap sk = new SKBitmap((int)Math.Round(rect.Width), (int)Math.Round(rect.Height));
            using (SKCanvas canvas = new SKCanvas(sk))
            using (SKImage img = SKImage.FromBitmap(source.Sk))
            {
                canvas.Translate(-rect.Left, -rect.Top);
                canvas.Concat(mat);
                canvas.DrawImage(img, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height),
                    new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest));
            }
            return new Bitmap(sk);
        }

        public sealed class Config
        {
            public static readonly Config Argb8888 = new Config();
        }

        public sealed class CompressFormat
        {
            public static readonly CompressFormat Jpeg = new CompressFormat();
            public static readonly CompressFormat Png = new CompressFormat();
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName)
        {
            SKBitmap sk = File.Exists(pathName) ? SKBitmap.Decode(pathName) : null;
            return sk == null ? null : new Bitmap(sk);
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            SKBitmap sk = stream == null ? null : SKBitmap.Decode(stream);
            return sk == null ? null : new Bitmap(sk);
        }
    }

    public class Matrix : IDisposable
    {
        internal SKMatrix Sk = SKMatrix.Identity;

        public bool PreRotate(float degrees)
        {
            Sk = Sk.PreConcat(SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }

        public void Dispose() { }
    }

    public struct Color
    {
        private readonly int _iArgb;

        public Color(int argb) { _iArgb = argb; }
        public Color(byte r, byte g, byte b, byte a) { _iArgb = (a << 24) | (r << 16) | (g << 8) | b; }

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));


        public static explicit operator int(Color color) => color._iArgb;
    }

    [Flags]
    public enum PaintFlags { UnderlineText = 8 }

    public class Shader
    {
        public sealed class TileMode
        {
            public static readonly TileMode Mirror = new TileMode();
        }
    }

    public class LinearGradient : Shader
    {
        /// <summary>
        /// All arguments are dropped and no gradient exists, unlike Android, where the shader
        /// paints the two colours between the given points.
        /// </summary>
        public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile) { }
    }

    public class Paint
    {
        public bool Dither { get; set; }
        /// <summary>
        /// The shader is only returned and not kept, whereas Android's Paint stores it for later
        /// drawing.
        /// </summary>
        public Shader SetShader(Shader shader) => shader;
    }

    public class Canvas
    {
        /// <summary>
        /// Draws nothing; Android fills the canvas's clip with the paint.
        /// </summary>
        public void DrawPaint(Paint paint) { }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>Only imported by the app.</summary>
    public class Drawable { }
}

namespace Android.Media
{
    public class ExifInterface
    {
        public const string TagOrientation = "Orientation";

        private readonly int _iOrientation;

        public ExifInterface(string filename)
        {
            // Any read failure is swallowed and leaves the orientation at 0, whereas Android's
            // constructor throws IOException.
            try { _iOrientation = ReadOrientation(System.IO.File.ReadAllBytes(filename)); }
            catch { }
        }

        /// <summary>The orientation as text; null when the file has none.</summary>
        public string GetAttribute(string tag) => tag == TagOrientation && _iOrientation > 0 ? _iOrientation.ToString() : null;

        /// <summary>Walks the JPEG markers to APP1 "Exif", then IFD0 of its TIFF block for tag 0x0112.</summary>
        private static int ReadOrientation(byte[] b)
        {
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8)
                return 0;
            int p = 2;
            while (p + 4 <= b.Length && b[p] == 0xFF)
            {
                int marker = b[p + 1], len = (b[p + 2] << 8) | b[p + 3];
                if (marker == 0xDA || marker == 0xD9)
                    break;
                if (marker == 0xE1 && len > 8 && b[p + 4] == 'E' && b[p + 5] == 'x' && b[p + 6] == 'i' && b[p + 7] == 'f')
                {
                    int t = p + 10;
                    bool le = b[t] == 'I';
                    Func<int, int> u16 = o => le ? b[t + o] | (b[t + o + 1] << 8) : (b[t + o] << 8) | b[t + o + 1];
                    Func<int, int> u32 = o => le ? u16(o) | (u16(o + 2) << 16) : (u16(o) << 16) | u16(o + 2);
                    int ifd = u32(4), n = u16(ifd);
                    for (int i = 0; i < n; i++)
                    {
                        int e = ifd + 2 + i * 12;
                        if (u16(e) == 0x0112)
                            return u16(e + 8);
                    }
                    return 0;
                }
                p += 2 + len;
            }
            return 0;
        }
    }
}
