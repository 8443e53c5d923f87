using System;
using System.IO;
using System.Linq;
using JalmeTix.Imaging.PointModel;
using SkiaSharp;
using ZXing;
using ZXing.QrCode;

namespace Ralvolix.Core.Tests
{
    /// <summary>
    /// Camera frames of the calprotectin cassette, drawn from the shipped point model: the
    /// cassette outline, the result window with its strip, the C and T lines darker than the strip
    /// by the given amounts, and the batch barcode.
    /// </summary>
    public static class CassetteFrames
    {
        public const int Width = 640;
        public const int Height = 480;

        public static Model PointModel()
        {
            using var stream = typeof(App).Assembly.GetManifestResourceStream("Ralvolix.Core.Resources.cale_pmf.json");
            return PMFLoader.LoadPointModelFile(new StreamReader(stream).ReadToEnd());
        }

        /// <summary>
        /// A frame with the cassette where the reader's initial outline is, moved by the given
        /// pixels and degrees as a hand would hold it.
        /// </summary>
        public static SKBitmap Draw(int cDrop, int tDrop, string barcode = "CALE_B1001", float dx = 6, float dy = -4, float degrees = 1.5f, bool cassette = true)
        {
            var bitmap = new SKBitmap(Width, Height);
            using var canvas = new SKCanvas(bitmap);
            canvas.Clear(new SKColor(45, 45, 45));
            if (!cassette)
                return bitmap;

            // The model's 320 x 100 outline at 1.5 pixels a unit, centred, as the fitter starts.
            canvas.Translate(Width / 2f + dx, Height / 2f + dy);
            canvas.RotateDegrees(degrees);
            canvas.Scale(1.5f);
            canvas.Translate(-160, -50);

            using var paint = new SKPaint { IsAntialias = true };
            void Fill(float left, float top, float right, float bottom, byte grey)
            {
                paint.Color = new SKColor(grey, grey, grey);
                canvas.DrawRect(new SKRect(left, top, right, bottom), paint);
            }

            Fill(0, 0, 320, 100, 205);
            Fill(140, 32, 250, 68, 240);
            Fill(167, 32, 173, 68, (byte)(240 - cDrop));
            Fill(212, 32, 218, 68, (byte)(240 - tDrop));

            var code = new QRCodeWriter().encode(barcode, BarcodeFormat.QR_CODE, 0, 0);
            var module = 80f / code.Width;
            Fill(25, 10, 105, 90, 255);
            for (var y = 0; y < code.Height; y++)
                for (var x = 0; x < code.Width; x++)
                    if (code[x, y])
                        Fill(25 + x * module, 10 + y * module, 25 + (x + 1) * module, 10 + (y + 1) * module, 0);
            return bitmap;
        }

        /// <summary>Writes the frames into a new folder for the camera and returns it.</summary>
        public static string Folder(params SKBitmap[] frames)
        {
            var folder = Path.Combine(Path.GetTempPath(), "ralvolix-frames-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            for (var i = 0; i < frames.Length; i++)
            {
                using var file = File.Create(Path.Combine(folder, $"frame{i:D2}.png"));
                frames[i].Encode(file, SKEncodedImageFormat.Png, 100);
            }
            return folder;
        }

        /// <summary>The Y plane and neutral chroma of a frame, as the camera gives it.</summary>
        public static byte[] Nv21(SKBitmap frame)
        {
            var nv21 = Enumerable.Repeat((byte)128, Width * Height * 3 / 2).ToArray();
            for (var y = 0; y < Height; y++)
                for (var x = 0; x < Width; x++)
                {
                    var c = frame.GetPixel(x, y);
                    nv21[y * Width + x] = (byte)Math.Round(0.299 * c.Red + 0.587 * c.Green + 0.114 * c.Blue);
                }
            return nv21;
        }
    }
}
