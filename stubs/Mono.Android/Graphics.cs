// Stand-in for Mono.Android (the Android host): bitmaps and drawing on SkiaSharp. Pixels are
// kept in Android's ARGB_8888 memory order (R, G, B, A bytes).
using System;
using System.IO;
using Android.Content.Res;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>
    /// Wraps SkiaSharp bitmaps, canvases and paints behind Android graphics calls, keeping pixels
    /// as unpremultiplied RGBA bytes so that a bitmap's memory can be copied straight into a
    /// buffer.
    /// </summary>
    public class Bitmap : Java.Lang.Object
    {
        public sealed class Config
        {
            public static readonly Config Argb8888 = new Config();

            private Config()
            {
            }
        }

        public sealed class CompressFormat
        {
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);

            internal readonly SKEncodedImageFormat Format;

            private CompressFormat(SKEncodedImageFormat format)
            {
                Format = format;
            }
        }

        internal Bitmap(SKBitmap skBitmap)
        {
            SkBitmap = skBitmap;
        }

        internal SKBitmap SkBitmap { get; }

        public int Width => SkBitmap.Width;
        public int Height => SkBitmap.Height;
        public int RowBytes => SkBitmap.RowBytes;
        public int ByteCount => SkBitmap.ByteCount;

        public Config GetConfig() => Config.Argb8888;

        internal static SKBitmap NewSkBitmap(int width, int height) =>
            new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul));

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(NewSkBitmap(width, height));

        /// <summary>Colours are 0xAARRGGBB values, row by row.</summary>
        public static Bitmap CreateBitmap(int[] colors, int width, int height, Config config)
        {
            var bitmap = NewSkBitmap(width, height);
            var pixels = new byte[width * height * 4];
            for (var i = 0; i < width * height; i++)
            {
                var c = colors[i];
                pixels[i * 4] = (byte)(c >> 16);
                pixels[i * 4 + 1] = (byte)(c >> 8);
                pixels[i * 4 + 2] = (byte)c;
                pixels[i * 4 + 3] = (byte)(c >> 24);
            }
            System.Runtime.InteropServices.Marshal.Copy(pixels, 0, bitmap.GetPixels(), pixels.Length);
            return new Bitmap(bitmap);
        }

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
        {
            var bitmap = NewSkBitmap(width, height);
            source.SkBitmap.ExtractSubset(bitmap, new SKRectI(x, y, x + width, y + height));
            return new Bitmap(bitmap.Copy());
        }

        /// <summary>
        /// Copies from the start of the buffer's memory and leaves its position as it was, unlike
        /// Android, which writes at the position, advances it and throws when the buffer is too
        /// small.
        /// </summary>
        public void CopyPixelsToBuffer(Java.Nio.Buffer dst)
        {
            unsafe
            {
                new ReadOnlySpan<byte>((void*)SkBitmap.GetPixels(), ByteCount).CopyTo(new Span<byte>((void*)dst.Address, ByteCount));
            }
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var image = SKImage.FromBitmap(SkBitmap))
            using (var data = image.Encode(format.Format, quality))
            {
                data.SaveTo(stream);
            }
            // Always true here, unlike Android, which returns false when compression fails.
            return true;
        }
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InScaled { get; set; }
        }

        /// <summary>
        /// The options are ignored, unlike Android, which honours them.
        /// </summary>
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            using (var decoded = SKBitmap.Decode(pathName))
            {
                return decoded == null ? null : new Bitmap(decoded.Copy(SKColorType.Rgba8888));
            }
        }

        /// <summary>The drawable with the id, a blank placeholder when it has no image of its own.</summary>
        public static Bitmap DecodeResource(Resources res, int id) => id == 0 ? null : Bitmap.CreateBitmap(48, 48, Bitmap.Config.Argb8888);
    }

    public struct Color
    {
        private readonly uint _argb;

        public Color(uint argb)
        {
            _argb = argb;
        }

        public static Color Red => new Color(0xFFFF0000);
        public static Color Green => new Color(0xFF00FF00);
        public static Color Blue => new Color(0xFF0000FF);
        public static Color Yellow => new Color(0xFFFFFF00);

        internal SKColor ToSk() => new SKColor(_argb);
    }

    public class Rect
    {
        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        internal SKRect ToSk() => new SKRect(Left, Top, Right, Bottom);
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style
        {
            Fill,
            Stroke
        }

        internal SKPaint SkPaint { get; } = new SKPaint { Color = SKColors.Black };

        public Color Color
        {
            // Keeps the paint's current alpha, unlike Android's setColor, which also takes the
            // colour's alpha.
            set => SkPaint.Color = value.ToSk().WithAlpha(SkPaint.Color.Alpha);
        }

        public int Alpha
        {
            get => SkPaint.Color.Alpha;
            set => SkPaint.Color = SkPaint.Color.WithAlpha((byte)value);
        }

        public float StrokeWidth
        {
            get => SkPaint.StrokeWidth;
            set => SkPaint.StrokeWidth = value;
        }

        public void SetStyle(Style style)
        {
            SkPaint.Style = style == Style.Fill ? SKPaintStyle.Fill : SKPaintStyle.Stroke;
        }
    }

    public class Canvas : Java.Lang.Object
    {
        private readonly SKCanvas _canvas;

        public Canvas(Bitmap bitmap)
        {
            _canvas = new SKCanvas(bitmap.SkBitmap);
            Width = bitmap.Width;
            Height = bitmap.Height;
        }

        internal Canvas(SKCanvas canvas, int width, int height)
        {
            _canvas = canvas;
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
        {
            var source = src?.ToSk() ?? new SKRect(0, 0, bitmap.Width, bitmap.Height);
            _canvas.DrawBitmap(bitmap.SkBitmap, source, dst.ToSk(), paint?.SkPaint);
        }

        public void DrawRect(float left, float top, float right, float bottom, Paint paint)
        {
            _canvas.DrawRect(new SKRect(left, top, right, bottom), paint.SkPaint);
        }

        public void DrawPoint(float x, float y, Paint paint)
        {
            _canvas.DrawPoint(x, y, paint.SkPaint);
        }

        public void Translate(float dx, float dy)
        {
            _canvas.Translate(dx, dy);
        }

        public void Rotate(float degrees)
        {
            _canvas.RotateDegrees(degrees);
        }
    }
}
