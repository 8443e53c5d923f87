// Stands in for Emgu.CV (not served; its runtime is native and x64-only): the Android bitmap
// conversion, from the bitmap's RGBA pixels.
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public static class BitmapExtension
    {
        public static Image<TColor, TDepth> ToImage<TColor, TDepth>(this Android.Graphics.Bitmap bitmap)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var buffer = Java.Nio.ByteBuffer.Allocate(bitmap.ByteCount);
            bitmap.CopyPixelsToBuffer(buffer);
            buffer.Rewind();
            var pixels = new byte[bitmap.ByteCount];
            buffer.Get(pixels);

            var image = new Image<Rgb, byte>(bitmap.Width, bitmap.Height);
            var data = image.Data;
            for (int row = 0, i = 0; row < bitmap.Height; row++)
                for (var col = 0; col < bitmap.Width; col++, i += 4)
                {
                    data[row, col, 0] = pixels[i];
                    data[row, col, 1] = pixels[i + 1];
                    data[row, col, 2] = pixels[i + 2];
                }
            return image.Convert<TColor, TDepth>();
        }
    }
}
