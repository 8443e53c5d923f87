/*
 * Hosts the Android camera preview behind a Xamarin.Forms ScanPreviewView by wrapping a
 * SurfaceView in a FrameLayout. The camera is opened when the surface is created, set up for
 * focus, flash and preview size from the reader model when the surface changes, and released when
 * the surface is destroyed or the element changes. Auto-focus callbacks keep retrying until focus
 * succeeds, moving a focus rectangle across the frame when dynamic focus is on. CaptureImage
 * stores a callback and arms the preview callback, so the next preview frame is wrapped as an
 * EvrimexImage. That frame is flipped first when the sensor reports 270 degrees. Services are
 * resolved lazily from the MvvmCross container.
 */
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Microsoft.Extensions.Logging;
using MvvmCross;
using DalvoVio.Imaging.Interfaces;
using DalvoVio.Imaging.Models;
using JalmeTix.Imaging.ImageBasics;
using JalmeTix.Imaging.Android;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DalvoVio.PMFImageCapture.Platforms.Android
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class ScanPreviewViewRenderer : ViewRenderer<ScanPreviewView, FrameLayout>,
        ISurfaceHolderCallback, Camera.IAutoFocusCallback, Camera.IPreviewCallback, INativeScanPreviewRenderer<EvrimexImage>
    {
        /// <summary>
        /// Built once in the constructor and shown on the main thread each time SurfaceChanged
        /// rejects the camera's focus or flash abilities.
        /// </summary>
        private readonly AlertDialog.Builder _alert;
        private readonly SurfaceView _surfaceView;
        private readonly FrameLayout _layout;
        private Camera _camera;
        /// <summary>
        /// Set in SurfaceChanged when camera 0 reports orientation 270. It selects both the
        /// 270-degree display orientation and the byte flip in OnPreviewFrame.
        /// </summary>
        private bool _cameraDataReversed;
        private Action<EvrimexImage> _captureImageCallback;
        private bool _dynamicFocus;
        private Camera.Area _focusArea;
        private List<Camera.Area> _focusAreaList;
        /// <summary>
        /// Uses camera focus coordinates, where -1000..1000 spans the frame on each axis.
        /// OnAutoFocus moves it after each failed focus.
        /// </summary>
        private global::Android.Graphics.Rect _focusRect;
        private int _height;
        /// <summary>
        /// Width times height of the chosen preview size. FlipRawData reverses this many bytes, and
        /// the value after it is half of it.
        /// </summary>
        private int _middlePreviewDataLength;
        private int _previewDataLength;
        private ISurfaceHolder _surfaceHolder;
        private int _width;

        private ILogger<ScanPreviewViewRenderer> _log;
        /// <summary>
        /// Resolved on first use and cached. The other service properties below follow the same
        /// pattern.
        /// </summary>
        private ILogger<ScanPreviewViewRenderer> Log => _log ??
                                                        (_log = Mvx.IoCProvider.Resolve<ILogger<ScanPreviewViewRenderer>>());

        private IImageCapture<EvrimexImage> _imageCapture;
        private IImageCapture<EvrimexImage> ImageCapture => _imageCapture ??
                                                 (_imageCapture = Mvx.IoCProvider.Resolve<IImageCapture<EvrimexImage>>());

        private ICameraInfo _cameraInfo;
        private ICameraInfo CameraInfo => _cameraInfo ??
                                          (_cameraInfo = Mvx.IoCProvider.Resolve<ICameraInfo>());
        
        private IDetector<EvrimexImage> _detector;
        private IDetector<EvrimexImage> Detector => _detector ??
                                                    (_detector = Mvx.IoCProvider.Resolve<IDetector<EvrimexImage>>());

        private IResultHandler _resultHandler;

        private IResultHandler ResultHandler => _resultHandler ??
                                                (_resultHandler = Mvx.IoCProvider.Resolve<IResultHandler>());

        /// <summary>
        /// Created on the renderer's construction thread. It runs the focus-reset timer.
        /// </summary>
        private Handler _focusHandler = new Handler();

        public ScanPreviewViewRenderer(Context context) : base(context)
        {
            _layout = new FrameLayout(context);
            // -1 for both dimensions is MATCH_PARENT, so the layout fills the renderer.
            var layoutParams = new FrameLayout.LayoutParams(-1, -1);
            _layout.LayoutParameters = layoutParams;

            _surfaceView = new SurfaceView(context);
            _layout.AddView(_surfaceView);

            _alert = new AlertDialog.Builder(context);
            _alert.SetTitle("Error");
            _alert.SetMessage("Could not set up Camera");
            _alert.SetPositiveButton("Ok", (_, _) => { });
        }

        public ScanPreviewView ScanPreviewView { get; private set; }

        /// <summary>
        /// Setting true schedules a check 5000 ms later that clears the capture service's
        /// IsFocusing if it is still set. Setting false cancels every pending post on the handler.
        /// Either way, the value is forwarded to the capture service last.
        /// </summary>
        public bool IsFocussing
        {
            get => ImageCapture.IsFocusing;
            set
            {
                if (value)
                {
                    // Issues have been observed on devices with the RevB board where it doesn't
                    // trigger Focus Locked, we have implemented this workaround then for the
                    // time being to reset, after a while, to see if our issues can resolve.
                    _focusHandler.PostDelayed(() =>
                    {
                        if (IsFocussing)
                        {
                            Log.LogInformation(
                                "FocusHandler - Resetting Focus State");
                            // Writes the service directly rather than through the setter, so no
                            // further handler posts are cancelled or scheduled.
                            ImageCapture.IsFocusing = false;
                        }
                        else
                        {
                            Log.LogInformation(
                                "FocusHandler - Not Focussing");
                        }
                    }, 5000);
                }
                else
                {
                    Log.LogInformation("FocusHandler - Cancelling");
                    _focusHandler.RemoveCallbacksAndMessages(null);
                }

                ImageCapture.IsFocusing = value;
            }
        }

        /// <summary>
        /// On success, focus switches to continuous-picture and the 5-second reset is cancelled. On
        /// failure, the focus rectangle moves when dynamic focus is on, and auto-focus is requested
        /// again, so this callback repeats until a focus attempt succeeds.
        /// </summary>
        public void OnAutoFocus(bool success, Camera camera)
        {
            if (success)
            {
                IsFocussing = false;
                var parameters = _camera.GetParameters();
                parameters.FocusMode = "continuous-picture";
                _camera.SetParameters(parameters);
            }
            else
            {
                if (_dynamicFocus)
                {
                    // Moves the rectangle 200 diagonally and wraps each axis once it passes 1000.
                    // From (-100,-100,100,100) it steps to (100,100,300,300) and on to
                    // (900,900,1100,1100), which wraps to (-1000,-1000,-800,-800).
                    _focusRect.Left += 200;
                    _focusRect.Top += 200;
                    _focusRect.Right += 200;
                    _focusRect.Bottom += 200;
                    if (_focusRect.Right > 1000)
                    {
                        _focusRect.Left = -1000;
                        _focusRect.Right = -800;
                    }

                    if (_focusRect.Bottom > 1000)
                    {
                        _focusRect.Top = -1000;
                        _focusRect.Bottom = -800;
                    }

                    _focusArea = new Camera.Area(_focusRect, 1000);
                    _focusAreaList.Clear();
                    _focusAreaList.Add(_focusArea);
                    var parameters = _camera.GetParameters();
                    parameters.FocusAreas = _focusAreaList;
                    _camera.SetParameters(parameters);
                }

                _camera.AutoFocus(this);
            }
        }

        /// <summary>
        /// Clearing the preview callback at the start means one CaptureImage request yields one
        /// frame.
        /// </summary>
        public void OnPreviewFrame(byte[] data, Camera camera)
        {
            Log.LogTrace("PreviewRenderer: OnPreviewFrame");
            Log.LogTrace("Scan onPreviewFrame() w/ {Length} bytes of data", data.Length);
            //If the camera will stop getting image previews, but to be safe we do it first thing in the method
            _camera.SetPreviewCallback(null);

            //Neccasary Workaround for camera sensor, if data dimensions are reversed then reverse in memory as well
            if (_cameraDataReversed)
            {
                FlipRawData(ref data);
            }

            var yuvdata = new ImageCaptureData<byte[]>
            {
                ImageData = data,
                Height = _height,
                Width = _width
            };

            Log.LogTrace("Width: {Width}", _width);
            Log.LogTrace("Height: {Height}", _height);

            // The region of interest covers the whole frame at the chosen preview size.
            ROI roi = new ROI(0, 0, _width, _height);
            EvrimexImage image = new EvrimexImage(yuvdata.ImageData, roi, _width, _height);

            _captureImageCallback(image);
            _camera.SetPreviewCallback(null);
        }

        /// <summary>
        /// With no camera open, the callback is stored but no frame is requested.
        /// </summary>
        public void CaptureImage(Action<EvrimexImage> callback)
        {
            Log.LogTrace("PreviewRenderer: CaptureImage called");

            _captureImageCallback = callback;
            _camera?.SetPreviewCallback(this);
        }

        public void TurnOffFlash()
        {
            if (_camera == null)
            {
                return;
            }

            var parameters = _camera.GetParameters();
            parameters.FlashMode = "off";
            _camera.SetParameters(parameters);
        }

        public void TurnOnFlash()
        {
            if (_camera == null)
            {
                return;
            }

            var parameters = _camera.GetParameters();
            parameters.FlashMode = "torch";
            _camera.SetParameters(parameters);
        }

        public void SetFlashState(bool state)
        {
            TorchSwitch(state);
        }

        /// <summary>
        /// Any touch switches to auto mode and starts a focus pass, with its 5-second reset. The
        /// event is still passed to the base renderer.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (_camera == null)
            {
                return base.OnTouchEvent(e);
            }

            IsFocussing = true;
            var parameters = _camera.GetParameters();
            parameters.FocusMode = "auto";
            _camera.SetParameters(parameters);
            _camera.AutoFocus(this);
            return base.OnTouchEvent(e);
        }

        /// <summary>
        /// Called after the surface exists. IsFocussing is set first, so its timer starts even when
        /// this returns early. Any early return leaves parameters unapplied and the preview
        /// unstarted. Otherwise the order is: check focus and flash support, choose modes, pick the
        /// size, set the orientation, apply everything in one SetParameters call, start the
        /// preview, register the overlay, notify the capture service, then begin auto-focus.
        /// </summary>
        public void SurfaceChanged(ISurfaceHolder holder, global::Android.Graphics.Format format, int width, int height)
        {
            IsFocussing = true;
            var readerModel = ResultHandler.ReaderModel;
            _dynamicFocus = readerModel.TestType.DynamicFocusEnabled;

            if (_camera == null || !readerModel.PermitReadResult)
            {
                return;
            }

            var t = _camera.GetParameters();
            var cameraInfo = new Camera.CameraInfo();
            Camera.GetCameraInfo(0, cameraInfo);

            if (cameraInfo.Orientation == 270)
            {
                _cameraDataReversed = true;
            }

            var supportedFocusModes = t.SupportedFocusModes;
            var autoAvailable = supportedFocusModes.Any(x => x.Contains($"auto"));
            var macroAvailable = supportedFocusModes.Any(x => x.Contains($"macro"));
            var macroRequired = readerModel.TestType.CameraMacroFocusRequired;

            // Rejects the camera if macro is required but missing, or if no auto focus mode is
            // listed.
            if ((macroRequired && !macroAvailable) || !autoAvailable)
            {
                Device.BeginInvokeOnMainThread(() => { _alert.Show(); });
                return;
            }

            t.FocusMode = $"auto";
            if (_dynamicFocus)
            {
                if (t.MaxNumFocusAreas > 0)
                {
                    // A 200x200 area centred in the frame, at the maximum weight of 1000.
                    _focusRect = new global::Android.Graphics.Rect(-100, -100, 100, 100);
                    _focusArea = new Camera.Area(_focusRect, 1000);
                    if (_focusAreaList == null)
                    {
                        _focusAreaList = new List<Camera.Area>();
                    }

                    // The list is reused across surface changes and cleared before each use.
                    _focusAreaList.Clear();
                    _focusAreaList.Add(_focusArea);
                    t.FocusAreas = _focusAreaList;
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => { _alert.Show(); });
                    Log.LogError("Cant set focus areas on this device!");
                    return;
                }
            }

            // Macro replaces the auto mode set above. Any focus areas stay as set.
            if (macroRequired)
            {
                t.FocusMode = "macro";
            }

            var flashRequired = readerModel.TestType.FlashRequired;
            IList<string> supportedFlashModes;
            IList<Camera.Size> previewSizes;
            Camera.Size optimalResolution;
            if (flashRequired)
            {
                supportedFlashModes = t.SupportedFlashModes;
                if (supportedFlashModes.Count(x => x.Contains("torch")) > 0)
                {
                    t.FlashMode = "torch";
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => { _alert.Show(); });
                    Log.LogError("Flash Mode set fail!");
                    return;
                }
            }

            // The sizes are only logged here. The choice comes from CameraInfo, which read the
            // sizes separately.
            previewSizes = _camera.GetParameters().SupportedPreviewSizes;
            foreach (var size in previewSizes)
            {
                Log.LogTrace("Height: {Height}, Width: {Width}", size.Height,
                    size.Width);
            }

            // CameraInfo exposes the size as object; the Android implementation holds a
            // Camera.Size.
            optimalResolution = (Camera.Size)CameraInfo.OptimalResolution;
            _width = optimalResolution.Width;
            _height = optimalResolution.Height;

            t.SetPreviewSize(_width, _height);

            // For 640x480 this is 307200 bytes, and the middle is 153600.
            _previewDataLength = _height * _width;
            _middlePreviewDataLength = _previewDataLength / 2;

            // The display is rotated 90 degrees normally, or 270 degrees for the reversed sensor,
            // so the preview matches the flipped frame data.
            if (_cameraDataReversed == false)
            {
                _camera.SetDisplayOrientation(90);
            }
            else
            {
                _camera.SetDisplayOrientation(270);
            }

            _camera.SetParameters(t);
            _camera.StartPreview();
            // The overlay and the capture service are told only after the preview has started. The
            // auto-focus that follows starts the OnAutoFocus retry loop.
            Detector.RegisterOverlayView(_layout, readerModel);
            ImageCapture.CameraReady(this);
            _camera.AutoFocus(this);
        }

        /// <summary>
        /// Opens the default camera and binds it to this surface. An AndroidRuntimeException is
        /// only logged. Any other exception releases the camera and clears the field, so later
        /// methods see no camera.
        /// </summary>
        public void SurfaceCreated(ISurfaceHolder holder)
        {
            try
            {
                _camera = Camera.Open();
                _camera.SetPreviewDisplay(holder);
            }
            catch (AndroidRuntimeException e)
            {
                Log.LogError(e, "Scan Failed to connect to camera!");
            }
            catch (Exception)
            {
                if (_camera != null)
                {
                    var camera = _camera;
                    _camera = null;
                    camera.Release();
                }

                Log.LogError("Scan Failed to set camera preview surface!");
            }
        }

        /// <summary>
        /// The preview is stopped and its callback cleared before release. The field is nulled
        /// before Release, so the null checks in other methods skip the old camera.
        /// </summary>
        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            _camera?.StopPreview();
            _camera?.SetPreviewCallback(null);
            if (_camera != null)
            {
                var camera = _camera;
                _camera = null;
                camera.Release();
            }
        }

        /// <summary>
        /// Flash is toggled only when FlashSwitchState itself changes and the view has
        /// FlashSwitchEnabled set.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (sender is not ScanPreviewView element)
            {
                return;
            }

            if (e.PropertyName == ScanPreviewView.FlashSwitchStateProperty.PropertyName
                && element.FlashSwitchEnabled)
            {
                SetFlashState(element.FlashSwitchState);
            }
        }

        /// <summary>
        /// Registers this renderer as the surface callback, so SurfaceCreated, SurfaceChanged and
        /// SurfaceDestroyed drive the camera lifecycle. The width and height are reset until the
        /// next SurfaceChanged.
        /// </summary>
        protected override void OnElementChanged(
            ElementChangedEventArgs<ScanPreviewView> e)
        {
            base.OnElementChanged(e);
            ScanPreviewView = e.NewElement;
            SetNativeControl(_layout);
            _surfaceHolder = _surfaceView.Holder;
            if (_surfaceHolder != null)
            {
                _surfaceHolder.AddCallback(this);
                _surfaceHolder.SetType(SurfaceType.PushBuffers);
            }

            // Any camera from an earlier element is stopped and released here before the
            // reference is dropped.
            if (_camera != null)
            {
                _camera.StopPreview();
                _camera.SetPreviewCallback(null);
                _camera.Release();
            }

            _camera = null;
            _width = 0;
            _height = 0;
        }

        /// <summary>
        /// Does nothing when no camera is open. True selects torch mode and false turns the flash
        /// off.
        /// </summary>
        private void TorchSwitch(bool state)
        {
            Log.LogTrace("TorchSwitch({State})", state);
            var previewParams = _camera?.GetParameters();

            if (previewParams == null)
            {
                return;
            }

            if (state)
            {
                previewParams.FlashMode = "torch";
            }
            else
            {
                previewParams.FlashMode = "off";
            }

            _camera.SetParameters(previewParams);
        }

        /// <summary>
        /// Swaps byte x with its mirror in place, reversing the first _previewDataLength bytes,
        /// which is a 180-degree turn of that plane. With a length of 6, it swaps 0↔5, 1↔4 and 2↔3.
        /// Bytes beyond that length are untouched.
        /// </summary>
        private void FlipRawData(ref byte[] yuvData)
        {
            for (var x = 0; x < _middlePreviewDataLength; x++)
            {
                byte tempByte = yuvData[x];
                yuvData[x] = yuvData[_previewDataLength - 1 - x];
                yuvData[_previewDataLength - 1 - x] = tempByte;
            }
        }
    }
}
