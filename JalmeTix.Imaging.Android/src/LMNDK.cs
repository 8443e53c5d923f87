using System;
using System.Runtime.InteropServices;
using Android.Runtime;
using JalmeTix.Imaging.Algebra;
using JalmeTix.Imaging.CoreException;
using JalmeTix.Imaging.ImageBasics;
using JalmeTix.Imaging.LMAlgorithm;
using JalmeTix.Imaging.PointModel;

namespace JalmeTix.Imaging.Android
{
    /// <summary>
    /// The native LM library of the Java class LMNDK, computed in managed code: homography
    /// refinement on a distance map, baseline and Gaussian fits, and profile alignment.
    /// </summary>
    // Metadata.xml XPath class reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']"
    [global::Android.Runtime.Register("com/jalmetix/lmndk/LMNDK", DoNotGenerateAcw=true)]
    public class LMNDKOp : global::Java.Lang.Object
    {
        // Iteration caps: the homography one is PointModelFitterBase's _maxLMIterations.
        private const int MaxHomographyIterations = 100;
        /// <summary>
        /// Cap for FitGaussian's CurveFitter.
        /// </summary>
        private const int MaxCurveIterations = 200;

        // Homography problem set by Initiate.
        private int _numParam;
        private float[][] _dataPoints;
        private int _width;
        private int _height;
        private double _deltaChi2;
        private int[] _distMap;

        // Shift found by the last AlignProfile.
        private double _alignDx;

        // Metadata.xml XPath constructor reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/constructor[@name='LMNDK' and count(parameter)=0]"
        [global::Android.Runtime.Register(".ctor", "()V", "")]
        public LMNDKOp() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
        }

        /// <summary>
        /// Keeps the model points (dataPtsBuffer: dataOffset x values, then as many y values) and
        /// the distance-map size for the next Iterate calls.
        /// </summary>
        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='initiateLM' and count(parameter)=6 and parameter[1][@type='int'] and parameter[2][@type='java.nio.DoubleBuffer'] and parameter[3][@type='int'] and parameter[4][@type='int'] and parameter[5][@type='int'] and parameter[6][@type='double']]"
        public void Initiate(int numParam, global::Java.Nio.DoubleBuffer dataPtsBuffer, int dataOffset, int width, int height, double argChi2)
        {
            // HuberFunction projects with the 8 free homography entries, h22 = 1.
            if (numParam != 8)
                throw new ArgumentException("Only the 8-parameter homography is supported.");

            // dataOffset is the point count. The buffer must hold 2 * dataOffset doubles, and the
            // values are narrowed to float.
            var pts = new double[2 * dataOffset];
            Marshal.Copy(NioBuffers.Address(dataPtsBuffer, pts.Length), pts, 0, pts.Length);
            var xs = new float[dataOffset];
            var ys = new float[dataOffset];
            for (int i = 0; i < dataOffset; i++)
            {
                xs[i] = (float)pts[i];
                ys[i] = (float)pts[dataOffset + i];
            }

            _numParam = numParam;
            _dataPoints = new[] { xs, ys };
            _width = width;
            _height = height;
            _deltaChi2 = argChi2;
            // The map array is kept while the size is unchanged. Its contents are replaced on
            // every Iterate.
            if (_distMap == null || _distMap.Length != width * height)
                _distMap = new int[width * height];
        }

        /// <summary>
        /// Refines the homography in parametersBuffer in place with 011's LevenbergMarquardt and
        /// HuberFunction over the width x height distance map; a singular step leaves it unchanged.
        /// </summary>
        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='iterateLM' and count(parameter)=2 and parameter[1][@type='java.nio.IntBuffer'] and parameter[2][@type='java.nio.DoubleBuffer']]"
        public void Iterate(global::Java.Nio.IntBuffer distMapBuffer, global::Java.Nio.DoubleBuffer parametersBuffer)
        {
            if (_dataPoints == null)
                throw new InvalidOperationException("Initiate must be called before Iterate.");

            // distMapBuffer must hold at least width * height ints. It is copied afresh on each
            // call, so the Java side may change it between calls.
            Marshal.Copy(NioBuffers.Address(distMapBuffer, _distMap.Length), _distMap, 0, _distMap.Length);
            IntPtr pPtr = NioBuffers.Address(parametersBuffer, _numParam);
            var p = new double[_numParam];
            Marshal.Copy(pPtr, p, 0, _numParam);

            // LM updates its array in place, so it works on a copy that is kept only when whole.
            var refined = (double[])p.Clone();
            try
            {
                // The chi-square delta is narrowed to float here.
                var lm = new LevenbergMarquardt(new HuberFunction(new Size(_width, _height)), refined, _dataPoints, _distMap, (float)_deltaChi2, MaxHomographyIterations);
                lm.Iterate();
            }
            catch (EvrimexCoreException)
            {
                // Iterate returns nothing, so the caller sees only an unchanged buffer and no
                // error.
                return;
            }

            // A single NaN or infinite entry discards all eight values.
            foreach (double v in refined)
            {
                if (double.IsNaN(v) || double.IsInfinity(v))
                    return;
            }
            Marshal.Copy(refined, 0, pPtr, _numParam);
        }

        // The MFA methods (multi-profile model fit) have no caller and their computation is not
        // known, so they are not implemented.
        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='MFAinitiateLM' and count(parameter)=7 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='java.nio.FloatBuffer'] and parameter[4][@type='java.nio.DoubleBuffer'] and parameter[5][@type='int'] and parameter[6][@type='int'] and parameter[7][@type='int']]"
        public void MFAInitiate(int nProfile, int nParams, global::Java.Nio.FloatBuffer maskBuffer, global::Java.Nio.DoubleBuffer weights, int rowProfModel, int colProfModel, int mode)
        {
            throw new NotSupportedException("LMNDK MFAinitiateLM is not available.");
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='MFAsetValues' and count(parameter)=1 and parameter[1][@type='java.nio.FloatBuffer']]"
        public void MFASetValues(global::Java.Nio.FloatBuffer modelValues)
        {
            throw new NotSupportedException("LMNDK MFAsetValues is not available.");
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='MFAsetProfiles' and count(parameter)=1 and parameter[1][@type='java.nio.FloatBuffer']]"
        public void MFASetProfiles(global::Java.Nio.FloatBuffer modelProfiles)
        {
            throw new NotSupportedException("LMNDK MFAsetProfiles is not available.");
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='MFAsetVariances' and count(parameter)=1 and parameter[1][@type='java.nio.FloatBuffer']]"
        public void MFASetVariances(global::Java.Nio.FloatBuffer modelVariances)
        {
            throw new NotSupportedException("LMNDK MFAsetVariances is not available.");
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='MFAsetLinearModeFitData' and count(parameter)=2 and parameter[1][@type='java.nio.DoubleBuffer'] and parameter[2][@type='java.nio.DoubleBuffer']]"
        public void MFASetLinearModeFitData(global::Java.Nio.DoubleBuffer fit0, global::Java.Nio.DoubleBuffer fit1)
        {
            throw new NotSupportedException("LMNDK MFAsetLinearModeFitData is not available.");
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='MFAiterateLM' and count(parameter)=2 and parameter[1][@type='java.nio.FloatBuffer'] and parameter[2][@type='java.nio.DoubleBuffer']]"
        public bool MFAIterate(global::Java.Nio.FloatBuffer profileBuffer, global::Java.Nio.DoubleBuffer parametersBuffer)
        {
            throw new NotSupportedException("LMNDK MFAiterateLM is not available.");
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='MFAinterpolateProfile' and count(parameter)=3 and parameter[1][@type='java.nio.DoubleBuffer'] and parameter[2][@type='java.nio.DoubleBuffer'] and parameter[3][@type='java.nio.DoubleBuffer']]"
        public void MFAInterpolateProfile(global::Java.Nio.DoubleBuffer paramsBuffer, global::Java.Nio.DoubleBuffer fitProfileBuffer, global::Java.Nio.DoubleBuffer fitErrorBuffer)
        {
            throw new NotSupportedException("LMNDK MFAinterpolateProfile is not available.");
        }

        /// <summary>
        /// Finds the shift d for which profile(i + d) best matches reference(i): normalised cross
        /// correlation over whole-sample shifts within size/4 of dx, then a parabola through the
        /// peak and its neighbours. Writes profile(i + d) (linear interpolation, end values held)
        /// into alignedBuffer and keeps d for GetAlignProfileDeltaX.
        /// </summary>
        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='alignprofile' and count(parameter)=5 and parameter[1][@type='java.nio.DoubleBuffer'] and parameter[2][@type='java.nio.DoubleBuffer'] and parameter[3][@type='java.nio.DoubleBuffer'] and parameter[4][@type='int'] and parameter[5][@type='double']]"
        public bool AlignProfile(global::Java.Nio.DoubleBuffer profileBuffer, global::Java.Nio.DoubleBuffer referenceBuffer, global::Java.Nio.DoubleBuffer alignedBuffer, int size, double dx)
        {
            if (size < 3)
                return false;

            var profile = new double[size];
            var reference = new double[size];
            Marshal.Copy(NioBuffers.Address(profileBuffer, size), profile, 0, size);
            Marshal.Copy(NioBuffers.Address(referenceBuffer, size), reference, 0, size);
            IntPtr alignedPtr = NioBuffers.Address(alignedBuffer, size);

            var shifted = new double[size];
            // Example: size 40 gives window 10, testing shifts round(dx) - 10 to round(dx) + 10.
            // Shifts past an end compare a held, flat copy, which gives NaN.
            int window = Math.Max(2, size / 4);
            // Math.Round rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
            int start = (int)Math.Round(dx);
            int bestShift = 0;
            double best = double.NegativeInfinity;
            for (int s = start - window; s <= start + window; s++)
            {
                // NaN (a flat signal) never wins.
                double c = Correlation(profile, reference, s, shifted);
                if (c > best)
                {
                    best = c;
                    bestShift = s;
                }
            }
            // Every shift gave NaN, so the aligned buffer and _alignDx are left as they were.
            if (double.IsNegativeInfinity(best))
                return false;

            double shift = bestShift;
            // The neighbours may fall outside the window. If either is NaN, the curvature is NaN,
            // the test below fails and the whole-sample shift stands.
            double cm = Correlation(profile, reference, bestShift - 1, shifted);
            double cp = Correlation(profile, reference, bestShift + 1, shifted);
            double curvature = cm - 2 * best + cp;
            // Only a peak (negative curvature) is refined. Example: cm 0.8, best 0.9, cp 0.86 give
            // curvature -0.14 and an offset of 0.5 * -0.06 / -0.14 = +0.21.
            if (curvature < 0)
                shift += Math.Clamp(0.5 * (cm - cp) / curvature, -0.5, 0.5);

            // shifted still holds the last Correlation call's shift, so it is rebuilt for the
            // final one.
            Shift(profile, shift, shifted);
            Marshal.Copy(shifted, 0, alignedPtr, size);
            // Set only on success. After a false return, GetAlignProfileDeltaX still gives the
            // earlier shift, or 0 before any success.
            _alignDx = shift;
            return true;
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='getdx' and count(parameter)=0]"
        public double GetAlignProfileDeltaX()
        {
            return _alignDx;
        }

        /// <summary>
        /// Fits y(i) = A*exp(-(i-mu)^2/(2*sigma)^2) [+ c], i = 0..signalSize-1, by LM from the
        /// parameters [A, mu, sigma(, c)] in paramsBuffer, and writes the result back (sigma made
        /// positive). True when the fit converged.
        /// </summary>
        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='fitGaussian' and count(parameter)=5 and parameter[1][@type='java.nio.DoubleBuffer'] and parameter[2][@type='int'] and parameter[3][@type='java.nio.DoubleBuffer'] and parameter[4][@type='int'] and parameter[5][@type='boolean']]"
        public bool FitGaussian(global::Java.Nio.DoubleBuffer signalBuffer, int signalSize, global::Java.Nio.DoubleBuffer paramsBuffer, int paramsSize, bool offset)
        {
            // On a bad size, false is returned and paramsBuffer is not touched.
            if (paramsSize != (offset ? 4 : 3) || signalSize < paramsSize)
                return false;

            var y = new double[signalSize];
            var x = new double[signalSize];
            Marshal.Copy(NioBuffers.Address(signalBuffer, signalSize), y, 0, signalSize);
            // x is the sample index, so mu and sigma come out in samples.
            for (int i = 0; i < signalSize; i++)
                x[i] = i;
            IntPtr pPtr = NioBuffers.Address(paramsBuffer, paramsSize);
            var a = new double[paramsSize];
            Marshal.Copy(pPtr, a, 0, paramsSize);

            // The parameters are written back even when the fit did not converge, as the last step
            // that lowered chi2.
            bool converged = CurveFitter.Fit(new GaussianFunction(offset), x, y, a, MaxCurveIterations);
            // sigma enters only squared, so its sign does not change the curve.
            a[2] = Math.Abs(a[2]);
            Marshal.Copy(a, 0, pPtr, paramsSize);
            return converged;
        }

        /// <summary>
        /// Least-squares polynomial of degree order through (dataX, dataY), written to resFitParams
        /// highest power first, as PolynomialFunction reads it. The fit is linear, so the initial
        /// guess in parameters is not needed. False when the points cannot fix the polynomial.
        /// </summary>
        // Metadata.xml XPath method reference: path="/api/package[@name='com.jalmetix.lmndk']/class[@name='LMNDK']/method[@name='fitBaseline' and count(parameter)=6 and parameter[1][@type='java.nio.DoubleBuffer'] and parameter[2][@type='java.nio.DoubleBuffer'] and parameter[3][@type='java.nio.DoubleBuffer'] and parameter[4][@type='java.nio.DoubleBuffer'] and parameter[5][@type='int'] and parameter[6][@type='int']]"
        public bool FitBaseline(global::Java.Nio.DoubleBuffer parameters, global::Java.Nio.DoubleBuffer dataX, global::Java.Nio.DoubleBuffer dataY, global::Java.Nio.DoubleBuffer resFitParams, int nData, int order)
        {
            // order 0 fits a constant. Fewer points than coefficients returns false with nothing
            // written.
            int nCoef = order + 1;
            if (order < 0 || nData < nCoef)
                return false;

            var x = new double[nData];
            var y = new double[nData];
            Marshal.Copy(NioBuffers.Address(dataX, nData), x, 0, nData);
            Marshal.Copy(NioBuffers.Address(dataY, nData), y, 0, nData);
            IntPtr resPtr = NioBuffers.Address(resFitParams, nCoef);

            // x is scaled to [-1, 1] to keep the powers well conditioned.
            double scale = 0;
            foreach (double v in x)
                scale = Math.Max(scale, Math.Abs(v));
            // All x equal to 0 would divide by zero, so the scale stays 1.
            if (scale == 0)
                scale = 1;

            var A = new Matrix(nData, nCoef);
            var b = new Matrix(nData, 1);
            for (int i = 0; i < nData; i++)
            {
                double t = x[i] / scale;
                double pow = 1;
                // Columns run from t^order down to t^0, matching the highest-power-first output.
                for (int j = nCoef - 1; j >= 0; j--)
                {
                    A[i, j] = pow;
                    pow *= t;
                }
                b[i, 0] = y[i];
            }

            Matrix c;
            try
            {
                c = A.Solve(b);
            }
            catch (EvrimexCoreException)
            {
                return false;
            }

            var coef = new double[nCoef];
            for (int j = 0; j < nCoef; j++)
            {
                // The coefficient of x^k is the fitted one divided by scale^k. Example: order 1,
                // scale 10, 2t + 3 becomes 0.2x + 3.
                coef[j] = c[j, 0] / Math.Pow(scale, nCoef - 1 - j);
                // Any non-finite coefficient rejects the whole fit, and nothing is written.
                if (double.IsNaN(coef[j]) || double.IsInfinity(coef[j]))
                    return false;
            }
            Marshal.Copy(coef, 0, resPtr, nCoef);
            return true;
        }

        /// <summary>
        /// Normalised cross correlation of profile(i + shift) with reference; NaN when either is flat.
        /// </summary>
        private static double Correlation(double[] profile, double[] reference, double shift, double[] shifted)
        {
            // shifted is scratch space overwritten on every call. The means include the held end
            // values.
            Shift(profile, shift, shifted);
            int n = profile.Length;
            double ms = 0, mr = 0;
            for (int i = 0; i < n; i++)
            {
                ms += shifted[i];
                mr += reference[i];
            }
            ms /= n;
            mr /= n;

            double sr = 0, ss = 0, rr = 0;
            for (int i = 0; i < n; i++)
            {
                double ds = shifted[i] - ms;
                double dr = reference[i] - mr;
                sr += ds * dr;
                ss += ds * ds;
                rr += dr * dr;
            }
            return ss > 0 && rr > 0 ? sr / Math.Sqrt(ss * rr) : double.NaN;
        }

        /// <summary>
        /// result[i] = source(i + shift), linearly interpolated, end values held beyond the ends.
        /// </summary>
        private static void Shift(double[] source, double shift, double[] result)
        {
            int n = source.Length;
            for (int i = 0; i < n; i++)
            {
                // Example: n = 5, shift 1.25. i = 1 gives 0.75 * s[2] + 0.25 * s[3], and i = 4
                // gives s[4].
                double t = i + shift;
                if (t <= 0)
                {
                    result[i] = source[0];
                }
                else if (t >= n - 1)
                {
                    result[i] = source[n - 1];
                }
                else
                {
                    int k = (int)t;
                    double f = t - k;
                    result[i] = source[k] * (1 - f) + source[k + 1] * f;
                }
            }
        }

        /// <summary>
        /// A*exp(-(x-mu)^2/(2*sigma)^2) [+ c] with a = [A, mu, sigma(, c)]; numeric derivatives.
        /// </summary>
        private sealed class GaussianFunction : LMFunction
        {
            private readonly bool _offset;

            public GaussianFunction(bool offset)
            {
                _offset = offset;
            }

            public override double GetY(double x, double[] a)
            {
                double d = x - a[1];
                double w = 2 * a[2];
                return a[0] * Math.Exp(-d * d / (w * w)) + (_offset ? a[3] : 0);
            }
        }

        /// <summary>
        /// Levenberg-Marquardt least squares of an ILMFunction to (x, y) samples, with Marquardt's
        /// diagonal damping; the parameters are updated in place.
        /// </summary>
        private static class CurveFitter
        {
            /// <summary>
            /// True when chi2 stopped falling (relative change below 1e-10, or no damped step
            /// lowers it); false on the iteration cap or a non-finite chi2.
            /// </summary>
            public static bool Fit(ILMFunction f, double[] x, double[] y, double[] a, int maxIterations)
            {
                int p = a.Length;
                double chi2 = Chi2(f, x, y, a);
                // A non-finite starting chi2 returns false with a unchanged.
                if (double.IsNaN(chi2) || double.IsInfinity(chi2))
                    return false;

                // lambda drops tenfold after each accepted step, down to 1e-12, and rises tenfold
                // after each rejected one.
                double lambda = 1e-3;
                var g = new double[p];
                var trial = new double[p];
                for (int iter = 0; iter < maxIterations; iter++)
                {
                    // Normal equations J'J d = J'r at the current parameters.
                    var jtj = new Matrix(p, p);
                    var jtr = new Matrix(p, 1);
                    for (int i = 0; i < x.Length; i++)
                    {
                        double r = y[i] - f.GetY(x[i], a);
                        for (int k = 0; k < p; k++)
                            g[k] = f.GetPartialDerivative(x[i], a, k);
                        for (int k = 0; k < p; k++)
                        {
                            jtr[k, 0] += g[k] * r;
                            for (int l = 0; l < p; l++)
                                jtj[k, l] += g[k] * g[l];
                        }
                    }

                    // Raises the damping until a step lowers chi2.
                    while (true)
                    {
                        var m = jtj.Copy();
                        // Marquardt scaling by the diagonal. A zero diagonal entry is damped with
                        // 1 instead, so a parameter without gradient still gets a non-zero pivot.
                        for (int k = 0; k < p; k++)
                            m[k, k] += lambda * (jtj[k, k] > 0 ? jtj[k, k] : 1);

                        // If Solve throws, trialChi2 stays NaN. NaN < chi2 is false, so the
                        // attempt counts as a rejected step.
                        double trialChi2 = double.NaN;
                        try
                        {
                            Matrix d = m.Solve(jtr);
                            for (int k = 0; k < p; k++)
                                trial[k] = a[k] + d[k, 0];
                            trialChi2 = Chi2(f, x, y, trial);
                        }
                        catch (EvrimexCoreException)
                        {
                        }

                        if (trialChi2 < chi2)
                        {
                            // With a starting chi2 of 0, no step can be lower, so the fit ends
                            // through the 1e12 damping cap and reports true.
                            bool done = chi2 - trialChi2 <= 1e-10 * chi2;
                            Array.Copy(trial, a, p);
                            chi2 = trialChi2;
                            lambda = Math.Max(lambda / 10, 1e-12);
                            if (done)
                                return true;
                            break;
                        }

                        // Past 1e12, no damped step helps, and the current a is treated as
                        // converged.
                        lambda *= 10;
                        if (lambda > 1e12)
                            return true;
                    }
                }
                // The iteration cap was reached while chi2 was still falling. a holds the last
                // accepted step.
                return false;
            }

            private static double Chi2(ILMFunction f, double[] x, double[] y, double[] a)
            {
                double sum = 0;
                for (int i = 0; i < x.Length; i++)
                {
                    double r = y[i] - f.GetY(x[i], a);
                    sum += r * r;
                }
                return sum;
            }
        }
    }
}
