// Stand-in for Mono.Android (the Android host): the camera (API 1). It plays the image files of a
// folder (the setting DEVICE_CAMERA_FOLDER) in name order, again and again, as NV21 preview
// frames at the preview size asked for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Graphics;
using SkiaSharp;

namespace Android.Hardware
{
    public class Camera : Java.Lang.Object
    {
        public interface IAutoFocusCallback
        {
            void OnAutoFocus(bool success, Camera camera);
        }

        public interface IPreviewCallback
        {
            void OnPreviewFrame(byte[] data, Camera camera);
        }

        public class Size : Java.Lang.Object
        {
            public Size(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }
            public int Height { get; }
        }

        public class Area : Java.Lang.Object
        {
            public Area(Rect rect, int weight)
            {
                Rect = rect;
                Weight = weight;
            }

            public Rect Rect { get; }
            public int Weight { get; }
        }

        public class CameraInfo : Java.Lang.Object
        {
            public int Orientation { get; set; }
        }

        public class Parameters : Java.Lang.Object
        {
            internal int PreviewWidth = 640;
            internal int PreviewHeight = 480;

            public IList<Size> SupportedPreviewSizes { get; } = new List<Size> { new Size(1280, 720), new Size(960, 540), new Size(640, 480), new Size(320, 240) };
            public IList<string> SupportedFocusModes { get; } = new List<string> { "auto", "macro", "continuous-picture" };
            public IList<string> SupportedFlashModes { get; } = new List<string> { "off", "torch" };
            /// <summary>
            /// A fixed one in this stub, whereas Android reports the number of focus areas the
            /// device's camera supports.
            /// </summary>
            public int MaxNumFocusAreas => 1;
            public string FocusMode { get; set; } = "auto";
            public string FlashMode { get; set; } = "off";
            public IList<Area> FocusAreas { get; set; }

            public void SetPreviewSize(int width, int height)
            {
                PreviewWidth = width;
                PreviewHeight = height;
            }

            internal Parameters Copy() => (Parameters)MemberwiseClone();
        }

        /// <summary>Milliseconds between preview frames (about 15 frames a second).</summary>
        private const int FramePeriod = 66;

        private readonly object _gate = new object();
        // Held while a frame is handed over, so that stopping the preview waits for it, as the
        // camera's event thread never runs a callback while the preview is being stopped.
        private readonly object _delivery = new object();
        private readonly string[] _files;
        private readonly Dictionary<string, byte[]> _frames = new Dictionary<string, byte[]>();
        private Parameters _parameters = new Parameters();
        private IPreviewCallback _previewCallback;
        private Timer _preview;
        private int _next;

        private Camera(string[] files)
        {
            _files = files;
        }

        /// <summary>The folder the camera films; a missing folder films nothing.</summary>
        public static string Folder => Environment.GetEnvironmentVariable("DEVICE_CAMERA_FOLDER");

        public static Camera Open()
        {
            var folder = Folder;
            var files = folder != null && Directory.Exists(folder)
                ? Directory.GetFiles(folder).Where(f => f.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)).OrderBy(f => f, StringComparer.Ordinal).ToArray()
                : new string[0];
            return new Camera(files);
        }

        /// <summary>
        /// The camera id is ignored here and the orientation is always 90, unlike Android, which
        /// reports each camera's own facing and mounting angle.
        /// </summary>
        public static void GetCameraInfo(int cameraId, CameraInfo cameraInfo)
        {
            cameraInfo.Orientation = 90;
        }

        public Parameters GetParameters()
        {
            lock (_gate)
                return _parameters.Copy();
        }

        /// <summary>
        /// Nothing is checked in this stub, while Android's setParameters throws when a value, such
        /// as an unsupported preview size, is not accepted.
        /// </summary>
        public void SetParameters(Parameters parameters)
        {
            lock (_gate)
                _parameters = parameters.Copy();
        }

        /// <summary>
        /// An empty body here: Android shows the live preview on this surface, but this stub draws
        /// nothing.
        /// </summary>
        public void SetPreviewDisplay(Android.Views.ISurfaceHolder holder)
        {
        }

        /// <summary>
        /// Ignored in this stub, whereas Android rotates the shown preview by these degrees.
        /// </summary>
        public void SetDisplayOrientation(int degrees)
        {
        }

        public void SetPreviewCallback(IPreviewCallback callback)
        {
            lock (_gate)
                _previewCallback = callback;
        }

        /// <summary>Frames are delivered one at a time, like the camera thread's callbacks.</summary>
        public void StartPreview()
        {
            lock (_gate)
                _preview ??= new Timer(_ => DeliverFrame(), null, FramePeriod, Timeout.Infinite);
        }

        public void StopPreview()
        {
            lock (_delivery)
            lock (_gate)
            {
                _preview?.Dispose();
                _preview = null;
            }
        }

        public void Release()
        {
            // Only the preview stops here, while Android also frees the camera, so that later
            // calls on it throw.
            StopPreview();
        }

        /// <summary>The lens focuses at once.</summary>
        public void AutoFocus(IAutoFocusCallback callback)
        {
            // Focus always succeeds in this stub, whereas Android reports whether the lens
            // actually found focus.
            ThreadPool.QueueUserWorkItem(_ => callback.OnAutoFocus(true, this));
        }

        private void DeliverFrame()
        {
            lock (_delivery)
                DeliverFrameNow();
        }

        private void DeliverFrameNow()
        {
            IPreviewCallback callback;
            string file = null;
            int width, height;
            lock (_gate)
            {
                if (_preview == null)
                    return;
                callback = _previewCallback;
                if (callback != null && _files.Length > 0)
                {
                    file = _files[_next];
                    _next = (_next + 1) % _files.Length;
                }
                width = _parameters.PreviewWidth;
                height = _parameters.PreviewHeight;
            }
            try
            {
                if (file != null)
                    callback.OnPreviewFrame(Frame(file, width, height), this);
            }
            finally
            {
                lock (_gate)
                    _preview?.Change(FramePeriod, Timeout.Infinite);
            }
        }

        private byte[] Frame(string file, int width, int height)
        {
            var key = file + "@" + width + "x" + height;
            lock (_frames)
            {
                if (!_frames.TryGetValue(key, out var nv21))
                    _frames[key] = nv21 = ToNv21(file, width, height);
                return (byte[])nv21.Clone();
            }
        }

        /// <summary>
        /// The image scaled to the preview size, as NV21: the Y plane, then V and U interleaved
        /// for each 2x2 block.
        /// </summary>
        private static byte[] ToNv21(string file, int width, int height)
        {
            using (var decoded = SKBitmap.Decode(file))
            using (var scaled = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul)))
            {
                decoded.ScalePixels(scaled, SKFilterQuality.Medium);
                var rgba = scaled.Bytes;
                var nv21 = new byte[width * height * 3 / 2];
                for (var i = 0; i < width * height; i++)
                    nv21[i] = Clamp(0.299 * rgba[i * 4] + 0.587 * rgba[i * 4 + 1] + 0.114 * rgba[i * 4 + 2]);

                for (var y = 0; y < height / 2; y++)
                    for (var x = 0; x < width / 2; x++)
                    {
                        double r = 0, g = 0, b = 0;
                        for (var dy = 0; dy < 2; dy++)
                            for (var dx = 0; dx < 2; dx++)
                            {
                                var p = ((y * 2 + dy) * width + x * 2 + dx) * 4;
                                r += rgba[p] / 4.0;
                                g += rgba[p + 1] / 4.0;
                                b += rgba[p + 2] / 4.0;
                            }
                        var at = width * height + y * width + x * 2;
                        nv21[at] = Clamp(128 + 0.5 * r - 0.4187 * g - 0.0813 * b);
                        nv21[at + 1] = Clamp(128 - 0.1687 * r - 0.3313 * g + 0.5 * b);
                    }
                return nv21;
            }
        }

        private static byte Clamp(double value) => (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
    }
}
