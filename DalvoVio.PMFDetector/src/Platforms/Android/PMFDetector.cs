/*
 * Runs a point-model fit on camera frames in the background and hands callers a frame together
 * with its image-to-document homography once a fit conforms. GetDetectedImage sets up a reading on
 * its first permitted call. Each call then waits on a TaskCompletionSource until a background run
 * started by GetAnotherDetection completes, and queues the next run before returning. Each run
 * refines the shared _currentHomography, posts an overlay update to the main thread, and decides
 * through HandleFit whether _homography and _latestImageValid let the frame be handed out.
 * Finished or Abort cancel the wait and reset state so the next reading starts fresh.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using Android.Widget;
using Microsoft.Extensions.Logging;
using MvvmCross;
using DalvoVio.Imaging.Enums;
using DalvoVio.Imaging.Interfaces;
using DalvoVio.Imaging.Models;
using JalmeTix.Imaging.Algebra;
using JalmeTix.Imaging.Android;
using JalmeTix.Imaging.Logging;
using JalmeTix.Imaging.PointModel;
using ZXing;
using ZXing.Common;
using Xamarin.Essentials.Interfaces;

namespace DalvoVio.PMFDetector.Platforms.Android;

/// <summary>
///     Detects documents in images
/// </summary>
[Preserve(AllMembers = true)]
public class PMFDetector : IDetector<EvrimexImage>
{
    private readonly IImageCapture<EvrimexImage> _imageCapture;
    private readonly ILogger<PMFDetector> _log;
    private readonly IMainThread _mainThread;

    private IAnalysisAgent _analysisAgent;
    private CancellationTokenSource _cts;

    /// <summary>
    /// Starts from the initial transform and is refined in place by each fitter run through ref.
    /// The overlay, the distance check and barcode sampling all read it.
    /// </summary>
    private Matrix _currentHomography;
    /// <summary>
    /// The homography given to callers. Only a conforming frame that passes the distance and
    /// barcode steps sets it to _currentHomography; the other paths set it to null.
    /// </summary>
    private object _homography;
    private Matrix _initialHomography;
    /// <summary>
    /// True from overlay registration until the first fit is drawn, when the scanner state moves to
    /// KeepHoldingSteady.
    /// </summary>
    private bool _isLoading;
    private EvrimexImage _latestImage;
    /// <summary>
    /// Whether _latestImage carries a fit not yet handed out. GetDetectedImage waits while it is
    /// false and clears it on each return.
    /// </summary>
    private bool _latestImageValid;

    private SoltenorOverlayView _soltenorOverlayView;
    /// <summary>
    /// Set once per reading, when the overlay's scale has been derived from its measured size.
    /// </summary>
    private bool _offsetSet;
    private PointModelFitter _pmfFitter;
    /// <summary>
    /// Frame size of the reading (SizePMF), used to scale image coordinates to the overlay.
    /// </summary>
    private float _prevHeight;

    private float _prevWidth;
    private bool _started;
    private Stopwatch _stopwatch;
    /// <summary>
    /// Completed by each background run. GetDetectedImage awaits it and replaces it before queuing
    /// the next run.
    /// </summary>
    private TaskCompletionSource<bool> _tcs;
    private Analyser _barcodeAnalyser;

    /// <summary>
    ///     Adds the overlay view to the given native frame layout.
    /// </summary>
    /// <param name="nativeView"></param>
    /// <param name="readerModel"></param>
    public void RegisterOverlayView(object nativeView, ReaderModel readerModel)
    {
        _log.LogTrace("RegisterOverlayView Setting Overlay PMF");
        _offsetSet = false;
        _isLoading = true;
        // Throws InvalidCastException if the host view is not a FrameLayout.
        var frame = (FrameLayout) nativeView;
        _soltenorOverlayView = new SoltenorOverlayView(Application.Context, readerModel);
        // -1 for both dimensions is MATCH_PARENT, so the overlay covers the whole frame.
        _soltenorOverlayView.LayoutParameters = new ViewGroup.LayoutParams(-1, -1);
        frame.AddView(_soltenorOverlayView);
    }

    public void UpdateProgress(double progress)
    {
        _imageCapture.UpdateProgress(progress);
    }

    public PMFDetector(ILogger<PMFDetector> logger, IImageCapture<EvrimexImage> imageCapture, IMainThread mainThread)
    {
        _log = logger;
        _imageCapture = imageCapture;
        _mainThread = mainThread;
    }

    public void UpdateScannerState(ScannerState state)
    {
        _imageCapture.UpdateScannerState(state);
    }
    
    /// <summary>
    ///     Tries to extract a document from the image.
    /// </summary>
    /// <returns>
    ///     The <see cref="DetectedImageData{T}" /> containing the latest image and,
    ///     if the fit conforms, the homography from the image to the document.
    /// </returns>
    /// <param name="readerModel"></param>
    /// <param name="analysisAgent"></param>
    public async Task<DetectedImageData<EvrimexImage>> GetDetectedImage(ReaderModel readerModel,
        IAnalysisAgent analysisAgent)
    {
        // Setup runs once per reading. _started stays true until Finished or Abort, and nothing
        // starts while results are not permitted.
        if (!_started && readerModel.PermitReadResult)
        {
            _analysisAgent = analysisAgent;
            _prevWidth = readerModel.SizePMF.Width;
            _prevHeight = readerModel.SizePMF.Height;

            _analysisAgent.ResultPMF = EResultPMF.Unknown;
            _offsetSet = false;
            // A frame fitted for the previous reading is not handed to this one.
            _latestImageValid = false;

            _started = true;

            var minConformance = readerModel.TestType.TestPMFMinConformanceProbability;
            var maxConformance = readerModel.TestType.TestPMFMaxConformanceProbability;
            // The fitter is built per reading from the frame size, point model, classifier and
            // mode. The test type's conformance range is passed as a two-element min/max array.
            _pmfFitter = new PointModelFitter(Application.Context,
                readerModel.SizePMF,
                20,
                200,
                Math.PI / 4 * 0.5,
                new[] {minConformance, maxConformance},
                readerModel.PointModel,
                readerModel.Classifier,
                readerModel.ModePMF);

            if (readerModel.TestType.BarcodeReadingOptions != null)
            {
                _barcodeAnalyser = new Analyser();
            }

            if (readerModel.TestType.PMFInitialHScaleFactor != null)
            {
                _pmfFitter.InitialHScaleFactor = (double) readerModel.TestType.PMFInitialHScaleFactor;
            }

            // _initialHomography keeps the starting pose for the overlay's first drawing, while
            // _currentHomography starts from it and is then refined.
            _initialHomography = _pmfFitter.GetInitialTransform(readerModel.SizePMF, readerModel.PointModel);
            _currentHomography = _initialHomography.Copy();

            _stopwatch = new Stopwatch();
            _cts = new CancellationTokenSource();
            _tcs = new TaskCompletionSource<bool>();
            // Queues the first run; the block below then waits for it.
            GetAnotherDetection(readerModel, _cts.Token);
        }

        // With no fitted frame ready, the call waits for the running detection. The wait ends
        // after every run, fitted or not, so the returned Homography can be null. If Finished or
        // Abort cancels _tcs, the await throws TaskCanceledException.
        if (_latestImage == null || !_latestImageValid)
        {
            _cts = new CancellationTokenSource();
            await _tcs.Task;
        }

        // The frame is consumed here. A fresh source and a new run are set up before returning, so
        // the next call waits for that run unless it has already produced a fit.
        _latestImageValid = false;
        _tcs = new TaskCompletionSource<bool>();
        GetAnotherDetection(readerModel, _cts.Token);

        return new DetectedImageData<EvrimexImage>
        {
            Image = _latestImage, Homography = _homography
        };
    }

    /// <summary>
    /// Captures and fits one frame on a thread-pool task. The token only stops the task if it is
    /// cancelled before the task starts; the body does not check it.
    /// </summary>
    private void GetAnotherDetection(ReaderModel readerModel, CancellationToken token)
    {
        Task.Run(async () =>
        {
            try
            {
            _log.LogTrace("Detection RequestedImage");
            var imageData = await _imageCapture.GetCapturedImage(readerModel);
            // Capture answers null while another request waits for the camera; no frame then.
            var image = imageData?.ImageData;
            _log.LogTrace("Detection ReceivedImage");
            // Runs once per reading, after layout has given the overlay a size.
            if (_soltenorOverlayView is not null && !_offsetSet && _soltenorOverlayView.Width != 0 && _soltenorOverlayView.Height != 0)
            {
                // Width and height swap because the overlay draws rotated by 90 degrees. Example:
                // SizePMF 1280×720 on a 1080×1920 overlay gives scaleOffsetW 1920/1280 = 1.5 and
                // scaleOffsetH 1080/720 = 1.5.
                var scaleOffsetW = _soltenorOverlayView.Height / _prevWidth;
                var scaleOffsetH = _soltenorOverlayView.Width / _prevHeight;
                _soltenorOverlayView.SetOffsets(0, 0, scaleOffsetW, scaleOffsetH,
                    _initialHomography, EResultPMF.Unknown);
                _offsetSet = true;
            }

            // Frames that arrive while the camera is focusing are skipped, though the waiting
            // request is still released below.
            if (image != null && !_imageCapture.IsFocusing)
            {
                _stopwatch.Start();
                // Run updates _currentHomography through ref and returns this frame's
                // classification.
                var eresPMF = _pmfFitter.Run(image, ref _currentHomography);
                // A detection that outlives its reading (whose results are no longer permitted)
                // hands its frame to no one, so the next reading is not given a frame of the one
                // before.
                if (!readerModel.PermitReadResult)
                    return;
                // Drawing is posted to the main thread because a view's Invalidate must run there.
                // The lambda reads _currentHomography and the strip flags when it runs, not when
                // it is posted.
                _mainThread.BeginInvokeOnMainThread(() =>
                {
                    if (_soltenorOverlayView is not null && _pmfFitter is not null)
                    {
                        _soltenorOverlayView.SetBestHomography(_currentHomography, _pmfFitter.ClosestEdges,
                            _analysisAgent.ResultPMF, _analysisAgent.FaultyStrips);

                        if (_isLoading)
                        {
                            _imageCapture.UpdateScannerState(ScannerState.KeepHoldingSteady);
                            _isLoading = false;
                        }
                    }
                });
                _stopwatch.Stop();
                var time = _stopwatch.ElapsedMilliseconds;
                _log.LogTrace("Time per Frame = {IterationTime}", time);
                _stopwatch.Reset();

                // The frame is stored even when it does not conform; _latestImageValid decides
                // whether it is handed out.
                _latestImage = image;

                readerModel.SetIteration(eresPMF);

                // Only Conformance can set a homography. UnderDetection asks for a reset, and any
                // other result asks the user to keep holding steady; both clear the homography and
                // the frame.
                switch (eresPMF)
                {
                    case EResultPMF.Conformance:
                        HandleFit(readerModel);
                        break;
                    case EResultPMF.UnderDetection:
                        _imageCapture.UpdateCurrentFrame(EResultPMF.UnderDetection);
                        _imageCapture.UpdateScannerState(ScannerState.Reset);
                        _homography = null;
                        _latestImageValid = false;
                        _analysisAgent.ResultPMF = EResultPMF.UnderDetection;
                        break;
                    default:
                        _imageCapture.UpdateCurrentFrame(EResultPMF.Unknown);
                        _imageCapture.UpdateScannerState(ScannerState.KeepHoldingSteady);
                        _homography = null;
                        _latestImageValid = false;
                        _analysisAgent.ResultPMF = EResultPMF.Unknown;
                        break;
                }

                // Strip flags are reset to Unknown after each frame, so they describe at most one
                // frame.
                if (_analysisAgent.FaultyStrips != null)
                {
                    for (var i = 0; i < _analysisAgent.FaultyStrips.Length; ++i)
                    {
                        _analysisAgent.FaultyStrips[i] = FaultyStrip.Unknown;
                    }
                }
            }

            // Releases the waiting GetDetectedImage whether or not a frame was fitted.
            _tcs?.SetResult(true);
            }
            catch (Exception e)
            {
                // The failed frame gives no fit, and the waiting request goes on to the next one.
                _log.LogError(e, "Detection run failed");
                _homography = null;
                _tcs?.TrySetResult(true);
            }
        }, token);
    }

    /// <summary>
    /// Chooses what a conforming frame leads to: a distance rejection, a barcode attempt, or
    /// handing out the homography. Only the last sets _latestImageValid to true.
    /// </summary>
    private void HandleFit(ReaderModel readerModel)
    {
        // Figure out if the image is too far or close to the camera
        if (readerModel.TestType.DistanceOptions != null)
        {
            // The distance is the on-image length, in pixels, between two reference points mapped
            // through the fit. A short length means the card is far away, and a long one means it
            // is near.
            var distance = GetDistanceFromCWidth(readerModel.TestType.DistanceOptions);

            if (distance < readerModel.TestType.DistanceOptions.LowerBound)
            {
                _homography = null;
                _latestImageValid = false;
                _imageCapture.UpdateCurrentFrame(EResultPMF.Unknown);
                _imageCapture.UpdateScannerState(ScannerState.TooFar);
                _log.LogInformation("Too Far");
                return;
            }

            if (distance > readerModel.TestType.DistanceOptions.UpperBound)
            {
                _homography = null;
                _latestImageValid = false;
                _imageCapture.UpdateCurrentFrame(EResultPMF.Unknown);
                _imageCapture.UpdateScannerState(ScannerState.TooClose);
                _log.LogInformation("Too Close");
                return;
            }
        }

        // read the barcode until it has been captured
        if (readerModel.BarcodeCaptured == false && readerModel.TestType.BarcodeReadingOptions is not null)
        {
            _imageCapture.UpdateScannerState(ScannerState.ReadingBarcode);
            var barcodeData = ReadBarcode(_latestImage, _currentHomography, readerModel.TestType.BarcodeReadingOptions);
            var barcode = barcodeData.barcode;
            var text = barcodeData.text;
            // ReadBarcode returns (null, null) when nothing decodes, so later conforming frames
            // keep trying.
            if (barcode != null && string.IsNullOrWhiteSpace(text) == false)
            {
                readerModel.RawBarcode = barcode;
                readerModel.BarcodeText = text;
                readerModel.BarcodeCaptured = true;
            }

            // A frame used for the barcode is never handed out, even when the read succeeds. Once
            // the barcode is captured, the next conforming frame is handed out.
            _homography = null;
            _latestImageValid = false;
        }
        else
        {
            _imageCapture.UpdateCurrentFrame(EResultPMF.Conformance);
            _imageCapture.UpdateScannerState(ScannerState.KeepHoldingSteady);
            // only pass the current homography on if we attempt to capture it at all
            _homography = _currentHomography;
            _latestImageValid = true;
        }
    }

    /// <summary>
    ///     Reads a barcode from the area of the image given by the options.
    /// </summary>
    private (byte[] barcode, string text) ReadBarcode(EvrimexImage image, Matrix homography, BarcodeReadingOptions options)
    {
        // The luminance array is decoded to packed ARGB and then split into a [row, column,
        // channel] byte matrix, the layout ExtractFullArea is given.
        int[] rgb = new int[image.Width * image.Height];
        DecodeYUV(rgb, image.LuminanceArray, image.Width, image.Height);
        var colorMatrix = new byte[image.Height, image.Width, 3];
        for (var i = 0; i < image.Height; ++i)
        {
            for (var j = 0; j < image.Width; ++j)
            {
                // Channel 0 takes bits 16–23, channel 1 bits 8–15 and channel 2 bits 0–7 of each
                // packed pixel.
                colorMatrix[i, j, 0] = (byte)((rgb[i * image.Width + j] >> 16) & 0xFF);
                colorMatrix[i, j, 1] = (byte)((rgb[i * image.Width + j] >> 8) & 0xFF);
                colorMatrix[i, j, 2] = (byte)(rgb[i * image.Width + j] & 0xFF);
            }
        }

        // BarcodeSampling gives the sample grid size. The barcode area is resampled through the
        // homography to width × height points.
        var size = options.BarcodeSampling;
        var width = size[0];
        var height = size[1];

        var barcodePartColors = _barcodeAnalyser.ExtractFullArea(colorMatrix, homography, options.BarcodeArea, width, height);
        var sz = width * height;
        var rgbForBarcodeData = sz * 3;
        var barcodeData = new byte[rgbForBarcodeData];
        var k = 0;

        // Samples are flattened with the first index outer, so each run of height samples forms
        // one row, with three bytes per sample. The luminance source is therefore built with
        // height as its width and width as its height.
        for (var i = 0; i < width; ++i)
        {
            for (var j = 0; j < height; ++j)
            {
                barcodeData[k] = (byte)barcodePartColors[i, j, 0];
                barcodeData[k + 1] = (byte)barcodePartColors[i, j, 1];
                barcodeData[k + 2] = (byte)barcodePartColors[i, j, 2];
                k += 3;
            }
        }

        var source = new RGBLuminanceSource(barcodeData, height, width);
        var reader = new BarcodeReaderGeneric();
        try {
            // Decode returns null when it finds no barcode.
            var barcodeResult = reader.Decode(source);
            if (barcodeResult != null)
            {
                return (barcodeResult.RawBytes, barcodeResult.Text);
            }
        }
        catch (ReaderException e) {
            _log.LogError(e, "Barcode Scanning Error reading barcode");
        }

        // default here is (null, null), which HandleFit treats as no read.
        return default;
    }

    /// <summary>
    /// Expects data to hold a full-size luminance plane of width × height bytes, followed by
    /// interleaved chroma pairs at half resolution in both directions. Writes one opaque packed
    /// pixel per luminance byte into output.
    /// </summary>
    private void DecodeYUV(int[] output, byte[] data, int width, int height)
    {
        var sz = width * height;
        var i = 0;
        var v = 0;
        var u = 0;
        for (var j = 0; j < height; ++j)
        {
            // pos indexes both the luminance byte and the output pixel, and advances by one per
            // column.
            var pos = j * width;
            var jDiv2 = j >> 1;
            for (var k = 0; k < width; ++k)
            {
                i = data[pos];
                if (i < 0)
                {
                    i += 255;
                }

                // Chroma is read only on even columns, so each 2×2 block shares one pair: the
                // first byte is u and the second is v, each centred by subtracting 128. Example:
                // width 4, height 2 gives sz 8, and pixel (row 1, column 3) reuses column 2's pair
                // at l = 8 + 0·4 + 1·2 = 10, bytes 10 and 11.
                if ((k & 1) != 1)
                {
                    var l = sz + jDiv2 * width + (k >> 1) * 2;
                    u = data[l];
                    if (u < 0)
                    {
                        u += 127;
                    }
                    else
                    {
                        u -= 128;
                    }

                    v = data[l + 1];
                    if (v < 0)
                    {
                        v += 127;
                    }
                    else
                    {
                        v -= 128;
                    }
                }

                // Each channel adds shift-summed multiples of the centred chroma to luminance and
                // is clamped to 0–255. With u = v = 0 all three channels equal the luminance, so
                // luminance 100 gives 0xFF646464.
                var l1 = i + v + (v >> 2) + (v >> 3) + (v >> 5);
                            if (l1 < 0)
                            {
                                l1 = 0;
                            } else if (l1 > 255)
                            {
                                l1 = 255;
                            }

                var i2 = i - (u >> 2) + (u >> 4) + (u >> 5) - (v >> 1) + (v >> 3) + (v >> 4) + (v >> 5);
                            if (i2 < 0)
                            {
                                i2 = 0;
                            } else if (i2 > 255)
                            {
                                i2 = 255;
                            }

                var j2 = i + u + (u >> 1) + (u >> 2) + (u >> 6);
                            if (j2 < 0)
                            {
                                j2 = 0;
                            } else if (j2 > 255)
                            {
                                j2 = 255;
                            }
                // Packs j2 into bits 16–23, i2 into bits 8–15 and l1 into the low byte, with full
                // alpha.
                output[pos++] = (int)(0xff000000L + (j2 << 16) + (i2 << 8) + l1);
            }
        }
    }

    /// <summary>
    /// Ends a reading. It cancels a pending wait, so an awaiting GetDetectedImage throws
    /// TaskCanceledException, and clears _started so the next permitted call sets everything up
    /// again.
    /// </summary>
    public void Finished()
    {
        _cts?.Cancel();
        _tcs?.TrySetCanceled();

        _pmfFitter = null;
        _started = false;
        _homography = null;
        _barcodeAnalyser = null;
        _offsetSet = false;
        _log.LogInformation("PMFDetector: Finished");
        _imageCapture.Finished();
    }

    /// <summary>
    /// Resets the same state as Finished but forwards Abort to the capture instead.
    /// </summary>
    public void Abort()
    {
        _cts?.Cancel();
        _tcs?.TrySetCanceled();

        _pmfFitter = null;
        _started = false;
        _homography = null;
        _barcodeAnalyser = null;
        _offsetSet = false;
        _log.LogInformation("PMFDetector: Aborted");
        _imageCapture.Abort();
    }

    /// <summary>
    /// Maps the option's top and bottom points through _currentHomography and divides by the third
    /// homogeneous coordinate. Returns the Euclidean distance itself, not its square. Example:
    /// mapped points (100, 200) and (100, 500) give 300.
    /// </summary>
    private double GetDistanceFromCWidth(DistanceOptions options)
    {
        double[] land0Pt = {options.TopPoint.X, options.TopPoint.Y, 1};
        double[] land1Pt = {options.BottomPoint.X, options.BottomPoint.Y, 1};
        var tpMat0 = new Matrix(land0Pt, 3);
        var tpMat1 = new Matrix(land1Pt, 3);
        var tpMatTrans0 = _currentHomography * tpMat0;
        var tpMatTrans1 = _currentHomography * tpMat1;

        double xpos0 = tpMatTrans0[0, 0] / tpMatTrans0[2, 0];
        double ypos0 = tpMatTrans0[1, 0] / tpMatTrans0[2, 0];

        double xpos1 = tpMatTrans1[0, 0] / tpMatTrans1[2, 0];
        double ypos1 = tpMatTrans1[1, 0] / tpMatTrans1[2, 0];

        var squaredDistance = Math.Sqrt(
            (xpos1 - xpos0) * (xpos1 - xpos0) +
            (ypos1 - ypos0) * (ypos1 - ypos0)
        );
        return squaredDistance;
    }
}
