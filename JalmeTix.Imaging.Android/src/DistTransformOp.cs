using System;
using System.Runtime.InteropServices;

using Android.Renderscripts;
using Android.Runtime;
using Java.Nio;

namespace JalmeTix.Imaging.Android
{
    /// <summary>
    /// The Java class DistanceTransformOp, computed in managed code: a 3-4 chamfer distance map of
    /// an edge map. DoNotGenerateAcw stops a Java wrapper from being generated for it.
    /// </summary>
    [Register("com/jalmetix/distancetransform/DistanceTransformOp", DoNotGenerateAcw = true)]
    public class DistTransformOp : Java.Lang.Object
    {
        private readonly int _w;
        private readonly int _h;
        private readonly int[] _edges;
        private readonly int[] _dist;
        private readonly IntBuffer _distBuffer;

        [Register(".ctor", "(Landroid/renderscript/RenderScript;II)V", "")]
        public DistTransformOp(RenderScript rs, int w, int h)
            : base((IntPtr)0, JniHandleOwnership.DoNotTransfer)
        {
            _w = w;
            _h = h;
            _edges = new int[w * h];
            _dist = new int[w * h];
            _distBuffer = ByteBuffer.AllocateDirect(w * h * sizeof(int)).Order(ByteOrder.NativeOrder()).AsIntBuffer();
        }

        /// <summary>
        /// Two-pass 3-4 chamfer distance from the w x h edge map (non-zero = edge) to the nearest
        /// edge pixel: 0 on edges, 3 per straight and 4 per diagonal step, so about 3 x the pixel
        /// distance. Without any edge every value is 4 * (w + h).
        /// </summary>
        public void DistanceTransform(Java.Nio.IntBuffer edgeBuffer)
        {
            int w = _w, h = _h;
            Marshal.Copy(NioBuffers.Address(edgeBuffer, w * h), _edges, 0, w * h);

            int far = 4 * (w + h);
            int[] d = _dist;
            for (int i = 0; i < d.Length; i++)
                d[i] = _edges[i] != 0 ? 0 : far;

            // Forward pass: neighbours above and to the left.
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int i = y * w + x;
                    int v = d[i];
                    if (x > 0)
                        v = Math.Min(v, d[i - 1] + 3);
                    if (y > 0)
                    {
                        v = Math.Min(v, d[i - w] + 3);
                        if (x > 0)
                            v = Math.Min(v, d[i - w - 1] + 4);
                        if (x < w - 1)
                            v = Math.Min(v, d[i - w + 1] + 4);
                    }
                    d[i] = v;
                }
            }

            // Backward pass: neighbours below and to the right.
            for (int y = h - 1; y >= 0; y--)
            {
                for (int x = w - 1; x >= 0; x--)
                {
                    int i = y * w + x;
                    int v = d[i];
                    if (x < w - 1)
                        v = Math.Min(v, d[i + 1] + 3);
                    if (y < h - 1)
                    {
                        v = Math.Min(v, d[i + w] + 3);
                        if (x < w - 1)
                            v = Math.Min(v, d[i + w + 1] + 4);
                        if (x > 0)
                            v = Math.Min(v, d[i + w - 1] + 4);
                    }
                    d[i] = v;
                }
            }

            Marshal.Copy(d, 0, _distBuffer.GetDirectBufferAddress(), w * h);
        }

        /// <summary>
        /// The w x h distance map of the last DistanceTransform, row-major, in a direct buffer.
        /// </summary>
        public IntBuffer GetDistTransformBuffer()
        {
            return _distBuffer;
        }
    }
}
