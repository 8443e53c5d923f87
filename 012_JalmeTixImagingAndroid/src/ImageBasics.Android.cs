using System;
using Java.Nio;
using Android.Graphics;
using Android.Renderscripts;
using Android.Runtime;
using JalmeTix.Imaging.ImageBasics;

namespace JalmeTix.Imaging.Android
{
    [global::Android.Runtime.Register("com/evrimexreader/renderscripttest/RenderscriptImageOp", DoNotGenerateAcw = true)]
    public class RsImageOp : Java.Lang.Object
    {
        /// <summary>
        /// Cached JNI constructor id, looked up once on first direct construction and reused for
        /// every later instance.
        /// </summary>
        private static IntPtr id_ctor_Landroid_renderscript_RenderScript_III;

        [global::Android.Runtime.Register(".ctor", "(Landroid/renderscript/RenderScript;II)V", "")]
        public RsImageOp(global::Android.Renderscripts.RenderScript rs, int w, int h) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // A non-zero Handle means the Java peer already exists, so no second Java object is
            // created.
            if (Handle != IntPtr.Zero)
                return;
            // A managed subclass has to be built through CreateInstance so the Java object is of
            // the subclass's own generated type; the cached id below only fits this exact class.
            if (GetType() != typeof(RsImageOp))
            {
                this.SetHandle(JNIEnv.CreateInstance(GetType(), "(Landroid/renderscript/RenderScript;II)V", new JValue[3]
                {
          new JValue((IJavaObject) rs),
          new JValue(w),
          new JValue(h)
                }), JniHandleOwnership.TransferLocalRef);
                return;
            }
            else
            {
                if (id_ctor_Landroid_renderscript_RenderScript_III == IntPtr.Zero)
                    id_ctor_Landroid_renderscript_RenderScript_III = JNIEnv.GetMethodID(class_ref, "<init>", "(Landroid/renderscript/RenderScript;II)V");
                this.SetHandle(JNIEnv.NewObject(class_ref, id_ctor_Landroid_renderscript_RenderScript_III, new JValue[3]
                {
          new JValue((IJavaObject) rs),
          new JValue(w),
          new JValue(h)
                }), JniHandleOwnership.TransferLocalRef);
            }
            // Keeps the managed RenderScript wrapper alive until the JNI constructor call has
            // returned with its handle.
            GC.KeepAlive(rs);
        }

        public int CannyByte(byte[] input, int thres_l, int thres_h, int[] edgeMap, float[] gradX, float[] gradY)
        {
            // Overload picked by signature: byte[] input, two int thresholds, then the int[] edge
            // map and two float[] gradient arrays that the Java side fills.
            System.IntPtr methodId = JNIEnv.GetMethodID(class_ref, "canny", "([BII[I[F[F)I");
            System.IntPtr intPtr1 = JNIEnv.NewArray(edgeMap);
            System.IntPtr intPtr2 = JNIEnv.NewArray(input);
            System.IntPtr intPtr3 = JNIEnv.NewArray(gradX);
            System.IntPtr intPtr4 = JNIEnv.NewArray(gradY);
            // Only the input is copied into Java; the three output arrays start empty and are read
            // back after the call.
            JNIEnv.CopyArray(input, intPtr2);
            int num = JNIEnv.CallIntMethod(Handle, methodId, new JValue[6]
            {
              new JValue(intPtr2),
              new JValue(thres_l),
              new JValue(thres_h),
              new JValue(intPtr1),
              new JValue(intPtr3),
              new JValue(intPtr4)
            });
            // The input array is released once the call has returned; the output arrays stay alive
            // until their contents are copied back.
            JNIEnv.DeleteLocalRef(intPtr2);
            JNIEnv.CopyArray(intPtr1, edgeMap);
            JNIEnv.CopyArray(intPtr3, gradX);
            JNIEnv.CopyArray(intPtr4, gradY);
            JNIEnv.DeleteLocalRef(intPtr1);
            JNIEnv.DeleteLocalRef(intPtr3);
            JNIEnv.DeleteLocalRef(intPtr4);
            return num;
        }

        public int Canny(ByteBuffer cameraData, int thres_l, int thres_h)
        {
            // Buffer overload: results stay in Java-side buffers and are read afterwards through
            // the getters below.
            IntPtr methodId = JNIEnv.GetMethodID(class_ref, "canny", "(Ljava/nio/ByteBuffer;II)I");
            return JNIEnv.CallIntMethod(Handle, methodId, new JValue[]
            {
        new JValue((IJavaObject) cameraData),
        new JValue(thres_l),
        new JValue(thres_h),
            });
        }

        public IntBuffer GetEdgeMapBuffer()
        {
            IntPtr methodId = JNIEnv.GetMethodID(class_ref, "getEdgeMapBuffer", "()Ljava/nio/IntBuffer;");
            IntPtr h = JNIEnv.CallObjectMethod(Handle, methodId);
            // TransferLocalRef hands the local reference to the returned wrapper, so it is not
            // deleted here.
            return GetObject<IntBuffer>(h, JniHandleOwnership.TransferLocalRef);
        }
        public FloatBuffer GetGradXBuffer()
        {
            IntPtr methodId = JNIEnv.GetMethodID(class_ref, "getgxBuffer", "()Ljava/nio/FloatBuffer;");
            IntPtr h = JNIEnv.CallObjectMethod(Handle, methodId);
            return GetObject<FloatBuffer>(h, JniHandleOwnership.TransferLocalRef);
        }
        public FloatBuffer GetGradYBuffer()
        {
            IntPtr methodId = JNIEnv.GetMethodID(class_ref, "getgyBuffer", "()Ljava/nio/FloatBuffer;");
            IntPtr h = JNIEnv.CallObjectMethod(Handle, methodId);
            return GetObject<FloatBuffer>(h, JniHandleOwnership.TransferLocalRef);
        }

        /// <summary>
        /// Resolved in the static initializer, so it is ready before any constructor or method uses
        /// it.
        /// </summary>
        private static IntPtr class_ref = JNIEnv.FindClass("com/evrimexreader/renderscripttest/RenderscriptImageOp");
    }

    public class EvrimexImage : EvrimexImageBase
    {
        private byte[] _uArray;
        private byte[] _vArray;
        private int _yRowStride;
        private int _uvRowStride;
        private int _uvPixelStride;

        public EvrimexImage(byte[] yCamera, ROI roi, int fullWidth, int fullHeight)
        {
            Width = fullWidth;
            Height = fullHeight;
            Roi = roi;

            // A direct buffer is needed because its native address is taken and filled with
            // Marshal.Copy; it holds roi.W * roi.H bytes, e.g. a 320x240 ROI gives 76800.
            CameraBuffer = Java.Nio.ByteBuffer.AllocateDirect(roi.W * roi.H).Order(Java.Nio.ByteOrder.NativeOrder());

            if (!CameraBuffer.IsDirect)
                throw new ArgumentException("Camera NIO Buffer is not direct!");

            IntPtr p_Camera = CameraBuffer.GetDirectBufferAddress();
            // Copies the first roi.W * roi.H luminance bytes as one contiguous block, so yCamera
            // must hold at least that many bytes.
            System.Runtime.InteropServices.Marshal.Copy(yCamera, 0, p_Camera, Roi.W * Roi.H);
            LuminanceArray = yCamera;
        }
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

        public EvrimexImage(Bitmap bitmap, ROI roi, int fullWidth, int fullHeight)
        {
            Width = fullWidth;
            Height = fullHeight;
            Roi = roi;
            Bitmap = bitmap;
            CameraBuffer = ByteBuffer.AllocateDirect(roi.W * roi.H).Order(ByteOrder.NativeOrder());
            // Luminance is computed before the buffer is filled because the copy below reads from
            // it.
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


        public Bitmap ToBitmap()
        {
            // Output is sized to the full frame, Width * Height, not to the ROI.
            Argb8Array = new int[Width*Height];
            // The three-plane decoder runs only when the separate U and V planes were supplied;
            // otherwise the chroma is read from the same array, after the luma.
            if (LuminanceArray != null && _uArray!= null && _vArray != null)
            {
                DecodeYUV2(Argb8Array, LuminanceArray, _uArray, _vArray, Width, Height, _yRowStride, _uvRowStride, _uvPixelStride);
            }
            else
            {
                DecodeYUV(Argb8Array, LuminanceArray, Width, Height);
            }
            var img = Bitmap.CreateBitmap(Argb8Array, Width, Height, Bitmap.Config.Argb8888);
            Bitmap = img;
            return img;
        }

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

                    if ((i & 1) != 1)
                    {
                        // Chroma follows the luma plane as interleaved byte pairs, one pair per
                        // 2x2 block, V first; e.g. width 4, j = 3, i = 2 gives frameSize + 1*4 +
                        // 2.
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

                    // Shift sums stand in for multiplications; u + u/4 + u/8 + u/32 is about
                    // 1.406u, so u = 100 gives 100 + 25 + 12 + 3 = 140.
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

                    // Alpha is fixed at 0xff, the value built in b lands in bits 16-23 and r in
                    // the low byte.
                    output[pixPtr++] = (int)(0xff000000 + (b << 16) + (g << 8) + r);
                }
            }

        }

        private void DecodeYUV2(int[] argb, byte[] yPlane, byte[] uPlane, byte[] vPlane, int width, int height, int yRowStride, int uvRowStride, int uvPixelStride)
        {
            int r, g, b;
            byte y1, u1, v1;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // One chroma sample covers a 2x2 block; e.g. x = 5, y = 3, pixel stride 2, row
                    // stride 640 gives 2*2 + 640*1 = 644.
                    int uvOffset = uvPixelStride * (x / 2) + uvRowStride * (y / 2);
                    y1 = yPlane[y * width + x];
                    u1 = uPlane[uvOffset];
                    v1 = vPlane[uvOffset];

                    // Integer fixed point: 1436/1024 is about 1.402, and 179 is about 1.402 * 128,
                    // which re-centres V around zero.
                    r = y1 + ((v1 * 1436) / 1024) - 179;
                    if (r < 0) r = 0; if (r > 255) r = 255;
                    // 46549/131072 is about 0.355 and 93604/131072 about 0.714; the added 44 and
                    // 91 re-centre U and V.
                    g = y1 - ((u1 * 46549) / 131072) + 44 - ((v1 * 93604) / 131072) + 91;
                    if (g < 0) g = 0; if (g > 255) g = 255;
                    // 1814/1024 is about 1.772, and 227 is about 1.772 * 128.
                    b = y1 + ((u1 * 1814) / 1024) - 227;
                    if (b < 0) b = 0; if (b > 255) b = 255;

                    // Here r goes in bits 16-23 and b in the low byte.
                    argb[y * width + x] = (int)(0xff000000 + (r << 16) + (g << 8) + b);
                }
            }
        }

        private byte[] GetByteArrayFromBitmap(Bitmap bitmap)
        {
            // RowBytes * Height counts any row padding, so it can be larger than Width * Height *
            // 4.
            int bitmapArraySize = bitmap.RowBytes * bitmap.Height;
            Java.Nio.ByteBuffer buffer = Java.Nio.ByteBuffer.Allocate(bitmap.ByteCount);
            bitmap.CopyPixelsToBuffer(buffer);
            buffer.Rewind();
            byte[] bitmapBytes = new byte[bitmapArraySize];
            buffer.Get(bitmapBytes);

            byte[] graymap = new byte[bitmap.Width*bitmap.Height];
            int grayCounter = 0;
            // Steps 4 bytes per pixel, taking bytes 0, 1 and 2 of each pixel and skipping the
            // fourth.
            for (int i = 0; i < bitmapBytes.Length; i+=4)
            {
                // The weights add up to 1, so the weighted sum of three 0..255 bytes stays within
                // 0..255 before the cast.
                graymap[grayCounter] = (byte)(_rgb2gray[2] * bitmapBytes[i + 2] + _rgb2gray[1] * bitmapBytes[i + 1] + _rgb2gray[0] * bitmapBytes[i]);
                grayCounter++;
            }

            return graymap;
        }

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

        public ImageFilters(global::Android.Content.Context ctx, int width, int height)
        {
            // One RenderScript context is shared by both operations.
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
            // Scratch gradient buffers of ROI size are needed by the call but thrown away; only
            // edgeMap goes back to the caller.
            float[] gX = new float[w * h];
            float[] gY = new float[w * h];
            _renderscriptImageOperations.CannyByte((inputImage as EvrimexImage).LuminanceArray, thres_l, thres_h,edgeMap, gX, gY);
        }

        public override void ToEdgeMap(EvrimexImageBase inputImage, int thres_l, int thres_h, int[] edgeMap, float[] gX, float[] gY)
        {
            _renderscriptImageOperations.CannyByte((inputImage as EvrimexImage).LuminanceArray, thres_l, thres_h, edgeMap, gX, gY);
        }

        public void DistanceTransform(EvrimexImage inputImage, int thresh_l, int thresh_h, int[] distMap)
        {
            // Canny must run first, since the edge map buffer read next holds that run's result.
            _renderscriptImageOperations.Canny(inputImage.CameraBuffer, thresh_l, thresh_h);
            IntBuffer edgeMapBuffer = _renderscriptImageOperations.GetEdgeMapBuffer();
            _distTransformOperations.DistanceTransform(edgeMapBuffer);
            var distTransformBuffer = _distTransformOperations.GetDistTransformBuffer();

            // GetDirectBufferAddress has an address only for a direct buffer, so anything else is
            // rejected.
            if (!distTransformBuffer.IsDirect)
                throw new ArgumentException("Return NIO Buffers are not direct!");

            IntPtr p_distTransform = distTransformBuffer.GetDirectBufferAddress();

            // Copies distMap.Length ints, so the buffer must hold at least that many values.
            System.Runtime.InteropServices.Marshal.Copy(p_distTransform, distMap, 0, distMap.Length);
        }

        public override void DistanceTransform(EvrimexImageBase inputImage, int thres_l, int thres_h, int[] distMap, float[] gX, float[] gY)
        {
            _renderscriptImageOperations.Canny((inputImage as EvrimexImage).CameraBuffer, thres_l, thres_h);
            IntBuffer edgeMapBuffer = _renderscriptImageOperations.GetEdgeMapBuffer();
            FloatBuffer gradXBuffer = _renderscriptImageOperations.GetGradXBuffer();
            FloatBuffer gradYBuffer = _renderscriptImageOperations.GetGradYBuffer();

            // All three buffers are checked before any work is done, since their addresses are
            // taken further down.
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
            // The gradient copies use distMap.Length as well, so gX and gY must be at least that
            // long.
            System.Runtime.InteropServices.Marshal.Copy(p_gradX, gX, 0, distMap.Length);
            System.Runtime.InteropServices.Marshal.Copy(p_gradY, gY, 0, distMap.Length);
        }


        public override void ToLuminanceArray(EvrimexImageBase inputImage, int[] luminanceArray)
        {
            var graymap = (inputImage as EvrimexImage).LuminanceArray;
            var length = graymap.Length;
            for (int i = 0; i < length; i++)
                luminanceArray[i] = (inputImage as EvrimexImage).LuminanceArray[i];
        }
    }
}
