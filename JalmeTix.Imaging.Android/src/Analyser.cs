/*
 * Fits polynomial baselines, aligns profiles to a reference and re-centres a control-line peak.
 * The fitting and alignment are done by the _lmNDK object; this class prepares its inputs and
 * reads back its outputs. Each fitting or alignment step converts values to double, copies them
 * into direct native-order buffers, calls _lmNDK, and copies the results back, all inside _lock.
 * AlignProfileMultiscale runs AlignProfile on Gaussian-smoothed copies, carrying the shift from
 * one scale to the next. ControlLineProfileCorrection slides windows over the inverted profile,
 * fits each with FitGaussian, and shifts the profile so the chosen peak sits at the configured
 * position.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Emgu.CV;
using JalmeTix.Imaging.Analysis;
using JalmeTix.Imaging.CoreException;
using JalmeTix.Imaging.PointModel;
using JalmeTix.Imaging.LMAlgorithm;
using Java.Nio;

namespace JalmeTix.Imaging.Android
{
    public class Analyser : AnalyserBase
    {
        /// <summary>
        /// One wrapper instance shared by every method; all calls into it happen while _lock is
        /// held.
        /// </summary>
        private LMNDKOp _lmNDK;
        /// <summary>
        /// Buffers are reassigned on each AlignProfile call and are only meaningful while _lock is
        /// held.
        /// </summary>
        private DoubleBuffer _profileBuffer;
        private DoubleBuffer _referenceBuffer;
        private DoubleBuffer _alignedBuffer;
        private DoubleBuffer _signalBuffer;
        /// <summary>
        /// Signal and parameter buffers are reassigned on each FitGaussian call.
        /// </summary>
        private DoubleBuffer _paramsBuffer;

        /// <summary>
        /// Serialises use of _lmNDK and the buffer fields. Lock is reentrant, so
        /// AlignProfileMultiscale can hold it while AlignProfile takes it again.
        /// </summary>
        private object _lock = new object();

        public Analyser() : base() 
        {
            _lmNDK = new LMNDKOp();
       
        }

        /// <summary>
        /// Collects the points inside baselineRegions, fits a polynomial of degree baselineOrder to
        /// them, evaluates it at every profile index and reports the mean squared error over the
        /// collected points only.
        /// </summary>
        public override BaselineFitResult GetBaseline(float[] profile, List<int[]> baselineRegions, int baselineOrder)
        {

            int nRegions = baselineRegions.Count;

            List<double> xBaseline = new List<double>();
            List<double> baselineProfile = new List<double>();

            
            for (int i = 0; i < nRegions; i++)
            {
                // Regions are half-open: {10, 15} adds indices 10 to 14 and their profile values,
                // five points.
                for (int j = baselineRegions[i][0]; j < baselineRegions[i][1]; j++)
                {
                    xBaseline.Add(j);
                    baselineProfile.Add(profile[j]);
                }
            }

            //do the fitting
            double[] base_x = xBaseline.ToArray();
            double[] base_y = baselineProfile.ToArray();

            // A degree-2 fit needs three coefficients, each started at 1.
            double[] polyInitialGuess = new double[baselineOrder + 1];
            double[] polyResult = new double[baselineOrder + 1];
            for (int i = 0; i < polyInitialGuess.Length; i++)
            {
                polyInitialGuess[i] = 1;
            }

            int pnt = polyInitialGuess.Length;
            int indep = base_x.Length;
            int dep = base_y.Length;
            lock (_lock)
            {
                // Eight bytes per double, in native byte order, so the addresses taken below can
                // be filled with Marshal.Copy.
                DoubleBuffer gBuf = ByteBuffer.AllocateDirect(pnt * 8).Order(ByteOrder.NativeOrder()).AsDoubleBuffer();
                DoubleBuffer xBuf = ByteBuffer.AllocateDirect(indep * 8).Order(ByteOrder.NativeOrder()).AsDoubleBuffer();
                DoubleBuffer yBuf = ByteBuffer.AllocateDirect(dep * 8).Order(ByteOrder.NativeOrder()).AsDoubleBuffer();
                DoubleBuffer polyOut = ByteBuffer.AllocateDirect(pnt * 8).Order(ByteOrder.NativeOrder()).AsDoubleBuffer();

                if (!(gBuf.IsDirect && xBuf.IsDirect && yBuf.IsDirect && polyOut.IsDirect))
                {
                    throw new ArgumentException("LM NIO Buffer is not direct!");
                }

                IntPtr gBufPtr = gBuf.GetDirectBufferAddress();
                Marshal.Copy(polyInitialGuess, 0, gBufPtr, pnt);

                IntPtr xBufPtr = xBuf.GetDirectBufferAddress();
                Marshal.Copy(base_x, 0, xBufPtr, indep);

                IntPtr yBufPtr = yBuf.GetDirectBufferAddress();
                Marshal.Copy(base_y, 0, yBufPtr, dep);

                // Passes the point count and polynomial order; fitted coefficients are written
                // into polyOut, read back before the lock is released.
                _lmNDK.FitBaseline(gBuf, xBuf, yBuf, polyOut, indep, baselineOrder);

                Marshal.Copy(polyOut.GetDirectBufferAddress(), polyResult, 0, pnt);
            }

            int n = profile.Length;
            float[] baseline = new float[n];

            PolynomialFunction polyFit = new PolynomialFunction(polyResult);
            // The baseline is evaluated at every profile index, including points outside the
            // baseline regions.
            for (int i = 0; i < n; i++)
            {
                baseline[i] = (float)(polyFit.GetY(i, polyResult));
            }


            //calc pointwise residuals
            double[] baseline_resid = new double[dep];

            //MSE (mean squared error)
            double sum = 0;
            // Residuals are taken only at the sampled baseline points, in the order they were
            // collected.
            for (int i = 0; i < dep; i++)
            {
                baseline_resid[i] = base_y[i] - polyFit.GetY(base_x[i], polyResult);
                sum += baseline_resid[i] * baseline_resid[i];
            }

            // With no baseline points dep is zero, and this float division yields NaN.
            float mse = (float)sum / dep;

            return new BaselineFitResult()
            {
                Baseline = baseline,
                MSE = mse
            };

        }


        /// <summary>
        /// Copies both profiles to double, scales the reference to unit sum, and has _lmNDK align
        /// the profile to it using dx. Returns the input array itself when n is 1 or the native
        /// call reports failure.
        /// </summary>
        public override float[] AlignProfile(float[] profile, float[] reference, float dx = 1f)
        {

            int n = profile.Length;
            int n2 = reference.Length;

            if (n != n2)
            {
                throw new EvrimexCoreException("Different lenght profiles for alignment");
            }

            if (n == 1)
            {
                return profile;
            }
            
            double[] profile_pre = new double[n]; //make sure it is double. float does not seem to work
            double[] reference_pre = new double[n];
            double sum = 0;

            for (int i = 0; i < n; i++)
            {
                profile_pre[i] = profile[i] ;
                reference_pre[i] = reference[i];
                // The sum is taken from the raw reference values before they are scaled.
                sum += reference[i];
            }

            for (int i = 0; i < n; i++)
            {
                // Only the reference is normalised; profile values stay in their original units.
                reference_pre[i] = reference_pre[i] / sum;
            }

            var aligned = new double[n];


            // These buffers are fields and are reallocated on every call under _lock, so
            // concurrent calls on one instance take turns using them.
            lock (_lock)
            {
            _profileBuffer = ByteBuffer.AllocateDirect(n * 8).Order(ByteOrder.NativeOrder()).AsDoubleBuffer();
            _referenceBuffer = ByteBuffer.AllocateDirect(n * 8).Order(ByteOrder.NativeOrder()).AsDoubleBuffer();
            _alignedBuffer = ByteBuffer.AllocateDirect(n * 8).Order(ByteOrder.NativeOrder()).AsDoubleBuffer();


            if (!(_profileBuffer.IsDirect && _referenceBuffer.IsDirect && _alignedBuffer.IsDirect))
            {
                throw new ArgumentException("LM NIO Buffer is not direct!");
            }

            IntPtr _profileBufferPtr = _profileBuffer.GetDirectBufferAddress();
            Marshal.Copy(profile_pre, 0, _profileBufferPtr, n);

            IntPtr _referenceBufferPtr = _referenceBuffer.GetDirectBufferAddress();
            Marshal.Copy(reference_pre, 0, _referenceBufferPtr, n);

            IntPtr _alignedBufferPtr = _alignedBuffer.GetDirectBufferAddress();
            // Fills the output buffer with zeros before the native call writes into it.
            Marshal.Copy(aligned, 0, _alignedBufferPtr, n);


            //run alignment
            bool result = _lmNDK.AlignProfile(_profileBuffer, _referenceBuffer, _alignedBuffer, n, dx);
            // Returning here releases _lock via the lock statement and hands back the caller's own
            // array.
            if (!result)
            {
                return profile;
            }

            // The result is read back before the lock is released, since the buffer fields may be
            // replaced by the next caller.
            Marshal.Copy(_alignedBufferPtr, aligned, 0, n);
            }

            float[] alignedFloat = new float[n];

            for (int i = 0; i < n; i++)
            {
                alignedFloat[i] = (float)aligned[i];
            }

            return alignedFloat;
            
        }


        /// <summary>
        /// Falls back to a single call with the default dx when scales is null or empty. Otherwise
        /// each scale smooths both profiles and aligns them, starting from a shift of 0. The final
        /// alignment on the unsmoothed profiles uses the last shift.
        /// </summary>
        public override float[] AlignProfileMultiscale(float[] profile, float[] reference, float[] scales)
        {
            if (scales == null)
            {
                System.Console.WriteLine("Null scales array provided; performing single scale alignment instead");
                return AlignProfile(profile, reference);
            }

            int nScales = scales.Length;
            if (nScales == 0)
            {
                System.Console.WriteLine("Empty scales array provided; performing single scale alignment instead");
                return AlignProfile(profile, reference);
            }

            // The shift found at one scale is passed as dx to the next, and the last one is used
            // for the unsmoothed alignment.
            float deltaX = 0;
            // Kernel size is odd and about eight sigma wide: scale 1.5 gives 2*(int)6.5+1 = 13.
            for (int i = 0; i < nScales; i++)
            {
                //subj prof
                int krnlSize = 2 * (int)(4 * scales[i] + 0.5) + 1;
                var gauss = GenerateGaussian(krnlSize, scales[i]);
                var smoothProf = SmoothProfile(profile, gauss);

                //ref
                var smoothRef = SmoothProfile(reference, gauss);

                //align
                lock (_lock)
                {
                    // The aligned output is discarded; only the shift reported by _lmNDK is kept.
                    // Holding _lock across both calls stops another call on this instance from
                    // running between the alignment and the read.
                    AlignProfile(smoothProf, smoothRef, deltaX);
                    deltaX = (float)_lmNDK.GetAlignProfileDeltaX();
                }
            }

            //double check scale = 1
            return AlignProfile(profile, reference, deltaX);
        }



        /// <summary>
        /// Reads the strip's control-correction settings and trims trim points from each end. It
        /// finds the control peak by windowed Gaussian fits, then re-cuts the original profile
        /// shifted by the peak's offset from the region centre. On failure it returns the trimmed
        /// profile with Success false.
        /// </summary>
        public override ControlLineFittingResult ControlLineProfileCorrection(float[] profile, Model pmfModel, int stripIdx)
        {

            ControlLineFittingResult res = new ControlLineFittingResult();
            res.Success = false;

            int trim = pmfModel.StripInfoCollection[stripIdx].ControlCorrectionParams.Trim;
            int div = pmfModel.StripInfoCollection[stripIdx].ControlCorrectionParams.DivProfile;
            int step = pmfModel.StripInfoCollection[stripIdx].ControlCorrectionParams.StepSearch;
            int[] searchLimits = pmfModel.StripInfoCollection[stripIdx].ControlCorrectionParams.SearchLimits; //relative to start of cropped profile
            float minFitPerc = pmfModel.StripInfoCollection[stripIdx].ControlCorrectionParams.MinFitPerc;
            string method = pmfModel.StripInfoCollection[stripIdx].ControlCorrectionParams.Method;

            int length;

            int n = profile.Length;
            // Trimming both ends must leave at least one point: n = 100 allows trim up to 49.
            if (2 * trim >= n)
            {
                throw new EvrimexCoreException("Gaussian Control peak - Trim length too big for profile length");
            }

            // profile2 is the central part of the profile; windows, search limits and peak
            // positions are indexed against it.
            int n2 = n - 2 * trim;
            float[] profile2 = new float[n2];

            for (int i = 0; i < n2; i++)
            {
                profile2[i] = profile[i + trim];
            }

            double peak = double.NaN;

            if (method == "window")
            {


                double[] invProfile = new double[n2];

                for (int i = 0; i < n2; i++)
                {
                    // Inverting makes dark lines positive peaks, so a Gaussian with positive
                    // amplitude describes them.
                    invProfile[i] = 255 - profile2[i];
                }




                // For example, n2 = 100 and div = 5 give windowSize 20. With searchLimits {10, 70}
                // and step 5, nWindows = (60 - 20) / 5 = 8, starting at 10, 15, ..., 45.
                int windowSize = n2 / div;
                int nWindows = (searchLimits[1] - searchLimits[0] - windowSize) / step;


                List<GaussianFitResult> peakEstim = new List<GaussianFitResult>();
                List<int> peakEstimIndex = new List<int>();
                for (int i = 0; i < nWindows; i++)
                {
                    // Window indices must lie inside invProfile, so searchLimits[0] + (nWindows -
                    // 1) * step + windowSize may not exceed n2.
                    int windowStart = searchLimits[0] + i * step;
                    int windowEnd = searchLimits[0] + i * step + windowSize;
                    int windowLength = windowEnd - windowStart;
                    double[] windowProf = new double[windowLength];

                    length = 0;
                    for (int k = windowStart; k < windowEnd; k++)
                    {
                        windowProf[length] = invProfile[k];
                        length++;
                    }

                    //optimize gaussian
                    GaussianFitResult res2 = FitGaussian(windowProf, windowLength, true);
                    // The fitted centre is relative to the window start, so the window offset is
                    // added to place it in profile2.
                    double peakTemp = searchLimits[0] + i * step + res2.Parameters[1];
                    double ampl = Math.Abs(res2.Parameters[3] - res2.Parameters[0]); //offset - amplitude

                    //save good candidates
                    if (res2.Parameters[0] > 0 && peakTemp < windowEnd && peakTemp > windowStart && res2.RSquared > minFitPerc && ampl <= 255)
                    {
                        // Kept only if amplitude is positive, the centre falls strictly inside the
                        // window, R squared exceeds minFitPerc and the offset-amplitude gap is at
                        // most 255.
                        peakEstim.Add(res2);
                        peakEstimIndex.Add(i);
                    }

                }

                //using optimal peak estimative, select window
                int peakCandidates = peakEstim.Count;
                // No window passed the filter, so the trimmed profile is returned with Success
                // still false.
                if (peakCandidates == 0)
                {
                    Console.WriteLine("Gaussian Control peak - Could not find any gaussian peaks");
                    res.FittedProfile = profile2;
                    return res;
                }

                GaussianFitResult pickCandidate = new GaussianFitResult();
                double mostLikely = double.MinValue;
                int mostLikelyIndex = -1;
                // Among the accepted windows, the one with the largest fitted amplitude wins; on
                // ties the earliest is kept.
                for (int i = 0; i < peakCandidates; i++)
                {
                    if (peakEstim[i].Parameters[0] > mostLikely)
                    {
                        mostLikely = peakEstim[i].Parameters[0];
                        pickCandidate = peakEstim[i];
                        mostLikelyIndex = peakEstimIndex[i];
                    }
                }

                if (pickCandidate.Parameters == null)
                {
                    Console.WriteLine("Gaussian Control peak - Could not find control line peak");
                    res.FittedProfile = profile2;
                    return res;
                }

                // Recomputed from the winning window index, this matches the peakTemp computed for
                // that window.
                peak = searchLimits[0] + mostLikelyIndex * step + pickCandidate.Parameters[1];

            }
            else
            {
                // Only "window" is handled; any other method string, including null, ends in this
                // exception.
                Console.WriteLine("ControlLineProfileCorrection - Not a valid control line peak finding method");
                throw new NotSupportedException("ControlLineProfileCorrection - Not a valid control line peak finding method");
            }



            //Get Control Line and max and min position
            int[] centralLimits = pmfModel.StripInfoCollection[stripIdx].ControlProfileRegion[0];
            // Integer halving: {40, 61} gives 10, so idealPos is 50.
            int centralLim = (centralLimits[1] - centralLimits[0]) / 2;
            int idealPos = centralLimits[0] + centralLim;

            //Correct profiles and return
            double diff = peak - idealPos;

            // The shift is clamped to plus or minus trim so the slice below stays inside the
            // original profile: trim 10 and diff -14.2 become -10.
            if (Math.Abs(diff) > trim)
            {
                if (diff < 0)
                {
                    diff = -trim;
                }
                else
                {
                    diff = trim;
                }
            }

            float[] correctedProfile = new float[n2];
            length = 0;
            // The cast truncates toward zero, so 3.7 shifts by 3 and -3.7 by -3. The loop copies
            // exactly n2 values starting at trim + diff.
            for (int i = trim + (int)diff; i < n - trim + (int)diff; i++)
            {
                correctedProfile[length] = profile[i];
                length++;
            }


            res.FittedProfile = correctedProfile;
            res.Success = true;

            return res;
        }

        /// <summary>
        /// Fits a Gaussian to signal through _lmNDK and computes R squared in managed code.
        /// Parameters are amplitude, centre and width, plus a constant offset when offset is true.
        /// Uses indices 0 to length - 1 as positions.
        /// </summary>
        private GaussianFitResult FitGaussian(double[] signal, int length, bool offset = false)
        {
            GaussianFitResult prunedRes = new GaussianFitResult();


            // Three parameters without offset, four with it; the native call receives this count.
            int paramsLength = 3;
            if (offset)
            {
                paramsLength = 4;
            }

            double[] parameters = new double[paramsLength];
            if (offset)
            {
                // The centre starts mid-window; length / 2 is integer division, so a 21-point
                // window starts at 10.
                parameters[0] = 1.0;
                parameters[1] = length / 2;
                parameters[2] = 2.0;
                parameters[3] = 30.0;
            }
            else
            {
                parameters[0] = 1.0;
                parameters[1] = length / 2;
                parameters[2] = 1.0;
            }


            // These buffers are fields, reallocated on every call and guarded by _lock.
            lock (_lock)
            {
            // Eight bytes per double in native order; the initial guesses are copied in and
            // overwritten in place by the fit.
            _signalBuffer = ByteBuffer.AllocateDirect(length * 8).Order(ByteOrder.NativeOrder()).AsDoubleBuffer();
            _paramsBuffer = ByteBuffer.AllocateDirect(paramsLength * 8).Order(ByteOrder.NativeOrder()).AsDoubleBuffer();

            if (!(_signalBuffer.IsDirect && _paramsBuffer.IsDirect))
            {
                throw new ArgumentException("LM NIO Buffer is not direct!");
            }

            IntPtr _signalBufferPtr = _signalBuffer.GetDirectBufferAddress();
            Marshal.Copy(signal, 0, _signalBufferPtr, length);

            IntPtr _paramsBufferPtr = _paramsBuffer.GetDirectBufferAddress();
            Marshal.Copy(parameters, 0, _paramsBufferPtr, paramsLength);

            // The fitted parameters are copied back into the same parameters array while the lock
            // is still held.
            _lmNDK.FitGaussian(_signalBuffer, length, _paramsBuffer, paramsLength, offset);
            Marshal.Copy(_paramsBufferPtr, parameters, 0, paramsLength);
            }

            double[] residuals = new double[length];
            double gss = 0;
            if (offset)
            {
                for (int i = 0; i < length; i++)
                {
                    // The exponent divides by (2 * width) squared; this is the model the residuals
                    // and R squared are measured against.
                    residuals[i] = signal[i] - (parameters[0] * Math.Exp(-Math.Pow(i - parameters[1], 2) / (Math.Pow(2 * parameters[2], 2))) + parameters[3]);
                    gss = gss + residuals[i] * residuals[i];
                }
            }
            else
            {
                for (int i = 0; i < length; i++)
                {
                    residuals[i] = signal[i] - parameters[0] * Math.Exp(-Math.Pow(i - parameters[1], 2) / (Math.Pow(2 * parameters[2], 2)));
                    gss = gss + residuals[i] * residuals[i];
                }
            }

            //R2
            double mean = 0;
            for (int i = 0; i < length; i++)
            {
                mean += signal[i];
            }
            // A zero length makes the mean NaN.
            mean = mean / length;
            double tss = 0;
            for (int i = 0; i < length; i++)
            {
                tss += (signal[i] - mean) * (signal[i] - mean);
            }
            // For a constant signal tss is 0, so R2 becomes negative infinity or NaN. Either way
            // it fails the R2 > minFitPerc test for any finite threshold.
            float R2 = 1f - (float)(gss / tss);



            prunedRes.Parameters = parameters;
            prunedRes.RSquared = R2;

            return prunedRes;
        }



    }
}
