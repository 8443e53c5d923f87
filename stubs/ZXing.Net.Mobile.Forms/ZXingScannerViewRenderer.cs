// Stand-in for ZXing.Net.Mobile.Forms (not served): the Android renderer of the scanner view.
// While the view is on screen (its renderer attached to the window) and IsScanning is set, it
// films with the camera of the Android stand-in (the images of DEVICE_CAMERA_FOLDER, as NV21
// preview frames at the resolution that the options' selector picks), reads the frames with
// ZXing.Net while IsAnalyzing is set, and raises each barcode on the main thread.
using System;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Hardware;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using ZXing.Net.Mobile.Forms.Android;

[assembly: ExportRenderer(typeof(ZXingScannerView), typeof(ZXingScannerViewRenderer))]

namespace ZXing.Net.Mobile.Forms.Android
{
    public class ZXingScannerViewRenderer : ViewRenderer<ZXingScannerView, global::Android.Views.View>, Camera.IPreviewCallback
    {
        private readonly object _gate = new object();
        private Camera _camera;
        private BarcodeReaderGeneric _reader;
        private MobileBarcodeScanningOptions _options;
        private DateTime _analyseFrom;
        private DateTime _lastResult = DateTime.MinValue;
        private bool _attached;
        private int _width;
        private int _height;

        public ZXingScannerViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ZXingScannerView> e)
        {
            base.OnElementChanged(e);
            // The native control is a plain Android View with nothing drawn on it.
            // ZXing.Net.Mobile's renderer instead puts up a surface view that shows the camera
            // preview.
            if (e.NewElement != null && Control == null)
                SetNativeControl(new global::Android.Views.View(Context));
            UpdateScanning();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == ZXingScannerView.IsScanningProperty.PropertyName || e.PropertyName == ZXingScannerView.OptionsProperty.PropertyName)
                UpdateScanning();
        }

        public override void AttachToWindow(int width, int height)
        {
            base.AttachToWindow(width, height);
            _attached = true;
            UpdateScanning();
        }

        public override void DetachFromWindow()
        {
            _attached = false;
            UpdateScanning();
            base.DetachFromWindow();
        }

        protected override void Dispose(bool disposing)
        {
            _attached = false;
            StopCamera();
            base.Dispose(disposing);
        }

        /// <summary>Films while the view is on screen and asked to scan; else the camera is released.</summary>
        private void UpdateScanning()
        {
            var element = Element;
            if (_attached && element != null && element.IsScanning)
                StartCamera(element.Options ?? MobileBarcodeScanningOptions.Default);
            else
                StopCamera();
        }

        private void StartCamera(MobileBarcodeScanningOptions options)
        {
            lock (_gate)
            {
                if (_camera != null && options == _options)
                    return;
                StopCameraLocked();
                _options = options;
                _reader = options.BuildBarcodeReader();
                // Camera.Open takes the first back-facing camera, and this stub never reads the
                // options' UseFrontCameraIfAvailable. ZXing.Net.Mobile, by contrast, opens a front
                // camera when that option is set.
                _camera = Camera.Open();
                var parameters = _camera.GetParameters();
                var available = parameters.SupportedPreviewSizes.Select(s => new CameraResolution { Width = s.Width, Height = s.Height }).ToList();
                // Without a selector, or when it picks none, the camera films at 640 x 480.
                var chosen = options.CameraResolutionSelector?.Invoke(available)
                             ?? available.FirstOrDefault(r => r.Width == 640 && r.Height == 480)
                             ?? available.First();
                _width = chosen.Width;
                _height = chosen.Height;
                parameters.SetPreviewSize(_width, _height);
                _camera.SetParameters(parameters);
                _analyseFrom = DateTime.UtcNow.AddMilliseconds(options.InitialDelayBeforeAnalyzingFrames);
                _camera.SetPreviewCallback(this);
                _camera.StartPreview();
            }
        }

        private void StopCamera()
        {
            lock (_gate)
                StopCameraLocked();
        }

        private void StopCameraLocked()
        {
            if (_camera == null)
                return;
            _camera.SetPreviewCallback(null);
            _camera.StopPreview();
            _camera.Release();
            _camera = null;
        }

        public void OnPreviewFrame(byte[] data, Camera camera)
        {
            BarcodeReaderGeneric reader;
            MobileBarcodeScanningOptions options;
            int width, height;
            lock (_gate)
            {
                var element = Element;
                if (camera != _camera || element == null || !element.IsAnalyzing || DateTime.UtcNow < _analyseFrom)
                    return;
                reader = _reader;
                options = _options;
                width = _width;
                height = _height;
                if (data == null || data.Length < width * height)
                    return;
                _analyseFrom = DateTime.UtcNow.AddMilliseconds(options.DelayBetweenAnalyzingFrames);
            }

            var result = reader.Decode(new PlanarYUVLuminanceSource(data, width, height, 0, 0, width, height, false));
            if (result == null)
                return;
            lock (_gate)
            {
                if ((DateTime.UtcNow - _lastResult).TotalMilliseconds < options.DelayBetweenContinuousScans)
                    return;
                _lastResult = DateTime.UtcNow;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                var element = Element;
                if (element != null && element.IsScanning && element.IsAnalyzing)
                    element.RaiseScanResult(result);
            });
        }
    }
}
