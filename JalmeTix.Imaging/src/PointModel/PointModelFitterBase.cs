/*
 * Fits a point model to image edges and grades the fit. A homography (3x3 matrix) projects each
 * model point into the image, and the point is paired with a nearby edge pixel whose gradient
 * lines up with the model normal. The result is a fit, marginal fit or no fit, decided either by a
 * classifier or by an inlier count. Run handles one live image and RunDataset walks a folder of
 * images. Both call the abstract hooks in the same order: load image, track, distance transform,
 * Fit, then store state. Run hands the fitted homography back to the caller, while RunDataset
 * keeps it in _T as the start for the next image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalmeTix.Imaging.Algebra;
using JalmeTix.Imaging.Classifier;
using JalmeTix.Imaging.Geometry;
using JalmeTix.Imaging.ImageBasics;
using JalmeTix.Imaging.Logging;
using System.Diagnostics;

namespace JalmeTix.Imaging.PointModel
{
    /// <summary>
    /// Point model fit assessment (PMF) base class
    /// </summary>
    public abstract class PointModelFitterBase
    {
        private readonly Stopwatch _stopwatch;
        private readonly Stopwatch _stopwatchFit;
        protected ILogger _logger;

        protected EvrimexImageBase _image;
        protected int _threshL;
        protected int _threshH;
        /// <summary>
        /// Scale factor used by GetInitialTransform; set from the model and clamped by
        /// InitialHScaleFactor.
        /// </summary>
        private double _scaleHInit;
        /// <summary>
        /// Working homography carried from image to image by RunDataset.
        /// </summary>
        protected Matrix _T;
        /// <summary>
        /// Start homography that Run and RunDataset fall back to after a failed fit; rebuilt
        /// whenever the size or scale factor changes.
        /// </summary>
        protected Matrix _restartT;
        protected Matrix _previousT;
        protected ROI _roi;
        protected float _dMax;
        /// <summary>
        /// Squared inlier distance. It gates both CountInliers and the classifier-mode MSE check,
        /// and those errors are measured in model coordinates.
        /// </summary>
        private readonly float _dMaxSquared;
        protected int _minInliers;
        protected double _maxNormError;
        protected int _numPointsModel;
        /// <summary>
        /// Model point coordinates multiplied by _scaleModel: [0] holds the x values, [1] the y
        /// values.
        /// </summary>
        protected float[][] _dataPoints;
        protected float _scaleModel;
        /// <summary>
        /// Squared error of each model point that found a closest edge, rebuilt on every Fit; its
        /// count is the MSE denominator.
        /// </summary>
        private List<float> _curErrors;
        /// <summary>
        /// Distance map in row-major order with index y * Width + x; a zero marks a pixel that
        /// IsInlier will test.
        /// </summary>
        protected int[] _distMap;
        protected float[] _gradX;
        protected float[] _gradY;
        protected EModePMF _eModePMF;

        protected ClassifierBase _clf;
        protected Model _model;
        /// <summary>
        /// Holds one entry per model point, in model order, and the entry is null when no
        /// admissible edge was found. CalculateSquaredErrors relies on this index alignment.
        /// </summary>
        public List<Point2D> ClosestEdges { get; protected set; }
        protected float _maxProb;
        protected float _minProb;
        protected bool _trackerOn;

        protected EResultPMF _resFitted;
        protected float _errorChi2;
        protected int _maxLMIterations;

        private Size _size;
        private string _selectionResultsDataset;
        public Matrix OptimalH { get; private set; }
        /// <summary>
        /// Holds one entry per model point: 1 if either probe point passed IsInlier, otherwise 0.
        /// This vector is the classifier input.
        /// </summary>
        public List<float> InlierState { get; protected set; }

        public double InitialHScaleFactor
        {
            get => _scaleHInit;

            set
            {
                // Clamps the factor: zero or negative becomes 1.5, anything above 5 becomes 5.
                // Example: -2 gives 1.5, 7 gives 5, 3 stays 3.
                _scaleHInit = value <= 0 ? 1.5 :
                    value > 5 ? 5.0 : value;

                // Setting the factor throws away the current tracked transform and rebuilds both
                // start transforms.
                _T = GetInitialTransform(_size, _model);
                _restartT = _T.Copy();
            }
        }
        public Size Size
        {
            get => _size;

            set
            {
                _size = value;

                // Reallocates every per-pixel buffer to the new size, so the old distance map and
                // gradients are lost until the next GetDistanceTransform.
                _roi = new ROI(0, 0, _size.Width, _size.Height);
                _distMap = new int[_size.Width * _size.Height];
                _gradX = new float[_size.Width * _size.Height];
                _gradY = new float[_size.Width * _size.Height];

                _T = GetInitialTransform(_size, _model);
                _restartT = _T.Copy();

                // Called last so derived classes see the new buffers and transforms.
                ResetAcceleratedComponents();
            }
        }
        public float MeanSquaredError { get; private set; }
        public int NumInliers { get; private set; }

        protected abstract void UpdateHomography(Matrix H);
     
        protected abstract void SetAsPlatformImage(EvrimexImageBase image);

        protected abstract void Track(ref Matrix currentHomography);

        protected abstract void GetDistanceTransform();

        protected abstract void SetLastGrayImage(bool isToSet);

        protected abstract string[] SortDatasetImageFiles(string pathDataset);

        protected abstract void WrapToEvrimexImage(string imageFilename);

        protected abstract void ReadHomographyFile(string imageFilename);

        protected abstract void SaveOutputData(string imageFilename, EResultPMF pmfFit, string pathStatusFile,
            string outputImageFilename);

        protected abstract void SaveResultImage(bool hasResult, string outFilename);

        protected virtual void ResetAcceleratedComponents()
        {
        }


        /// <summary>
        /// Point model fit assessment (PMF) constructor for live mode.
        /// </summary>
        /// <param name="size">Image size.</param>
        /// <param name="dMax">Maximum distance between a model edge point and its closest image edge point for the pair to count as an inlier.</param>
        /// <param name="minInliers">Minimum number of closest pairs of points with distance less than 'dMax'.</param>
        /// <param name="maxNormError">Maximum angle between the normal of model edge point, and the direction of the image gradient at the corresponding closest image pixel. </param>
        /// <param name="prob">Classifier probability thresholds: [0] minimum, [1] maximum.</param>
        /// <param name="model">Point model.</param>
        /// <param name="clf">Classifier.</param>
        /// <param name="eModePMF">PMF mode: learn, classifier, or warped learn mode.</param>
        /// <param name="logger">Logger: can be file, console or other.</param>
        protected PointModelFitterBase(Size size, float dMax, int minInliers, double maxNormError, float[] prob, Model model, ClassifierBase clf, EModePMF eModePMF, ILogger logger)
        {
            _logger = logger;

            _stopwatch = new Stopwatch();
            _stopwatchFit = new Stopwatch();

            _size = size;
            _dMax = dMax;
            // Cached once, so a later change to the protected _dMax does not update this readonly
            // square.
            _dMaxSquared = _dMax*_dMax;
            _minInliers = minInliers;
            _maxNormError = maxNormError;
            _model = model;
            _clf = clf;
            _eModePMF = eModePMF;

            // prob[0] is the lower classifier threshold and prob[1] the upper one.
            _maxProb = prob[1];
            _minProb = prob[0];

            _numPointsModel = _model.PointCollection.Count;

            ClosestEdges = new List<Point2D>();
            _curErrors = new List<float>();
            InlierState = new List<float>();

            // Only _dataPoints gets this scale; DetermineEdges and CalculateSquaredErrors use the
            // raw model coordinates.
            _scaleModel = 0.01f; //scale points to avoid NaN values

            float[] dataX = new float[_numPointsModel];
            float[] dataY = new float[_numPointsModel];
            for (int i = 0; i < _numPointsModel; i++)
            {
                dataX[i] = _model.PointCollection[i].Point[0] * _scaleModel;
                dataY[i] = _model.PointCollection[i].Point[1] * _scaleModel;
            }
            _dataPoints = new[] {dataX, dataY};

            _roi = new ROI(0, 0, _size.Width, _size.Height);
            _threshL = 20;
            _threshH = 40;

            _distMap = new int[_roi.H * _roi.W];
            _gradX = new float[_roi.H * _roi.W];
            _gradY = new float[_roi.H * _roi.W];

            // Must be assigned before GetInitialTransform, which reads _scaleHInit.
            _scaleHInit = model.InitialHFactor;
            _T = GetInitialTransform(_size, _model);
            _restartT = _T.Copy();

            //LM params
            _errorChi2 = 1e-6f;
            _maxLMIterations = 100;

            //Tracker params
            _trackerOn = true;
        }

        /// <summary>
        /// Tests an image against the point model, starting from the given homography.
        /// </summary>
        /// <param name="image">Evrimex image to be tested against the point model.</param>
        /// <param name="currentHomography">Current homography; receives the fitted homography, or the restart homography when there is no fit.</param>
        /// <returns>The fit result.</returns>
        public EResultPMF Run(EvrimexImageBase image, ref Matrix currentHomography)
        {
            _stopwatch.Start();

            // Calls run in a fixed order: set image, track (which may change currentHomography),
            // build distance map and gradients, then fit. Fit reads the buffers the earlier steps
            // leave behind.
            SetAsPlatformImage(image);

            _stopwatch.Stop();
            if(_logger != null)
                _logger.Log(ToString(), "[Time SetAsPlatformImage = " + _stopwatch.Elapsed.TotalMilliseconds + "]");
            _stopwatch.Reset();

            _stopwatch.Start();

            Track(ref currentHomography);

            _stopwatch.Stop();
            if(_logger != null)
                _logger.Log(ToString(), "[Time Tracker = " + _stopwatch.Elapsed.TotalMilliseconds + "]");
            _stopwatch.Reset();

            _stopwatch.Start();

            GetDistanceTransform();

            _stopwatch.Stop();
            if(_logger != null)
                _logger.Log(ToString(), "[Time Canny+DistTransform = " + _stopwatch.Elapsed.TotalMilliseconds + "]");
            _stopwatch.Reset();

            Matrix okGrayT = null;
            float okMse = -1;
            int okNumInliers = 0;
            
            _stopwatch.Start();

            // The buffers are passed by ref to the same fields that Fit assigns them to, so Fit
            // works on the current buffers.
            _resFitted = Fit(ref currentHomography, ref _distMap, ref _gradX, ref _gradY);

            _stopwatch.Stop();
            if(_logger != null)
                _logger.Log(ToString(), "[Time Fit = " + _stopwatch.Elapsed.TotalMilliseconds + "]");
            _stopwatch.Reset();

            // A marginal fit also counts as success here, so its homography is kept and
            // EMarginalFit is returned.
            if (_resFitted != EResultPMF.ENoFit)
            {
                okGrayT = OptimalH;

                okNumInliers = NumInliers;
                okMse = MeanSquaredError;
            }

            _stopwatch.Start();

            if (okGrayT != null)
            {
                // OptimalH is the same object as currentHomography after Fit, so a copy is taken
                // to detach the returned matrix.
                currentHomography = okGrayT.Copy();
                SetLastGrayImage(true);
                if(_logger != null)
                    _logger.Log(ToString(), "Fit successful. Num Inliers = " + okNumInliers + " MeanSquaredError = " + okMse);
            }
            else
            {
                // On failure the caller gets a fresh copy of the start transform, and the stale
                // edge pairs are cleared.
                currentHomography = _restartT.Copy();
                ClosestEdges.Clear();
                SetLastGrayImage(false);
                if(_logger != null)
                    _logger.Log(ToString(), "Fit unsuccessful.");
                return EResultPMF.ENoFit;
            }

            _stopwatch.Stop();
            if(_logger != null)
                _logger.Log(ToString(), "[Time After Fit = " + _stopwatch.Elapsed.TotalMilliseconds + "]");
            _stopwatch.Reset();

            return _resFitted;
        }

        /// <summary>
        /// Point model fit assessment (PMF). Evaluates how well the point model, projected with the
        /// given transform, fits the edges of the current image.
        /// </summary>
        private EResultPMF Fit(ref Matrix curTransform, ref int[] distMap, ref float[] gradX, ref float[] gradY)
        {
            // These assignments leave the fields unchanged when called from Run or RunDataset,
            // because both pass the same fields.
            _distMap = distMap;
            _gradX = gradX;
            _gradY = gradY;

            _stopwatchFit.Start();

            // In warped learn mode the homography is not pushed to the derived class.
            if (_eModePMF != EModePMF.EWarpedLearnMode)
                UpdateHomography(curTransform);

            _stopwatchFit.Stop();
            if(_logger != null)
                _logger.Log(ToString(), "[Time Fit() UpdateHomography = " + _stopwatchFit.Elapsed.TotalMilliseconds + "]");
            _stopwatchFit.Reset();

            // Both lists must be empty so DetermineEdges can rebuild them with exactly one entry
            // per model point.
            ClosestEdges.Clear();
            InlierState.Clear();

            _stopwatchFit.Start();

            DetermineEdges(curTransform);

            _stopwatchFit.Stop();
            if(_logger != null)
                _logger.Log(ToString(), "[Time Fit() DetermineEdges() = " + _stopwatchFit.Elapsed.TotalMilliseconds + "]");
            _stopwatchFit.Reset();

            _stopwatchFit.Start();

            _curErrors.Clear();
            // Order matters: squared errors fill _curErrors, which CountInliers then reads.
            MeanSquaredError = CalculateSquaredErrors(curTransform);
            CountInliers();

            _stopwatchFit.Stop();
            if(_logger != null)
                _logger.Log(ToString(), "[Time Fit() CalculateSquaredErrors() = " + _stopwatchFit.Elapsed.TotalMilliseconds + "]");
            _stopwatchFit.Reset();

            // OptimalH is set even when the result below is ENoFit; callers only read it after a
            // non-ENoFit result.
            OptimalH = curTransform;

            //_eModePMF defines whether to use the classifier, or NumInliers.
            if (_eModePMF == EModePMF.EClassifierMode)
            {
                // Example: with dMax 2 the gate is 4, so an MSE of 4.5 ends the check before the
                // classifier runs.
                if (MeanSquaredError > _dMaxSquared)
                {
                    if (_logger != null)
                        _logger.Log(ToString(), "MSE above set threshold");
                    return EResultPMF.ENoFit;
                }

                _stopwatchFit.Start();

                float[] probArr = _clf.PredictProbability(InlierState.ToArray());
                // Index 1 of the classifier output is taken as the fit probability.
                float prob = probArr[1];

                _stopwatchFit.Stop();
                if(_logger != null)
                    _logger.Log(ToString(), "Probability = [" + probArr[0] + "," + probArr[1] + "]");
                if(_logger != null)
                    _logger.Log(ToString(), "[Time Fit() PredictProbability() = " + _stopwatchFit.Elapsed.TotalMilliseconds + "]");
                _stopwatchFit.Reset();

                // Example: with thresholds [0.3, 0.7], 0.8 gives a fit, 0.5 a marginal fit, and
                // 0.3 no fit because both bounds are exclusive for the marginal band.
                if (prob >= _maxProb)
                    return EResultPMF.EFit;
                if (prob > _minProb && prob < _maxProb)
                    return EResultPMF.EMarginalFit;

                return EResultPMF.ENoFit;
            }

            //numInliers mode
            if (NumInliers < _minInliers)
                return EResultPMF.ENoFit;

            return EResultPMF.EFit;
        }

        private void DetermineEdges(Matrix H)
        {
            // Used only to scale the normal offset; only the direction of the transformed normal
            // is used later.
            double delta = 1.0E-8;

            for (int i = 0; i < _numPointsModel; i++)
            {
                float x = _model.PointCollection[i].Point[0];
                float y = _model.PointCollection[i].Point[1];

                // Projective mapping of the model point by H: multiply by the matrix, then divide
                // by the third row.
                float xt = (float) ((x * H[0, 0] + y * H[0, 1] + H[0, 2]) / (x * H[2, 0] + y * H[2, 1] + H[2, 2]));
                float yt = (float)((x * H[1, 0] + y * H[1, 1] + H[1, 2]) / (x * H[2, 0] + y * H[2, 1] + H[2, 2]));

                int i1 = (int) Math.Round(xt);
                int j1 = (int) Math.Round(yt);

                Point2D origPoint = new Point2D(i1, j1);

                // Points that land outside the image get a null edge and a 0 state, which keeps
                // both lists aligned with the model.
                if (origPoint.IsPointInImage(_size))
                {
                    Point2DF normVec = new Point2DF(_model.PointCollection[i].Normal[0], _model.PointCollection[i].Normal[1]);

                    // Dividing the normal by this value moves the point along the unit normal by 1
                    // / delta model units, then the shifted point is projected too.
                    float normNorm = (float)((float)Math.Sqrt((normVec.X * normVec.X) + (normVec.Y * normVec.Y)) * delta);

                    Point2DF curPtInModel = new Point2DF(x + normVec.X / normNorm, y + normVec.Y / normNorm);

                    float xc = (float)((curPtInModel.X * H[0, 0] + curPtInModel.Y * H[0, 1] + H[0, 2]) / (curPtInModel.X * H[2, 0] + curPtInModel.Y * H[2, 1] + H[2, 2]));
                    float yc = (float)((curPtInModel.X * H[1, 0] + curPtInModel.Y * H[1, 1] + H[1, 2]) / (curPtInModel.X * H[2, 0] + curPtInModel.Y * H[2, 1] + H[2, 2]));

                    // Difference of the two projections gives the normal direction in image space;
                    // IsInlier normalises it, so its length does not matter.
                    Point2DF transformNorm = new Point2DF(xc - xt, yc - yt);

                    float transformOrientation = (float)Math.Atan2(transformNorm.Y, transformNorm.X);

                    // Distance map value at the projected pixel, used to set how far to probe
                    // along the normal.
                    int dirDist = _distMap[j1 * _size.Width + i1];

                    // Probes one point on each side at a third of that distance. Example: a value
                    // of 6 at angle 0 gives points xt + 2 and xt - 2; a value of 0 makes both
                    // probes the projected pixel.
                    Point2D pointPos = new Point2D((int)Math.Round(xt + dirDist / 3.0 * Math.Cos(transformOrientation)), (int)Math.Round(yt + dirDist / 3.0 * Math.Sin(transformOrientation)));
                    Point2D pointNeg = new Point2D((int)Math.Round(xt - dirDist / 3.0 * Math.Cos(transformOrientation)), (int)Math.Round(yt - dirDist / 3.0 * Math.Sin(transformOrientation)));

                    KeyValuePair<bool, float> isInlierPos = IsInlier(pointPos, transformNorm);
                    KeyValuePair<bool, float> isInlierNeg = IsInlier(pointNeg, transformNorm);

                    float dotProductElementPos;
                    float dotProductElementNeg;

                    // Either probe passing marks the model point as an inlier.
                    if (isInlierPos.Key || isInlierNeg.Key)
                    {
                        InlierState.Add(1);

                        if (isInlierPos.Key)
                        {
                            dotProductElementPos = isInlierPos.Value;

                            if (isInlierNeg.Key)
                            {
                                // If both probes pass, the one with the larger absolute cosine is
                                // kept, which is the better gradient alignment. A tie keeps the
                                // positive side.
                                dotProductElementNeg = isInlierNeg.Value;
                                //compare dot products to add admissible point
                                if (dotProductElementPos < dotProductElementNeg)
                                {
                                    //negative direction point is better for LM operation
                                    ClosestEdges.Add(pointNeg);
                                }
                                else
                                {
                                    //positive direction point is better for LM operation
                                    ClosestEdges.Add(pointPos);
                                }
                            }
                            else
                            {
                                //add pointPos, since its the only admissible
                                ClosestEdges.Add(pointPos);
                            }
                        }
                        else
                        {
                            if (isInlierNeg.Key)
                            {
                                //only pointNeg is admissible
                                ClosestEdges.Add(pointNeg);
                            }
                            else
                            {
                                ClosestEdges.Add(null);
                            }
                        }
                    }
                    else
                    {
                        ClosestEdges.Add(null);
                        InlierState.Add(0);
                    }
                }
                else
                {
                    ClosestEdges.Add(null);
                    InlierState.Add(0);
                }
            }
        }

        /// <summary>
        /// Maps each chosen edge pixel back to model space with the inverse of H and takes its
        /// squared distance to the model point. Returns the mean over points with an edge, or 0
        /// when there are none.
        /// </summary>
        private float CalculateSquaredErrors(Matrix H)
        {
            float sum = 0;
            float meanSquaredError;

            // Inverted once per call and shared by all points.
            Matrix invT = H.Inverse();
            double[] s = new double[3];

            for (int i = 0; i < _numPointsModel; i++)
            {
                if (ClosestEdges[i] != null)
                {
                    s[0] = ClosestEdges[i].X;
                    s[1] = ClosestEdges[i].Y;
                    s[2] = 1.0;

                    Matrix x1 = new Matrix(s, 3);

                    // Homogeneous back-projection; dividing by the third element gives model
                    // coordinates u and v.
                    Matrix x = invT * x1;

                    double u = x[0, 0] / x[2, 0];
                    double v = x[1, 0] / x[2, 0];

                    double dx = _model.PointCollection[i].Point[0] - u;
                    double dy = _model.PointCollection[i].Point[1] - v;

                    // Example: model point (10, 5) and back-projected edge at (11, 7) give 1 + 4 =
                    // 5.
                    double squaredError = dx * dx + dy * dy;

                    _curErrors.Add((float) squaredError);
                    sum += (float) squaredError;
                }
            }

            int curListLength = _curErrors.Count;

            if (curListLength > 0)
            {
                meanSquaredError = sum/curListLength;
            }
            else
            {
                meanSquaredError = 0;
            }

            return (meanSquaredError);
        }

        /// <summary>
        /// Returns whether the pixel passes, together with the absolute cosine between the normal
        /// and the image gradient. NaN is returned when the pixel is outside the image or its
        /// distance map value is non-zero.
        /// </summary>
        private KeyValuePair<bool, float> IsInlier(Point2D point, Point2DF norm)
        {
            if (point.IsPointInImage(_size))
            {
                bool isInlier;

                if (_distMap[point.Y * _size.Width + point.X] == 0)
                {
                    float gRowGray = _gradX[point.Y * _size.Width + point.X];
                    float gColGray = _gradY[point.Y * _size.Width + point.X];

                    // Cosine of the angle between the two vectors. A zero gradient makes this NaN,
                    // the comparison below is then false, and the point is rejected.
                    float dotResult = (norm.X * gRowGray + norm.Y * gColGray) /
                                (float)(Math.Sqrt(gRowGray * gRowGray + gColGray * gColGray) *
                                 Math.Sqrt(norm.X * norm.X + norm.Y * norm.Y));

                    // Absolute value accepts gradients pointing either way along the normal. The
                    // limit is an angle in radians: with 0.5 the cosine must be at least about
                    // 0.878.
                    if (Math.Abs(dotResult) >= Math.Cos(_maxNormError))
                    {
                        isInlier = true;
                    }
                    else
                    {
                        isInlier = false;
                    }

                    return new KeyValuePair<bool, float>(isInlier, Math.Abs(dotResult));
                }

                return new KeyValuePair<bool, float>(false, float.NaN);
            }

            return new KeyValuePair<bool, float>(false, float.NaN);
        }

        /// <summary>
        /// Counts only points that have an edge, because _curErrors holds only those.
        /// </summary>
        private void CountInliers()
        {
            NumInliers = 0;
            int curSquaredErrorsCount = _curErrors.Count;

            for (int i = 0; i < curSquaredErrorsCount; i++)
            {
                if (_curErrors[i] < _dMaxSquared)
                {
                    NumInliers++;
                }
            }
        }

        /// <summary>
        /// Builds a scale-and-translate transform, with no rotation, that centres the model's
        /// bounding box in the image. The box side that is larger relative to the image fills half
        /// of it, and that size is then multiplied by _scaleHInit.
        /// </summary>
        public Matrix GetInitialTransform(Size size, Model model)
        {
            Matrix matrixT = new Matrix(3, 3);

            float xModelMin = float.MaxValue;
            float xModelMax = float.MinValue;
            float yModelMin = float.MaxValue;
            float yModelMax = float.MinValue;
            for (int i = 0; i < model.PointCollection.Count; i++)
            {
                if (model.PointCollection[i].Point[0] <= xModelMin)
                {
                    xModelMin = model.PointCollection[i].Point[0];
                }
                if (model.PointCollection[i].Point[0] >= xModelMax)
                {
                    xModelMax = model.PointCollection[i].Point[0];
                }
                if (model.PointCollection[i].Point[1] <= yModelMin)
                {
                    yModelMin = model.PointCollection[i].Point[1];
                }
                if (model.PointCollection[i].Point[1] >= yModelMax)
                {
                    yModelMax = model.PointCollection[i].Point[1];
                }
            }

            double modelScale;

            // Example: a box 200 by 100 in a 640 by 480 image gives ratios 0.3125 and 0.208, so
            // the scale is 0.5 * 640 / 200 = 1.6.
            if (((xModelMax - xModelMin)/size.Width) >
                ((yModelMax - yModelMin)/size.Height))
            {
                modelScale = 0.5*size.Width/(xModelMax - xModelMin);
            }
            else
            {
                modelScale = 0.5*size.Height/(yModelMax - yModelMin);
            }

            // Moves the scaled box centre to the image centre. Example: x from 0 to 200, scale
            // 1.6, factor 1.5 gives 320 - 2.4 * 100 = 80, so x spans 80 to 560 around 320.
            double r13 = -modelScale*_scaleHInit*0.5*(xModelMax + xModelMin) + 0.5*size.Width;
            double r23 = -modelScale*_scaleHInit*0.5*(yModelMax + yModelMin) + 0.5*size.Height;

            matrixT[0, 0] = modelScale*_scaleHInit;
            matrixT[0, 1] = 0;
            matrixT[0, 2] = r13;

            matrixT[1, 0] = 0;
            matrixT[1, 1] = modelScale*_scaleHInit;
            matrixT[1, 2] = r23;

            matrixT[2, 0] = 0;
            matrixT[2, 1] = 0;
            matrixT[2, 2] = 1;

            return matrixT;
        }

        /// <summary>
        /// Processes every image file returned by SortDatasetImageFiles and returns one result per
        /// file at the file's own index. _T is carried between images, so each fit starts from the
        /// previous fitted transform, or from the start transform after a failure.
        /// </summary>
        public DatasetPMFResult[] RunDataset(string pathDataset, string pathResultDataset, string pathStatusFile)
        {
            _selectionResultsDataset = pathResultDataset;
            string[] datasetImageFiles = SortDatasetImageFiles(pathDataset);
            var datasetResults = new DatasetPMFResult[datasetImageFiles.Length];

            // Each dataset run starts from the start transform.
            _T = _restartT.Copy();
            SetLastGrayImage(false);

            //Process in descending order
            for (int i = datasetImageFiles.Length - 1; i >= 0; i--)
            {
                _stopwatch.Start();

                WrapToEvrimexImage(datasetImageFiles[i]);

                _stopwatch.Stop();
                if (_logger != null)
                    _logger.Log(ToString(), "[Time WrapToEvrimexImage = " + _stopwatch.Elapsed.TotalMilliseconds + "]");
                _stopwatch.Reset();

                _stopwatch.Start();

                if (_trackerOn)
                    Track(ref _T);

                _stopwatch.Stop();
                if (_logger != null)
                    _logger.Log(ToString(), "[Time Tracker = " + _stopwatch.Elapsed.TotalMilliseconds + "]");
                _stopwatch.Reset();

                _stopwatch.Start();

                GetDistanceTransform();

                _stopwatch.Stop();
                if (_logger != null)
                    _logger.Log(ToString(), "[Time Canny+DistTransform = " + _stopwatch.Elapsed.TotalMilliseconds + "]");
                _stopwatch.Reset();

                // Snapshot of the tracked transform, taken before any homography file is read or
                // any fit runs.
                _previousT = _T.Copy();

                // In warped learn mode the homography file is read after the snapshot and before
                // Fit.
                if (_eModePMF == EModePMF.EWarpedLearnMode)
                    ReadHomographyFile(datasetImageFiles[i]);

                Matrix okGrayT = null;
                float okMse = -1;
                int okNumInliers = 0;

                _stopwatch.Start();

                _resFitted = Fit(ref _T, ref _distMap, ref _gradX, ref _gradY);
                if (_resFitted != EResultPMF.ENoFit)
                {
                    okGrayT = OptimalH;

                    okNumInliers = NumInliers;
                    okMse = MeanSquaredError;
                }

                _stopwatch.Stop();
                if (_logger != null)
                    _logger.Log(ToString(), "[Time Fit = " + _stopwatch.Elapsed.TotalMilliseconds + "]");
                _stopwatch.Reset();

                // Takes the text after the last '/' and cuts it at the first '.'. Example:
                // "d/img01.v2.png" gives "img01". Backslash paths are not split.
                var inFname = datasetImageFiles[i].Split('/')[datasetImageFiles[i].Split('/').Length - 1].Split('.')[0];
                // The result folder is joined directly, with no separator added, so it must
                // already end with one.
                var outFname = _selectionResultsDataset + inFname + "-out.png";

                _stopwatch.Start();

                datasetResults[i] = new DatasetPMFResult{ ImageName = datasetImageFiles[i], ResultPMF = _resFitted };

                // Output data is saved for every image, whatever the result.
                SaveOutputData(datasetImageFiles[i], _resFitted, pathStatusFile, outFname);

                if (okGrayT != null)
                {
                    // Success, including a marginal fit, seeds the next image with this fit;
                    // failure below resets to the start transform.
                    _T = okGrayT.Copy();
                    SetLastGrayImage(true);

                    if (_logger != null)
                        _logger.Log(ToString(), "Fit successful. Num Inliers = " + okNumInliers + " MeanSquaredError = " + okMse);

                    SaveResultImage(true, outFname);
                }
                else
                {
                    _T = _restartT.Copy();
                    SetLastGrayImage(false);
                    if (_logger != null)
                        _logger.Log(ToString(), "Fit unsuccessful.");

                    SaveResultImage(false, outFname);
                }

                _stopwatch.Stop();
                if (_logger != null)
                    _logger.Log(ToString(), "[Time After Fit and saving data = " + _stopwatch.Elapsed.TotalMilliseconds + "]");
                _stopwatch.Reset();

            }

            return datasetResults;
        }
    }
}
