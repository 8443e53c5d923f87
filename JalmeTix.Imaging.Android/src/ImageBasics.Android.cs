/*
 * Turns camera frames or bitmaps into 8-bit luminance images and finds edges in them. EvrimexImage
 * keeps the source luminance array and copies its first roi.W * roi.H bytes into a direct buffer.
 * It can also rebuild an ARGB bitmap from YUV or gray data. RsImageOp computes Sobel gradients and
 * Canny edges in managed code. It writes either into caller arrays or into its own direct buffers,
 * which are read back through getters. ImageFilters feeds an image's array or buffer to RsImageOp
 * and, for distance transforms, hands the edge-map buffer to DistTransformOp. It then copies that
 * result into caller arrays.
 */
using System;
using Java.Nio;
using Android.Graphics;
using Android.Renderscripts;
using Android.Runtime;
using JalmeTix.Imaging.ImageBasics;

namespace JalmeTix.Imaging.Android
{
    /// <summary>
    /// The Java class RenderscriptImageOp, computed in managed code: Canny edges and Sobel
    /// gradients of a w x h luminance image.
    /// </summary>
    [global::Android.Runtime.Register("com/evrimexreader/renderscripttest/RenderscriptImageOp", DoNotGenerateAcw = true)]
    public class RsImageOp : Java.Lang.Object
    {
        /// <summary>
        /// Frame size fixed at construction; every working array and result buffer holds exactly _w
        /// * _h elements, so the images passed in must have this size.
        /// </summary>
        private readonly int _w;
        private readonly int _h;

        // Managed working copies for the buffer overload.
        private readonly byte[] _input;
        private readonly int[] _edges;
        private readonly float[] _gradX;
        private readonly float[] _gradY;
        /// <summary>
        /// Scratch gradient magnitudes written by the Sobel pass and read by suppression; both
        /// Canny overloads share it and _stack, so calls on one instance must not overlap.
        /// </summary>
        private readonly float[] _magnitude;
        /// <summary>
        /// Pixel indices of strong edges waiting for hysteresis; a pixel is marked 2 before it is
        /// pushed and only pixels marked 1 are pushed, so each index enters once and w * h slots
        /// suffice.
        /// </summary>
        private readonly int[] _stack;

        // Results of Canny(ByteBuffer), read through the getters below.
        private readonly IntBuffer _edgeMapBuffer;
        private readonly FloatBuffer _gradXBuffer;
        private readonly FloatBuffer _gradYBuffer;

        [global::Android.Runtime.Register(".ctor", "(Landroid/renderscript/RenderScript;II)V", "")]
        public RsImageOp(global::Android.Renderscripts.RenderScript rs, int w, int h) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            _w = w;
            _h = h;
            _input = new byte[w * h];
            _edges = new int[w * h];
            _gradX = new float[w * h];
            _gradY = new float[w * h];
            _magnitude = new float[w * h];
            _stack = new int[w * h];
            // Native byte order makes the ints written by Marshal.Copy read back correctly through
            // the IntBuffer; 4 bytes per element, e.g. 640 x 480 gives 1,228,800 bytes.
            _edgeMapBuffer = ByteBuffer.AllocateDirect(w * h * sizeof(int)).Order(ByteOrder.NativeOrder()).AsIntBuffer();
            _gradXBuffer = ByteBuffer.AllocateDirect(w * h * sizeof(float)).Order(ByteOrder.NativeOrder()).AsFloatBuffer();
            _gradYBuffer = ByteBuffer.AllocateDirect(w * h * sizeof(float)).Order(ByteOrder.NativeOrder()).AsFloatBuffer();
        }

        /// <summary>
        /// Canny of the first w * h bytes of input into managed arrays of at least w * h: edgeMap
        /// gets 1 on edges and 0 elsewhere, gradX and gradY the Sobel gradients. Returns the
        /// number of edge pixels.
        /// </summary>
        public int CannyByte(byte[] input, int thres_l, int thres_h, int[] edgeMap, float[] gradX, float[] gradY)
        {
            int n = _w * _h;
            // Longer arrays are accepted; only their first n elements are read or written.
            if (input.Length < n || edgeMap.Length < n || gradX.Length < n || gradY.Length < n)
                throw new ArgumentException("Canny arrays must hold " + n + " elements.");
            return RunCanny(input, thres_l, thres_h, edgeMap, gradX, gradY);
        }

        /// <summary>
        /// Canny of the w * h luminance bytes in the direct buffer; results stay in this object's
        /// buffers and are read afterwards through the getters below.
        /// </summary>
        public int Canny(ByteBuffer cameraData, int thres_l, int thres_h)
        {
            int n = _w * _h;
            // Reads n bytes from the address that NioBuffers.Address returns for the buffer, so
            // cameraData must hold at least w * h bytes.
            System.Runtime.InteropServices.Marshal.Copy(NioBuffers.Address(cameraData, n), _input, 0, n);
            int count = RunCanny(_input, thres_l, thres_h, _edges, _gradX, _gradY);
            // Results go into the same three direct buffers on every call, so an earlier result is
            // overwritten by the next Canny.
            System.Runtime.InteropServices.Marshal.Copy(_edges, 0, _edgeMapBuffer.GetDirectBufferAddress(), n);
            System.Runtime.InteropServices.Marshal.Copy(_gradX, 0, _gradXBuffer.GetDirectBufferAddress(), n);
            System.Runtime.InteropServices.Marshal.Copy(_gradY, 0, _gradYBuffer.GetDirectBufferAddress(), n);
            return count;
        }

        /// <summary>
        /// Edge map of the last Canny: w * h ints, 1 on edges, 0 elsewhere.
        /// </summary>
        public IntBuffer GetEdgeMapBuffer()
        {
            // The same buffer object is returned each time; its contents reflect only the most
            // recent Canny(ByteBuffer) call.
            return _edgeMapBuffer;
        }

        /// <summary>
        /// Sobel gradient along x (columns) of the last Canny, w * h floats.
        /// </summary>
        public FloatBuffer GetGradXBuffer()
        {
            return _gradXBuffer;
        }

        /// <summary>
        /// Sobel gradient along y (rows) of the last Canny, w * h floats.
        /// </summary>
        public FloatBuffer GetGradYBuffer()
        {
            return _gradYBuffer;
        }

        /// <summary>
        /// 3x3 Sobel (borders replicated), non-maximum suppression across the gradient direction,
        /// then hysteresis: pixels of magnitude >= hi seed edges that grow through 8-connected
        /// pixels of magnitude >= lo.
        /// </summary>
        private int RunCanny(byte[] input, int lo, int hi, int[] edges, float[] gx, float[] gy)
        {
            int w = _w, h = _h;
            float[] mag = _magnitude;

            for (int y = 0; y < h; y++)
            {
                // Clamped row offsets replicate the border: at y = 0, rm equals r0, so the top row
                // stands in for the missing row above.
                int rm = Math.Max(y - 1, 0) * w, r0 = y * w, rp = Math.Min(y + 1, h - 1) * w;
                for (int x = 0; x < w; x++)
                {
                    int xm = Math.Max(x - 1, 0), xp = Math.Min(x + 1, w - 1);
                    // Column difference weighted 1-2-1 down the rows; a step from 0 to 100 between
                    // columns gives dx = 100 + 200 + 100 = 400 and dy = 0.
                    int dx = input[rm + xp] + 2 * input[r0 + xp] + input[rp + xp] - input[rm + xm] - 2 * input[r0 + xm] - input[rp + xm];
                    int dy = input[rp + xm] + 2 * input[rp + x] + input[rp + xp] - input[rm + xm] - 2 * input[rm + x] - input[rm + xp];
                    gx[r0 + x] = dx;
                    gy[r0 + x] = dy;
                    // With 8-bit input |dx| and |dy| reach at most 1020, so magnitudes run up to
                    // about 1442, and lo and hi are on that scale.
                    mag[r0 + x] = (float)Math.Sqrt(dx * dx + dy * dy);
                }
            }

            // Non-maximum suppression on the inner pixels: 2 marks a strong edge (queued), 1 a
            // weak candidate. On a tie the first pixel along the gradient is kept.
            Array.Clear(edges, 0, w * h);
            int top = 0;
            for (int y = 1; y < h - 1; y++)
            {
                for (int x = 1; x < w - 1; x++)
                {
                    int i = y * w + x;
                    float m = mag[i];
                    // Pixels below lo can never become edges, so they stay 0 and are skipped.
                    if (m < lo)
                        continue;

                    float ax = Math.Abs(gx[i]), ay = Math.Abs(gy[i]);
                    int o;
                    // 0.414 and 2.414 are tan 22.5° and tan 67.5°, binning the gradient into
                    // horizontal (o = 1), vertical (o = w) or one of two diagonals chosen by the
                    // sign of gx * gy; e.g. gx = 400, gy = 0 compares with the left and right
                    // neighbours.
                    if (ay <= ax * 0.41421356f)
                        o = 1;
                    else if (ay >= ax * 2.41421356f)
                        o = w;
                    else
                        o = gx[i] * gy[i] > 0 ? w + 1 : w - 1;

                    // Keeps a pixel only if it is a peak along the gradient line, thinning thick
                    // ramps to one-pixel edges.
                    if (m > mag[i - o] && m >= mag[i + o])
                    {
                        if (m >= hi)
                        {
                            edges[i] = 2;
                            _stack[top++] = i;
                        }
                        else
                        {
                            edges[i] = 1;
                        }
                    }
                }
            }

            // Hysteresis: weak candidates connected to a strong edge become edges.
            while (top > 0)
            {
                // Only inner pixels are ever marked, so the eight neighbours i ± w ± 1 of a popped
                // pixel always lie inside the array.
                int i = _stack[--top];
                for (int dy = -w; dy <= w; dy += w)
                {
                    for (int dx = -1; dx <= 1; dx++)
                    {
                        int j = i + dy + dx;
                        if (edges[j] == 1)
                        {
                            edges[j] = 2;
                            _stack[top++] = j;
                        }
                    }
                }
            }

            int count = 0;
            // Turns the 0/1/2 marks into the 0/1 output: weak candidates never reached from a
            // strong edge drop to 0.
            for (int i = 0; i < w * h; i++)
            {
                if (edges[i] == 2)
                {
                    edges[i] = 1;
                    count++;
                }
                else
                {
                    edges[i] = 0;
                }
            }
            return count;
        }
    }

    /// <summary>
    /// Wraps a frame: Width and Height give the full frame, Roi the processed region, CameraBuffer
    /// a direct copy of the first roi.W * roi.H luminance bytes, and LuminanceArray the caller's
    /// array itself, not a copy.
    /// </summary>
    public class EvrimexImage : EvrimexImageBase
    {
        private byte[] _uArray;
        private byte[] _vArray;
        private int _yRowStride;
        private int _uvRowStride;
        private int _uvPixelStride;
        private bool _grayOnly;

        /// <summary>
        /// Luminance-only frame; without chroma planes ToBitmap falls to DecodeYUV, which then
        /// reads chroma stored after width * height bytes of the same array.
        /// </summary>
        public EvrimexImage(byte[] yCamera, ROI roi, int fullWidth, int fullHeight)
        {
            Width = fullWidth;
            Height = fullHeight;
            Roi = roi;

            CameraBuffer = Java.Nio.ByteBuffer.AllocateDirect(roi.W * roi.H).Order(Java.Nio.ByteOrder.NativeOrder());

            if (!CameraBuffer.IsDirect)
                throw new ArgumentException("Camera NIO Buffer is not direct!");

            IntPtr p_Camera = CameraBuffer.GetDirectBufferAddress();
            System.Runtime.InteropServices.Marshal.Copy(yCamera, 0, p_Camera, Roi.W * Roi.H);
            LuminanceArray = yCamera;
        }
        /// <summary>
        /// Keeps the three planes and their strides by reference so ToBitmap can decode them later.
        /// </summary>
        public EvrimexImage(byte[] yCamera, byte[] uCamera, byte[] vCamera, int yRowStride, int uvRowStride, int uvPixelStride, JalmeTix.Imaging.ImageBasics.ROI roi, int fullWidth, int fullHeight)
        {
            Width = fullWidth;
            Height = fullHeight;
            Roi = roi;
            _uArray = uCamera;
            _vArray = vCamera;
            _yRowStride = yRowStride; _uvRowStride = uvRowStride; _uvPixelStride = uvPixelStride;

            CameraBuffer = Java.Nio.ByteBuffer.AllocateDirect(roi.W * roi.H).Order(Java.Nio.ByteOrder.NativeOrder());

            if (!CameraBuffer.IsDirect)
                throw new ArgumentException("Camera NIO Buffer is not direct!");

            IntPtr p_Camera = CameraBuffer.GetDirectBufferAddress();
            System.Runtime.InteropServices.Marshal.Copy(yCamera, 0, p_Camera, Roi.W * Roi.H);
            LuminanceArray = yCamera;
        }

        /// <summary>
        /// Converts the bitmap to gray first; _grayOnly makes ToBitmap replicate that gray into all
        /// three channels.
        /// </summary>
        public EvrimexImage(Bitmap bitmap, ROI roi, int fullWidth, int fullHeight)
        {
            Width = fullWidth;
            Height = fullHeight;
            Roi = roi;
            Bitmap = bitmap;
            _grayOnly = true;
            CameraBuffer = ByteBuffer.AllocateDirect(roi.W * roi.H).Order(ByteOrder.NativeOrder());
            LuminanceArray = GetByteArrayFromBitmap(bitmap);

            if (!CameraBuffer.IsDirect)
                throw new ArgumentException("Camera NIO Buffer is not direct!");

            IntPtr p_Camera = CameraBuffer.GetDirectBufferAddress();
            System.Runtime.InteropServices.Marshal.Copy(LuminanceArray, 0, p_Camera, Roi.W * Roi.H);
        }


        public byte[] LuminanceArray { get; private set; }
        public ByteBuffer CameraBuffer { get; private set; }
        public Bitmap Bitmap { get; set; }
        public int[] Argb8Array { get; private set; }


        /// <summary>
        /// Picks the decoder by what the constructor stored: separate planes, then gray-only, else
        /// an interleaved array; Argb8Array and Bitmap are replaced on every call.
        /// </summary>
        public Bitmap ToBitmap()
        {
            Argb8Array = new int[Width*Height];
            if (LuminanceArray != null && _uArray!= null && _vArray != null)
            {
                DecodeYUV2(Argb8Array, LuminanceArray, _uArray, _vArray, Width, Height, _yRowStride, _uvRowStride, _uvPixelStride);
            }
            else if (_grayOnly)
            {
                int n = Math.Min(Argb8Array.Length, LuminanceArray.Length);
                for (int i = 0; i < n; i++)
                    Argb8Array[i] = (int)(0xff000000 + LuminanceArray[i] * 0x010101);
            }
            else
            {
                DecodeYUV(Argb8Array, LuminanceArray, Width, Height);
            }
            var img = Bitmap.CreateBitmap(Argb8Array, Width, Height, Bitmap.Config.Argb8888);
            Bitmap = img;
            return img;
        }

        /// <summary>
        /// Expects data to hold a width * height luminance plane followed by interleaved chroma
        /// byte pairs, one pair per 2 x 2 block.
        /// </summary>
        private void DecodeYUV(int[] output, byte[] data, int width, int height)
        {
            int frameSize = width * height;

            int u = 0;
            int v = 0;
            int r = 0;
            int g = 0;
            int b = 0;

            for (int j = 0; j < height; j++)
            {
                int pixPtr = j * width;
                int jDiv2 = j >> 1;
                for (int i = 0; i < width; i++)
                {
                    int y = (0xff & ((int)data[pixPtr]));
                    if (y < 0)
                        y += 255;

                    // Chroma is read only on even columns and reused for the following odd column.
                    if ((i & 1) != 1)
                    {
                        // Row j / 2 of the chroma area, pair i / 2; the first byte of the pair
                        // goes to v and the second to u, each centred by subtracting 128.
                        int cOff = frameSize + jDiv2 * width + (i >> 1) * 2;
                        v = (0xff & data[cOff]);
                        if (v < 0)
                            v += 127;
                        else
                            v -= 128;

                        u = (0xff & data[cOff + 1]);
                        if (u < 0)
                            u += 127;
                        else
                            u -= 128;
                    }

                    // Shift sums approximate multiplications without floating point: u = 100 gives
                    // 100 + 25 + 12 + 3 = 140, about 1.4 * u; shifts of negative values round
                    // down.
                    r = y + u + (u >> 2) + (u >> 3) + (u >> 5);
                    if (r < 0)
                        r = 0;
                    else if (r > 255)
                        r = 255;

                    g = y - (v >> 2) + (v >> 4) + (v >> 5) - (u >> 1) + (u >> 3) + (u >> 4) + (u >> 5);
                    if (g < 0)
                        g = 0;
                    else if (g > 255)
                        g = 255;


                    b = y + v + (v >> 1) + (v >> 2) + (v >> 6);
                    if (b < 0)
                        b = 0;
                    else if (b > 255)
                        b = 255;

                    // Places the value named b in bits 16 to 23 and r in bits 0 to 7, with alpha
                    // fixed at 0xFF.
                    output[pixPtr++] = (int)(0xff000000 + (b << 16) + (g << 8) + r);
                }
            }

        }

        /// <summary>
        /// Decodes separate Y, U and V planes; the row strides allow padded rows, and uvPixelStride
        /// steps over interleaved bytes.
        /// </summary>
        private void DecodeYUV2(int[] argb, byte[] yPlane, byte[] uPlane, byte[] vPlane, int width, int height, int yRowStride, int uvRowStride, int uvPixelStride)
        {
            int r, g, b;
            byte y1, u1, v1;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Each 2 x 2 block of luminance pixels shares one chroma sample.
                    int uvOffset = uvPixelStride * (x / 2) + uvRowStride * (y / 2);
                    y1 = yPlane[y * yRowStride + x];
                    u1 = uPlane[uvOffset];
                    v1 = vPlane[uvOffset];

                    // Fixed-point factors: 1436 / 1024 is about 1.402 and 179 is about 1.402 *
                    // 128. With y = 100 and u = v = 128, r = 100 + 179 - 179 = 100, g = 100 - 45 +
                    // 44 - 91 + 91 = 99 and b = 100 + 226 - 227 = 99.
                    r = y1 + ((v1 * 1436) / 1024) - 179;
                    if (r < 0) r = 0; if (r > 255) r = 255;
                    g = y1 - ((u1 * 46549) / 131072) + 44 - ((v1 * 93604) / 131072) + 91;
                    if (g < 0) g = 0; if (g > 255) g = 255;
                    b = y1 + ((u1 * 1814) / 1024) - 227;
                    if (b < 0) b = 0; if (b > 255) b = 255;

                    argb[y * width + x] = (int)(0xff000000 + (r << 16) + (g << 8) + b);
                }
            }
        }

        /// <summary>
        /// Reads the pixel bytes through a heap buffer and weights them into one gray byte per
        /// pixel.
        /// </summary>
        private byte[] GetByteArrayFromBitmap(Bitmap bitmap)
        {
            int bitmapArraySize = bitmap.RowBytes * bitmap.Height;
            Java.Nio.ByteBuffer buffer = Java.Nio.ByteBuffer.Allocate(bitmap.ByteCount);
            bitmap.CopyPixelsToBuffer(buffer);
            buffer.Rewind();
            byte[] bitmapBytes = new byte[bitmapArraySize];
            buffer.Get(bitmapBytes);

            byte[] graymap = new byte[bitmap.Width*bitmap.Height];
            int grayCounter = 0;
            // Steps four bytes per pixel and skips the fourth byte of each group; a pixel with
            // bytes 200, 100, 50 gives 59.8 + 58.7 + 5.7 = 124.
            for (int i = 0; i < bitmapBytes.Length; i+=4)
            {
                graymap[grayCounter] = (byte)(_rgb2gray[2] * bitmapBytes[i + 2] + _rgb2gray[1] * bitmapBytes[i + 1] + _rgb2gray[0] * bitmapBytes[i]);
                grayCounter++;
            }

            return graymap;
        }

        /// <summary>
        /// Index 0 weights the first byte of each pixel, index 2 the third.
        /// </summary>
        private static float[] _rgb2gray = new float[3] { 0.299f, 0.587f, 0.114f };
    }

    public class ImageFilters : ImageFiltersBase
    {
        private RsImageOp _renderscriptImageOperations;
        private DistTransformOp _distTransformOperations;

        public ImageFilters(RsImageOp inputRsImgOp, DistTransformOp inputDistTransformOp)
        {
            _renderscriptImageOperations = inputRsImgOp;
            _distTransformOperations = inputDistTransformOp;
        }

        /// <summary>
        /// The width and height must equal the images' Roi.W and Roi.H, since RsImageOp checks and
        /// copies against its own w * h.
        /// </summary>
        public ImageFilters(global::Android.Content.Context ctx, int width, int height)
        {
            RenderScript rs = RenderScript.Create(ctx);
            _renderscriptImageOperations = new RsImageOp(rs, width, height);
            _distTransformOperations = new DistTransformOp(rs, width, height);
        }

        public override void ToEdgeMap(EvrimexImageBase inputImage, int thres_l, int thres_h, int[] edgeMap)
        {
            // Only a EvrimexImage works here; for any other EvrimexImageBase the cast yields
            // null and the Roi access throws.
            int w = (inputImage as EvrimexImage).Roi.W;
            int h = (inputImage as EvrimexImage).Roi.H;
            // Gradients are computed but discarded; only edgeMap and the edge count reach
            // CannyByte, and that count is dropped.
            float[] gX = new float[w * h];
            float[] gY = new float[w * h];
            _renderscriptImageOperations.CannyByte((inputImage as EvrimexImage).LuminanceArray, thres_l, thres_h,edgeMap, gX, gY);
        }

        public override void ToEdgeMap(EvrimexImageBase inputImage, int thres_l, int thres_h, int[] edgeMap, float[] gX, float[] gY)
        {
            _renderscriptImageOperations.CannyByte((inputImage as EvrimexImage).LuminanceArray, thres_l, thres_h, edgeMap, gX, gY);
        }

        /// <summary>
        /// Order matters: Canny fills the edge-map buffer, DistTransformOp reads it, and only then
        /// is its result buffer copied out.
        /// </summary>
        public void DistanceTransform(EvrimexImage inputImage, int thresh_l, int thresh_h, int[] distMap)
        {
            _renderscriptImageOperations.Canny(inputImage.CameraBuffer, thresh_l, thresh_h);
            IntBuffer edgeMapBuffer = _renderscriptImageOperations.GetEdgeMapBuffer();
            _distTransformOperations.DistanceTransform(edgeMapBuffer);
            var distTransformBuffer = _distTransformOperations.GetDistTransformBuffer();

            if (!distTransformBuffer.IsDirect)
                throw new ArgumentException("Return NIO Buffers are not direct!");

            IntPtr p_distTransform = distTransformBuffer.GetDirectBufferAddress();

            // Copies distMap.Length ints, so distMap sets how much is read from the distance
            // buffer.
            System.Runtime.InteropServices.Marshal.Copy(p_distTransform, distMap, 0, distMap.Length);
        }

        /// <summary>
        /// Same pipeline, but also returns the Sobel gradients; the non-direct checks run before
        /// any address is taken.
        /// </summary>
        public override void DistanceTransform(EvrimexImageBase inputImage, int thres_l, int thres_h, int[] distMap, float[] gX, float[] gY)
        {
            _renderscriptImageOperations.Canny((inputImage as EvrimexImage).CameraBuffer, thres_l, thres_h);
            IntBuffer edgeMapBuffer = _renderscriptImageOperations.GetEdgeMapBuffer();
            FloatBuffer gradXBuffer = _renderscriptImageOperations.GetGradXBuffer();
            FloatBuffer gradYBuffer = _renderscriptImageOperations.GetGradYBuffer();

            if (!edgeMapBuffer.IsDirect || !gradXBuffer.IsDirect || !gradYBuffer.IsDirect)
                throw new ArgumentException("Return NIO Buffers are not direct!");

            _distTransformOperations.DistanceTransform(edgeMapBuffer);
            var distTransformBuffer = _distTransformOperations.GetDistTransformBuffer();

            if (!distTransformBuffer.IsDirect)
                throw new ArgumentException("Return NIO Buffers are not direct!");

            IntPtr p_distTransform = distTransformBuffer.GetDirectBufferAddress();
            IntPtr p_gradX = gradXBuffer.GetDirectBufferAddress();
            IntPtr p_gradY = gradYBuffer.GetDirectBufferAddress();

            System.Runtime.InteropServices.Marshal.Copy(p_distTransform, distMap, 0, distMap.Length);
            // Gradients are copied with distMap.Length as the count, so gX and gY must be at least
            // that long.
            System.Runtime.InteropServices.Marshal.Copy(p_gradX, gX, 0, distMap.Length);
            System.Runtime.InteropServices.Marshal.Copy(p_gradY, gY, 0, distMap.Length);
        }


        /// <summary>
        /// Widens every byte of the stored luminance array to int; luminanceArray must be at least
        /// as long as that array, which is the caller's whole source array.
        /// </summary>
        public override void ToLuminanceArray(EvrimexImageBase inputImage, int[] luminanceArray)
        {
            var graymap = (inputImage as EvrimexImage).LuminanceArray;
            var length = graymap.Length;
            for (int i = 0; i < length; i++)
                luminanceArray[i] = (inputImage as EvrimexImage).LuminanceArray[i];
        }
    }
}
