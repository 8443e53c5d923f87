/*
 * Fits a point model to camera or dataset frames on Android, implementing the platform hooks of
 * PointModelFitterBase. The constructor and ResetAcceleratedComponents build ROI-sized helper
 * objects (RsImageOp, the native LMNDKOp optimiser and the managed DistTransformOp) and direct NIO
 * buffers that pass arrays to and from the native optimiser. Track estimates frame-to-frame
 * motion: FAST features on the previous gray frame, pyramidal Lucas-Kanade flow into the current
 * frame, then a RANSAC homography that premultiplies the running homography. UpdateHomography
 * refines a homography by copying the distance map and eight scaled parameters into the buffers
 * and running the LM iteration. The remaining methods decode PNG dataset frames, read and write
 * ".homography" text files, append status lines and save overlay images.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;

using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Util;
using Emgu.CV.Structure;
using Emgu.CV.Features2D;
using Emgu.CV.VideoStab;

using Android.Graphics;
using Android.Content;
using Android.Renderscripts;
using Android.Runtime;

using Java.Nio;

using JalmeTix.Imaging;
using JalmeTix.Imaging.ImageBasics;
using JalmeTix.Imaging.PointModel;
using JalmeTix.Imaging.Algebra;
using JalmeTix.Imaging.Classifier;
using JalmeTix.Imaging.Logging;

using Size = JalmeTix.Imaging.ImageBasics.Size;
using Matrix = JalmeTix.Imaging.Algebra.Matrix;
using Bitmap = Android.Graphics.Bitmap;
using Color = Android.Graphics.Color;
using PointF = System.Drawing.PointF;

namespace JalmeTix.Imaging.Android
{
    public class PointModelFitter : PointModelFitterBase
    {
        // PMF Private Members
        private Stopwatch _stopwatch;
        /// <summary>
        /// Decoded frame set by WrapToEvrimexImage; PlotPointModel reads its size, config and
        /// pixels, so a frame must be wrapped before SaveResultImage runs.
        /// </summary>
        private Bitmap _currentBitmap;

        // Android Native Functions
        private Context _ctx;
        /// <summary>
        /// Created once in the constructor and kept, so ResetAcceleratedComponents can rebuild the
        /// other helpers on the same context.
        /// </summary>
        private RenderScript _rs;
        private RsImageOp _rsImgOp;
        private LMNDKOp _lmFitOp;
        private DistTransformOp _distTransfOp;
        private ImageFilters _imgFilters;

        // Emgu Tracker Members
        private Image<Gray, byte> _currentGray;
        /// <summary>
        /// Luminance of the previous frame; while it is null, Track does nothing, so
        /// SetLastGrayImage(true) must run before tracking can start.
        /// </summary>
        private Image<Gray, byte> _lastGray;
        /// <summary>
        /// Number of feature points used in the current Track call: the keypoint count clamped to
        /// _maxSizeFeatures. It also sets the RANSAC mask rows and the denominator of the inlier
        /// ratio.
        /// </summary>
        private int _sizeFeatures;
        private int _maxSizeFeatures;
        private double _qualityLvl;
        private double _minDistance;
        /// <summary>
        /// Minimum inlier fraction for accepting a tracked homography; e.g. 99 inliers of 200
        /// features gives 0.495, so the motion is replaced by identity.
        /// </summary>
        private double _inlierTrackPercentage;
        /// <summary>
        /// Strongest FAST keypoints of the previous frame; Track replaces the array on each call.
        /// _curFeaturePoints receives their Lucas-Kanade positions in the current frame, index for
        /// index.
        /// </summary>
        private PointF[] _prevFeaturePoints;
        private PointF[] _curFeaturePoints;
        /// <summary>
        /// Search window per pyramid level for Lucas-Kanade.
        /// </summary>
        private System.Drawing.Size _winSize;
        /// <summary>
        /// Lucas-Kanade refinement stops after at most 5 iterations.
        /// </summary>
        private MCvTermCriteria _criteria;
        private byte[] _status;
        private float[] _trackerError;
        /// <summary>
        /// FAST detector with default settings, run on _lastGray in Track.
        /// </summary>
        private FastFeatureDetector _featDetector;

        // Optimization Members
        private Java.Nio.IntBuffer _distMapBuffer;
        /// <summary>
        /// Holds the eight homography parameters h[0..7]: UpdateHomography writes them, and the LM
        /// iteration leaves the refined values there to be read back.
        /// </summary>
        private Java.Nio.DoubleBuffer _paramsBuffer;
        /// <summary>
        /// Model point coordinates laid out as all x values followed by all y values; written only
        /// at construction or reset and passed to the LM Initiate call.
        /// </summary>
        private Java.Nio.DoubleBuffer _dataPtsBuffer;

        /// <summary>
        /// Fields of the base class such as _roi, _numPointsModel, _dataPoints and Size are read
        /// here, so they must be set by the base constructor, which runs first.
        /// </summary>
        public PointModelFitter(Context ctx,
                                Size size,
                                float dMax,
                                int minInliers,
                                double maxNormError,
                                float[] prob,
                                Model model,
                                ClassifierBase clf,
                                EModePMF eModePMF,
                                ILogger logger = null)
                                : base(size, dMax, minInliers, maxNormError, prob, model, clf, eModePMF, logger)
        {
            // Initializing Android Euclidean Distance Transform Library
            _ctx = ctx;
            _rs = RenderScript.Create(_ctx);
            // The image-op and distance-transform objects must exist before ImageFilters is built,
            // because it receives both.
            _rsImgOp = new RsImageOp(_rs, _roi.W, _roi.H);
            _lmFitOp = new LMNDKOp();
            _distTransfOp = new DistTransformOp(_rs, _roi.W, _roi.H);
            _imgFilters = new ImageFilters(_rsImgOp, _distTransfOp);

            // Setting Tracker Parameters
            _currentGray = null;
            _lastGray = null;
            // Cap of 200 tracked features; _maxSizeFeatures keeps this cap while _sizeFeatures
            // shrinks when fewer keypoints are found.
            _sizeFeatures = 200;
            _maxSizeFeatures = _sizeFeatures;
            _qualityLvl = 0.01;
            _minDistance = 5;
            _inlierTrackPercentage = 0.5;
            _prevFeaturePoints = new PointF[_sizeFeatures];
            _winSize = new System.Drawing.Size(9, 9);
            _criteria = new MCvTermCriteria(5);

            // Optimization members initialization
            _distMapBuffer = Java.Nio.ByteBuffer.AllocateDirect(Size.Width * Size.Height * sizeof(Int32)).Order(ByteOrder.NativeOrder()).AsIntBuffer();
            // Eight doubles, because H[2,2] is not optimised; UpdateHomography fixes it to 1.
            _paramsBuffer = Java.Nio.ByteBuffer.AllocateDirect(8 * sizeof(double)).Order(ByteOrder.NativeOrder()).AsDoubleBuffer();
            // Two doubles per model point (x and y).
            _dataPtsBuffer = Java.Nio.ByteBuffer.AllocateDirect(_numPointsModel * 2 * sizeof(double)).Order(ByteOrder.NativeOrder()).AsDoubleBuffer();

            // Populating model data points (static parameter of LM optimization methods)
            double[] dp = new double[_numPointsModel * 2];
            // For 3 points the layout becomes [x0, x1, x2, y0, y1, y2]: x values fill the first
            // half, y values the second.
            for (int i = 0; i < _numPointsModel; i++)
            {
                dp[i] = _dataPoints[0][i];
                dp[_numPointsModel + i] = _dataPoints[1][i];
            }
            // GetDirectBufferAddress gives a usable native address only for direct buffers, so a
            // non-direct buffer is rejected before the copy.
            if (!_dataPtsBuffer.IsDirect)
            {
                throw new System.ArgumentException("LM NIO Buffer is not direct!");
            }
            System.IntPtr dp_ptr = _dataPtsBuffer.GetDirectBufferAddress();
            Marshal.Copy(dp, 0, dp_ptr, _numPointsModel * 2);

            _stopwatch = new Stopwatch();
            _featDetector = new FastFeatureDetector();
        }

        /// <summary>
        /// Rebuilds every ROI-sized helper and buffer from the current _roi.W, _roi.H and Size,
        /// repeating the constructor's setup but reusing the existing RenderScript context _rs.
        /// </summary>
        protected override void ResetAcceleratedComponents()
        {
            // Initializing Android Euclidean Distance Transform Library
            _rsImgOp = null;
            _lmFitOp = null;
            _distTransfOp = null;
            _imgFilters = null;

            _rsImgOp = new RsImageOp(_rs, _roi.W, _roi.H);
            _lmFitOp = new LMNDKOp();
            _distTransfOp = new DistTransformOp(_rs, _roi.W, _roi.H);
            _imgFilters = new ImageFilters(_rsImgOp, _distTransfOp);

            // Optimization members re-initialization
            _distMapBuffer = Java.Nio.ByteBuffer.AllocateDirect(Size.Width * Size.Height * sizeof(Int32)).Order(ByteOrder.NativeOrder()).AsIntBuffer();
            _paramsBuffer = Java.Nio.ByteBuffer.AllocateDirect(8 * sizeof(double)).Order(ByteOrder.NativeOrder()).AsDoubleBuffer();
            _dataPtsBuffer = Java.Nio.ByteBuffer.AllocateDirect(_numPointsModel * 2 * sizeof(double)).Order(ByteOrder.NativeOrder()).AsDoubleBuffer();

            // Populating model data points (static parameter of LM optimization methods)
            double[] dp = new double[_numPointsModel * 2];
            for (int i = 0; i < _numPointsModel; i++)
            {
                dp[i] = _dataPoints[0][i];
                dp[_numPointsModel + i] = _dataPoints[1][i];
            }
            if (!_dataPtsBuffer.IsDirect)
            {
                throw new System.ArgumentException("LM NIO Buffer is not direct!");
            }
            System.IntPtr dp_ptr = _dataPtsBuffer.GetDirectBufferAddress();
            Marshal.Copy(dp, 0, dp_ptr, _numPointsModel * 2);
        }

        /// <summary>
        /// Converts H to the optimiser's eight parameters, refines them and writes them back.
        /// Entries outside the translation column are divided by _scaleModel and translations are
        /// copied unchanged. For example, with _scaleModel = 2 and H[0,0] = 4, h[0] = 2; if LM
        /// returns 2.1, H[0,0] becomes 4.2.
        /// </summary>
        protected override void UpdateHomography(Matrix H)
        {
            double[] h = new double[8];
            h[0] = H[0, 0] / _scaleModel;
            h[1] = H[0, 1] / _scaleModel;
            h[2] = H[0, 2];
            h[3] = H[1, 0] / _scaleModel;
            h[4] = H[1, 1] / _scaleModel;
            h[5] = H[1, 2];
            h[6] = H[2, 0] / _scaleModel;
            h[7] = H[2, 1] / _scaleModel;

            // Initializing Native LM Optimization
            _lmFitOp.Initiate(h.Length, _dataPtsBuffer, _numPointsModel, _roi.W, _roi.H, 1e-4d);

            if (!_distMapBuffer.IsDirect || !_paramsBuffer.IsDirect)
            {
                throw new System.ArgumentException("LM NIO Buffer is not direct!");
            }

            // Retrieving pointers for managed C# arrays
            System.IntPtr dm_ptr = _distMapBuffer.GetDirectBufferAddress();
            // Copies Size.Width * Size.Height entries of the base-class distance map, so _distMap
            // must hold at least that many values.
            Marshal.Copy(_distMap, 0, dm_ptr, Size.Width * Size.Height);

            System.IntPtr p_ptr = _paramsBuffer.GetDirectBufferAddress();
            Marshal.Copy(h, 0, p_ptr, h.Length);

            // Running LM Optimization
            _lmFitOp.Iterate(_distMapBuffer, _paramsBuffer);

            // Retrieving results from LM Hessian
            Marshal.Copy(_paramsBuffer.GetDirectBufferAddress(), h, 0, h.Length);

            // Undoes the earlier division by _scaleModel, so H returns to the caller's scale.
            H[0, 0] = h[0] * _scaleModel;
            H[0, 1] = h[1] * _scaleModel;
            H[0, 2] = h[2];
            H[1, 0] = h[3] * _scaleModel;
            H[1, 1] = h[4] * _scaleModel;
            H[1, 2] = h[5];
            H[2, 0] = h[6] * _scaleModel;
            H[2, 1] = h[7] * _scaleModel;
            // The homography is kept normalised with its last entry at 1, matching the
            // eight-parameter form.
            H[2, 2] = 1;
        }

        /// <summary>
        /// The "as" cast leaves _image null if the image is not an EvrimexImage.
        /// </summary>
        protected override void SetAsPlatformImage(EvrimexImageBase image)
        {
            _image = image as EvrimexImage;
        }

        protected override void Track(ref Matrix currentHomography)
        {
            // Tracking needs the previous frame; without it currentHomography is left untouched.
            if (_lastGray != null)
            {
                Matrix T = new Matrix(3, 3);

                // -------------- FINDING FEATURES ---------------
                _stopwatch.Start();

                // Finding features
                List<MKeyPoint> keypoints = _featDetector.Detect(_lastGray).ToList();
                int keypointsSize = keypoints.Count;

                // Clamps the feature count: 350 keypoints give 200, 120 keypoints give 120.
                if (keypointsSize < _maxSizeFeatures)
                {
                    _sizeFeatures = keypointsSize;
                }
                else
                {
                    _sizeFeatures = _maxSizeFeatures;
                }

                // Finding features with highest response
                _prevFeaturePoints = new PointF[_sizeFeatures];
                // Sorting by descending FAST response means the first _sizeFeatures entries are
                // the strongest corners.
                List<MKeyPoint> sortedKeypoints = keypoints.OrderByDescending(o => o.Response).ToList();
                for (int i = 0; i < _sizeFeatures; i++)
                {
                    _prevFeaturePoints[i] = sortedKeypoints[i].Point;
                }

                _stopwatch.Stop();
                if (_logger != null)
                {
                    _logger.Log(this.ToString(), "[Time Track() FeatureFinding = " + _stopwatch.Elapsed.TotalMilliseconds + "]");
                }
                _stopwatch.Reset();

                // ---------------- BUILDING TRACKING POINTS ------------------
                _stopwatch.Start();

                // Creating Image<Gray, byte>
                _currentGray = new Image<Gray, byte>(_roi.W, _roi.H);
                // The current frame's luminance becomes the Lucas-Kanade target image; its byte
                // count must fit the ROI's W x H gray image.
                _currentGray.Bytes = (_image as EvrimexImage).LuminanceArray;

                _stopwatch.Stop();
                if (_logger != null)
                {
                    _logger.Log(this.ToString(), "[Time Track() Setting Current Image<Gray, byte> = " + _stopwatch.Elapsed.TotalMilliseconds + "]");
                }
                _stopwatch.Reset();      

                // Find Prev Feature Points
                if (_prevFeaturePoints.Length == 0)
                {
                    if (_logger != null)
                    {
                        _logger.Log(this.ToString(), "**** Ignoring tracker data **** Not enough features for optical flow"); 
                    }

                    // Setting Identity Matrix
                    T = Matrix.Identity(3, 3);
                    // Returns before currentHomography is assigned, so it stays as passed in; the
                    // identity set into T is not applied.
                    return;
                }

                // Each previous point is tracked into the current frame with a 3-level pyramid,
                // the 9x9 window and the 5-iteration limit.
                _stopwatch.Start();

                // Using Emgu OpticalFlow
                CvInvoke.CalcOpticalFlowPyrLK(
                    _lastGray,
                    _currentGray,
                    _prevFeaturePoints,  //features we seek
                    _winSize,     //feature search window size
                    3,            //# of level processing
                    _criteria,    //iteration termination criteria
                    out _curFeaturePoints,
                    out _status,  //tracking status for features will indicate if the feature was found
                    out _trackerError);

                _stopwatch.Stop();
                if (_logger != null)
                {
                    _logger.Log(this.ToString(), "[Time Track() PyrLK = " + _stopwatch.Elapsed.TotalMilliseconds + "]");                    
                }
                _stopwatch.Reset();

                // Find Homography
                _stopwatch.Start();

                // One mask byte per feature; RANSAC marks inliers with 1, so the column sum below
                // counts inliers.
                Matrix<byte> mask = new Matrix<byte>(_sizeFeatures, 1);
                Matrix<double> iH = new Matrix<double>(3, 3);

                // Maps previous-frame points to current-frame points, using a RANSAC reprojection
                // threshold of 0.7 pixels.
                Mat HH = CvInvoke.FindHomography(
                    _prevFeaturePoints,
                    _curFeaturePoints,
                    RobustEstimationAlgorithm.Ransac,
                    0.7,
                    mask);
                HH.CopyTo(iH);

                _stopwatch.Stop();
                if (_logger != null)
                {
                    _logger.Log(this.ToString(), mask.GetCol(0).Sum + ", " + _sizeFeatures + ", " + (mask.GetCol(0).Sum / _sizeFeatures));
                    _logger.Log(this.ToString(), "[Time Track() cvFindHomography = " + _stopwatch.Elapsed.TotalMilliseconds + "]");
                }
                _stopwatch.Reset();

                // Next, the tracked motion is accepted only when the inlier fraction reaches
                // _inlierTrackPercentage: 120 of 200 gives 0.6 and is kept, 90 of 200 gives 0.45
                // and falls back to identity.
                _stopwatch.Start();

                // Checking Results 
                if (iH == null || (float)mask.GetCol(0).Sum / (float)_sizeFeatures < _inlierTrackPercentage)
                {
                    if (_logger != null)
                    {
                        _logger.Log(this.ToString(), "**** Ignoring tracker data **** Homography null or not enough inliers");
                    }

                    // Setting Identity Matrix
                    T = Matrix.Identity(3, 3);
                }
                else
                {
                    // The copied motion premultiplies currentHomography below, so the
                    // frame-to-frame step composes on the left; the identity fallback leaves the
                    // product unchanged.
                    T[0, 0] = iH[0, 0];
                    T[0, 1] = iH[0, 1];
                    T[0, 2] = iH[0, 2];
                    T[1, 0] = iH[1, 0];
                    T[1, 1] = iH[1, 1];
                    T[1, 2] = iH[1, 2];
                    T[2, 0] = iH[2, 0];
                    T[2, 1] = iH[2, 1];
                    T[2, 2] = iH[2, 2];
                }

                // Setting CurrentHomography
                currentHomography = T * currentHomography;

                _stopwatch.Stop();

                if (_logger != null)
                {
                    _logger.Log(this.ToString(), "[Time Track() SetHomography = " + _stopwatch.Elapsed.TotalMilliseconds + "]");                    
                }
                _stopwatch.Reset();
            }     
        }

        protected override void GetDistanceTransform()
        {
            // Passes the current image, the two thresholds and the base-class _distMap, _gradX and
            // _gradY arrays; UpdateHomography later copies _distMap into the LM buffer.
            _imgFilters.DistanceTransform(_image, _threshL, _threshH, _distMap, _gradX, _gradY);
        }

        /// <summary>
        /// true stores the current frame's luminance as the previous frame for the next Track call;
        /// false clears it, which switches tracking off.
        /// </summary>
        protected override void SetLastGrayImage(bool isToSet)
        {
            if (isToSet)
            {
                _lastGray = new Image<Gray, byte>(_roi.W, _roi.H);
                _lastGray.Bytes = (_image as EvrimexImage).LuminanceArray;
            }
            else
            {
                _lastGray = null;
            }
        }

        /// <summary>
        /// Returns the dataset's PNG paths in string sort order, which is lexical, not numeric:
        /// "frame10.png" sorts before "frame2.png".
        /// </summary>
        protected override string[] SortDatasetImageFiles(string pathDataset)
        {
            // Sorting PM dataset by filename
            string[] originalFilenames = Directory.GetFiles(pathDataset, "*.png");
            Array.Sort(originalFilenames);

            return originalFilenames;
        }

        protected override void WrapToEvrimexImage(string imageFilename)
        {
            BitmapFactory.Options option = new BitmapFactory.Options();
            // Disabling InScaled decodes at the file's pixel size, without density scaling, so the
            // bitmap matches the ROI coordinates.
            option.InScaled = false;
            _currentBitmap = BitmapFactory.DecodeFile(imageFilename, option);
            _image = new EvrimexImage(_currentBitmap, _roi, Size.Width, Size.Height);
        }

        protected override void ReadHomographyFile(string imageFilename)
        {
            // Replaces the last four characters (".png") with ".homography" and splits on spaces.
            // The trailing empty token left by PrintHomographyToFile is ignored, because only rows
            // x columns tokens are read.
            string[] proposedH = File.ReadAllText(imageFilename.Remove(imageFilename.Length - 4) + ".homography").Split(' ').ToList().ToArray();
            for (int i = 0; i < _T.RowDimension; i++)
            {
                for (int j = 0; j < _T.ColumnDimension; j++)
                {
                    // Values are read in row-major order with the invariant culture, so "." is
                    // always the decimal separator.
                    _T[i, j] = Convert.ToDouble(proposedH[i * _T.ColumnDimension + j], System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        protected override void SaveOutputData(string imageFilename, EResultPMF pmfFit, string pathStatusFile, string outputImageFilename)
        {
            // Print to document
            PrintStatusToFile(imageFilename, pmfFit, pathStatusFile);
            // The homography file is written next to the output image, not next to the input
            // frame.
            PrintHomographyToFile(outputImageFilename);
        }

        protected override void SaveResultImage(bool hasResult, string outFilename)
        {
            Bitmap outImage = PlotPointModel(hasResult);

            try
            {
                // FileMode.CreateNew throws an IOException if the file exists; the catch below
                // swallows it, so existing images are never overwritten and the write is silently
                // skipped.
                FileStream fileOut = new FileStream(outFilename, FileMode.CreateNew);
                outImage.Compress(Bitmap.CompressFormat.Png, 100, fileOut);
                fileOut.Flush();
                fileOut.Close();
            }
            catch (System.IO.IOException)
            {
            }
        }

        // ---------------------------------------------------------------------
        // Little Helper Functions
        // ---------------------------------------------------------------------
        private Bitmap PlotPointModel(bool hasResult)
        {
            // Draws the frame. When there is a result, it adds each model point projected through
            // OptimalH as a one-pixel red square, the closest edges in blue, and a red marker when
            // fitted.
            int nPoints = _numPointsModel;
            double[] ppO = new double[3];
            float[] ppT;

            // Same size and pixel config as the decoded frame, so the copy below is one-to-one.
            Bitmap outImage = Bitmap.CreateBitmap(_currentBitmap.Width, _currentBitmap.Height, _currentBitmap.GetConfig());
            Canvas canvas = new Canvas(outImage);
            Paint paint = new Paint();

            // Plotting frame
            canvas.DrawBitmap(_currentBitmap, new Rect(0, 0, _currentBitmap.Width, _currentBitmap.Height),
                                                        new Rect(0, 0, outImage.Width, outImage.Height), null);

            if (!hasResult)
            {
                // Without a result, only the plain frame copy is saved.
                return outImage;
            }

            // Plotting Model
            for (int i = 0; i < nPoints; i++)
            {
                // Model points are lifted to homogeneous (x, y, 1) before projection.
                ppT = _model.PointCollection[i].Point;
                ppO[0] = ppT[0];
                ppO[1] = ppT[1];
                ppO[2] = 1;

                Matrix PPO = new Matrix(ppO, 3);
                Matrix PPT = OptimalH * PPO;

                // Homogeneous divide; e.g. PPT = (20, 10, 2) gives (10, 5).
                double x = PPT[0, 0] / PPT[2, 0];
                double y = PPT[1, 0] / PPT[2, 0];

                paint.Color = Color.Red;
                // Floor(x + 0.5) rounds to the nearest pixel, so (10.4, 5.6) draws the square from
                // (10, 6) to (11, 7).
                canvas.DrawRect((float)System.Math.Floor(x + 0.5),
                                (float)System.Math.Floor(y + 0.5),
                                (float)System.Math.Floor(x + 0.5) + 1,
                                (float)System.Math.Floor(y + 0.5) + 1, paint);
            }

            // It has result, so plotting inlier best-fit edges
            paint.Color = Color.Blue;
            // Null entries in ClosestEdges are skipped, so only points with an edge are drawn.
            if (ClosestEdges != null)
            {
                for (int i = 0; i < ClosestEdges.Count; i++)
                {
                    if (ClosestEdges[i] != null)
                    {
                        canvas.DrawRect(
                            (float)ClosestEdges[i].X,
                            (float)ClosestEdges[i].Y,
                            (float)ClosestEdges[i].X + 1,
                            (float)ClosestEdges[i].Y + 1, paint);
                    }
                }
            }

            // If model has been fitted, plot red square in top left corner of model
            if (_resFitted == EResultPMF.FITTED)
            {
                // A filled 20 x 20 red square from (10, 10) to (30, 30) marks a FITTED result.
                paint.Color = Color.Red;
                paint.SetStyle(Paint.Style.Fill);
                canvas.DrawRect(10, 10, 30, 30, paint);
            }

            return outImage;
        }

        private void PrintStatusToFile(string filepath, EResultPMF isPMFfit, string statusPath)
        {
            using (StreamWriter writer = File.AppendText(statusPath))
            {
                // Printing image filename first
                int isPMFfitNumber = (isPMFfit == EResultPMF.SUCCESS) ? 1 : 0;
                // Splits on '/', the path separator on Android.
                string[] parts = filepath.Split('/');
                string filename = parts[parts.Length - 1];
                writer.Write("./" + Directory.GetParent(filepath).Name + "/" + filename + " " + isPMFfitNumber);

            	// Printing inlier conditions
            	int nIn = InlierState.Count;
            	for (int j = 0; j < nIn; j++)
            	{
                     writer.Write(" " + InlierState[j]);
            	}
                writer.WriteLine();
            }
        }

        /// <summary>
        /// Writes OptimalH row-major on one line, each value followed by a space, to a
        /// ".homography" file named after the output image. This is the format ReadHomographyFile
        /// parses.
        /// </summary>
        private void PrintHomographyToFile(string filepath)
        {
            string outputHomographyPath = filepath.Remove(filepath.Length - 4) + ".homography";

            // Create a file to write to if it doesn't exist, otherwise rewrite
            File.WriteAllText(outputHomographyPath, String.Empty);

            // The file was truncated just before, so appending writes a fresh copy rather than
            // adding to an old one.
            using (StreamWriter writer = File.AppendText(outputHomographyPath))
            {
                // Printing homography
                for (int i = 0; i < OptimalH.RowDimension; i++)
                {
                    for (int j = 0; j < OptimalH.ColumnDimension; j++)
                    {
                        // Values use the invariant culture, matching ReadHomographyFile.
                        writer.Write(OptimalH[i, j].ToString(System.Globalization.CultureInfo.InvariantCulture) + " ");
                    }
                }
                writer.WriteLine();
            }
        }
    }
}
