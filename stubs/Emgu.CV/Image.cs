// Stand-in for Emgu.CV (not served; its runtime is native and x64-only): Image<TColor, TDepth> held
// as a managed TDepth[row, col, channel] array, with Bytes, Resize (bilinear / bicubic), colour and
// depth Convert, and Save as PNG (written here, no native codec).
using System;
using System.IO;
using System.IO.Compression;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    /// <summary>Gives FAST and Lucas-Kanade an image's intensities as floats, row-major.</summary>
    internal interface IGraySource
    {
        int Width { get; }

        int Height { get; }

        float[] GrayPlane();
    }

    /// <summary>An image of TColor pixels with byte or float samples; rows hold exactly Width pixels.</summary>
    public class Image<TColor, TDepth> : IInputArray, IGraySource
        where TColor : struct, IColor
        where TDepth : new()
    {
        private readonly TDepth[,,] _data;

        public Image(int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(width), "An image needs a positive width and height");
            }
            _data = new TDepth[height, width, new TColor().Dimension];
        }

        public int Width => _data.GetLength(1);

        public int Height => _data.GetLength(0);

        public int NumberOfChannels => _data.GetLength(2);

        /// <summary>The samples as [row, col, channel].</summary>
        public TDepth[,,] Data => _data;

        /// <summary>
        /// The raw samples, row-major, channels interleaved. Setting copies as many bytes as both
        /// sides hold, so a longer buffer (e.g. a whole camera frame) fills the image from its start.
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                byte[] bytes = new byte[Buffer.ByteLength(_data)];
                Buffer.BlockCopy(_data, 0, bytes, 0, bytes.Length);
                return bytes;
            }
            set
            {
                Buffer.BlockCopy(value, 0, _data, 0, Math.Min(value.Length, Buffer.ByteLength(_data)));
            }
        }

        /// <summary>Scales to width x height; source positions map pixel centre to pixel centre, edges repeat.</summary>
        public Image<TColor, TDepth> Resize(int width, int height, Inter interpolationType)
        {
            int w = Width;
            int h = Height;
            int c = NumberOfChannels;
            // Only Inter.Cubic changes the kernel in this stub. Every other mode, Nearest and Area
            // included, gets 2-tap bilinear weights, unlike Emgu.CV, where OpenCV's resize gives
            // each mode its own interpolation.
            int taps = interpolationType == Inter.Cubic ? 4 : 2;
            Taps(w, width, taps, out int[] xi, out double[] xw);
            Taps(h, height, taps, out int[] yi, out double[] yw);
            double[] src = ReadSamples();
            double[] rows = new double[h * width * c];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int k = 0; k < c; k++)
                    {
                        double sum = 0;
                        for (int t = 0; t < taps; t++)
                        {
                            sum += xw[x * taps + t] * src[(y * w + xi[x * taps + t]) * c + k];
                        }
                        rows[(y * width + x) * c + k] = sum;
                    }
                }
            }
            double[] dst = new double[height * width * c];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int k = 0; k < c; k++)
                    {
                        double sum = 0;
                        for (int t = 0; t < taps; t++)
                        {
                            sum += yw[y * taps + t] * rows[(yi[y * taps + t] * width + x) * c + k];
                        }
                        dst[(y * width + x) * c + k] = sum;
                    }
                }
            }
            Image<TColor, TDepth> result = new Image<TColor, TDepth>(width, height);
            result.WriteSamples(dst);
            return result;
        }

        /// <summary>The same picture in another colour (Gray, Rgb, Bgr) and depth; values keep their scale, bytes round and saturate.</summary>
        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>()
            where TOtherColor : struct, IColor
            where TOtherDepth : new()
        {
            Image<TOtherColor, TOtherDepth> result = new Image<TOtherColor, TOtherDepth>(Width, Height);
            result.WriteSamples(Recolour(ReadSamples(), Kind(), Image<TOtherColor, TOtherDepth>.Kind()));
            return result;
        }

        /// <summary>Writes an 8-bit PNG (gray, or colour in true red/green/blue order); samples are rounded and saturated to 0..255.</summary>
        public void Save(string fileName)
        {
            // This stub accepts only a .png name and throws for any other extension, unlike
            // Emgu.CV, whose Save picks an OpenCV image encoder by extension and also writes
            // formats such as JPEG and BMP.
            if (!string.Equals(Path.GetExtension(fileName), ".png", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("This Emgu.CV stand-in saves PNG files only: " + fileName);
            }
            bool gray = Kind() == 0;
            double[] samples = Recolour(ReadSamples(), Kind(), gray ? 0 : 1);
            int channels = gray ? 1 : 3;
            int stride = Width * channels;
            byte[] raw = new byte[Height * (stride + 1)];
            for (int y = 0; y < Height; y++)
            {
                for (int i = 0; i < stride; i++)
                {
                    raw[y * (stride + 1) + 1 + i] = ToByte(samples[y * stride + i]);
                }
            }
            byte[] header = new byte[13];
            PutInt(header, 0, Width);
            PutInt(header, 4, Height);
            header[8] = 8;
            header[9] = (byte)(gray ? 0 : 2);
            MemoryStream idat = new MemoryStream();
            using (ZLibStream z = new ZLibStream(idat, CompressionLevel.Optimal, true))
            {
                z.Write(raw, 0, raw.Length);
            }
            using (FileStream file = File.Create(fileName))
            {
                file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                WriteChunk(file, "IHDR", header);
                WriteChunk(file, "IDAT", idat.ToArray());
                WriteChunk(file, "IEND", new byte[0]);
            }
        }

        float[] IGraySource.GrayPlane()
        {
            double[] samples = Recolour(ReadSamples(), Kind(), 0);
            float[] plane = new float[samples.Length];
            for (int i = 0; i < samples.Length; i++)
            {
                plane[i] = (float)samples[i];
            }
            return plane;
        }

        // 0 = Gray, 1 = Rgb, 2 = Bgr.
        private static int Kind()
        {
            // Only Gray, Rgb and Bgr are accepted here, so Image types with other Emgu.CV colours,
            // such as Hsv, Lab or Bgra, throw on Convert, Save or GrayPlane in this stub, unlike
            // Emgu.CV, which converts them through OpenCV.
            int kind = Array.IndexOf(new[] { typeof(Gray), typeof(Rgb), typeof(Bgr) }, typeof(TColor));
            if (kind < 0)
            {
                throw new NotSupportedException("Colour " + typeof(TColor).Name + " is not supported by this Emgu.CV stand-in");
            }
            return kind;
        }

        // Interleaved samples from one colour kind to another (gray = 0.299 R + 0.587 G + 0.114 B).
        private static double[] Recolour(double[] samples, int from, int to)
        {
            if (from == to)
            {
                return samples;
            }
            int n = from == 0 ? samples.Length : samples.Length / 3;
            double[] result = new double[to == 0 ? n : 3 * n];
            for (int i = 0; i < n; i++)
            {
                double r = from == 0 ? samples[i] : samples[3 * i + (from == 1 ? 0 : 2)];
                double g = from == 0 ? samples[i] : samples[3 * i + 1];
                double b = from == 0 ? samples[i] : samples[3 * i + (from == 1 ? 2 : 0)];
                if (to == 0)
                {
                    result[i] = 0.299 * r + 0.587 * g + 0.114 * b;
                }
                else
                {
                    result[3 * i + (to == 1 ? 0 : 2)] = r;
                    result[3 * i + 1] = g;
                    result[3 * i + (to == 1 ? 2 : 0)] = b;
                }
            }
            return result;
        }

        private double[] ReadSamples()
        {
            double[] samples = new double[_data.Length];
            int i = 0;
            // Only byte and float samples are read or written in this stub, so Resize, Convert,
            // Save and GrayPlane throw for other depths such as double or ushort, which Emgu.CV
            // images support.
            switch ((object)_data)
            {
                case byte[,,] b:
                    foreach (byte v in b)
                    {
                        samples[i++] = v;
                    }
                    break;
                case float[,,] f:
                    foreach (float v in f)
                    {
                        samples[i++] = v;
                    }
                    break;
                default:
                    throw new NotSupportedException("Depth " + typeof(TDepth).Name + " is not supported by this Emgu.CV stand-in");
            }
            return samples;
        }

        private void WriteSamples(double[] samples)
        {
            int n = samples.Length;
            switch ((object)_data)
            {
                case byte[,,] b:
                    byte[] bytes = new byte[n];
                    for (int i = 0; i < n; i++)
                    {
                        bytes[i] = ToByte(samples[i]);
                    }
                    Buffer.BlockCopy(bytes, 0, b, 0, n);
                    break;
                case float[,,] f:
                    float[] floats = new float[n];
                    for (int i = 0; i < n; i++)
                    {
                        floats[i] = (float)samples[i];
                    }
                    Buffer.BlockCopy(floats, 0, f, 0, n * sizeof(float));
                    break;
                default:
                    throw new NotSupportedException("Depth " + typeof(TDepth).Name + " is not supported by this Emgu.CV stand-in");
            }
        }

        private static byte ToByte(double v)
        {
            return (byte)Math.Clamp(Math.Round(v), 0, 255);
        }

        // Source indices and weights of each destination position (2 taps: linear, 4 taps: cubic).
        private static void Taps(int src, int dst, int taps, out int[] index, out double[] weight)
        {
            index = new int[dst * taps];
            weight = new double[dst * taps];
            double scale = (double)src / dst;
            for (int i = 0; i < dst; i++)
            {
                double s = (i + 0.5) * scale - 0.5;
                int i0 = (int)Math.Floor(s);
                double t = s - i0;
                for (int k = 0; k < taps; k++)
                {
                    int offset = taps == 4 ? k - 1 : k;
                    index[i * taps + k] = Math.Clamp(i0 + offset, 0, src - 1);
                    weight[i * taps + k] = taps == 4 ? Cubic(t - offset) : (k == 0 ? 1 - t : t);
                }
            }
        }

        // Keys' cubic convolution kernel with a = -0.75.
        private static double Cubic(double x)
        {
            const double a = -0.75;
            x = Math.Abs(x);
            if (x < 1)
            {
                return ((a + 2) * x - (a + 3)) * x * x + 1;
            }
            if (x < 2)
            {
                return ((a * x - 5 * a) * x + 8 * a) * x - 4 * a;
            }
            return 0;
        }

        private static void PutInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] chunk = new byte[data.Length + 12];
            PutInt(chunk, 0, data.Length);
            for (int i = 0; i < 4; i++)
            {
                chunk[4 + i] = (byte)type[i];
            }
            Array.Copy(data, 0, chunk, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < data.Length + 8; i++)
            {
                crc ^= chunk[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            PutInt(chunk, data.Length + 8, (int)~crc);
            stream.Write(chunk, 0, chunk.Length);
        }
    }
}
