/*
 * Turns detected camera frames into per-strip intensity profiles, checks them, and queues them for
 * a background task that analyses each profile and stores per-frame test-line heights and T/C
 * ratios until every strip reaches the frame target; a later GetAnalysis call then builds the
 * final strip results. In collection mode, frames are instead queued for PNG/Base64 encoding
 * together with a text form of their homography. SetAnalysisAgentCancellationToken must run before
 * the first GetAnalysis, because it creates the token source and sizes the per-strip counter and
 * FaultyStrips arrays. The first GetAnalysis call of a run sets up the state and starts one
 * worker, and Finished or Abort cancel it and clear the buffers. The worker and the caller share
 * the counters, the per-strip lists and the completion flag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using Microsoft.Extensions.Logging;
using JalmeTix.Imaging.Android;
using MvvmCross;
using DalvoVio.Imaging.Enums;
using DalvoVio.Imaging.Interfaces;
using DalvoVio.Imaging.Models;
using JalmeTix.Imaging.Analysis;
using JalmeTix.Imaging.Geometry;
using JalmeTix.Imaging.ImageBasics;
using JalmeTix.Imaging.PointModel;
using Matrix = JalmeTix.Imaging.Algebra.Matrix;

namespace DalvoVio.PMFAnalyser.Platforms.Android
{
    [Preserve(AllMembers = true)]
    public class PMFAnalysisAgent  : IAnalysisAgent
    {
        private readonly Analyser _analyser;

        private readonly ILogger<PMFAnalysisAgent> _log;
        private readonly IDetector<EvrimexImage> _detector;
        private bool _alignmentEnabled;
        /// <summary>
        /// Set by the worker task when its loop ends normally, and read by GetAnalysis to hand out
        /// results on the next frame.
        /// </summary>
        private bool _allFramesAnalyzed;
        private EAnalysisFrequency _analysisFrequency;
        private EAnalysisType _analysisType;

        private double _baselineFitThreshold;
        private int _baselineOrder;

        /// <summary>
        /// Number of frames queued in collection mode; _savingCounter below counts those the worker
        /// has encoded, and the worker stops when that count reaches the target.
        /// </summary>
        private int _collectionCounter;
        /// <summary>
        /// Stops further queuing once the target number of frames is queued; _savingDone ensures
        /// the collected data is returned only once.
        /// </summary>
        private bool _collectionDone;
        private bool _collectionMode;
        private bool _controlBaseline;
        private bool _controlExposure;
        private bool _controlLineCorrection;

        /// <summary>
        /// Frames analysed per strip, incremented only in DoPolynomialAnalysis; it also selects the
        /// frame column written in the score arrays.
        /// </summary>
        private int[] _counter;
        private CancellationTokenSource _cts;
        private EModeExtraction _extractionMode;
        private int _framesToCapture;

        private int _numStrips;
        private ConcurrentQueue<LateralFlowAnalysisAction> _queueAnalysis;
        private ConcurrentQueue<CollectionDataAction> _queueCollection;
        private int _savingCounter;
        private bool _savingDone;
        private bool _started;

        /// <summary>
        /// Times each single-profile analysis, for trace logging only.
        /// </summary>
        private readonly Stopwatch _stopwatch;

        /// <summary>
        /// Per strip, a [test line, frame] array of T-line heights and one of T/C ratios; the
        /// per-strip profile list below holds each accepted profile in the order it was analysed.
        /// </summary>
        private readonly List<float[,]> _listTScore;
        private readonly List<float[,]> _listTCRatio;
        private readonly List<List<float[]>> _listStripProfiles;
        private readonly List<CollectionData> _collectionData;

        /// <summary>
        /// The lists are created once and reused across runs: Finished and Abort clear them, and
        /// SetupAnalysis refills them.
        /// </summary>
        public PMFAnalysisAgent(ILogger<PMFAnalysisAgent> logger, IDetector<EvrimexImage> detector)
        {
            this._log = logger;
            this._detector = detector;
            this._log.LogTrace("PMFAnalysisAgent: PMFDetector Resolved");
            this._analyser = new Analyser();
            this._listStripProfiles = new List<List<float[]>>();
            this._listTScore = new List<float[,]>();
            this._listTCRatio = new List<float[,]>();
            this._stopwatch = new Stopwatch();
            this._collectionData = new List<CollectionData>();
        }

        public EResultPMF ResultPMF { get; set; }
        public FaultyStrip[] FaultyStrips { get; set; }

        /// <summary>
        /// A cancelled token source stays cancelled, so this must be called again before each run
        /// that follows Finished or Abort.
        /// </summary>
        public void SetAnalysisAgentCancellationToken(ReaderModel readerModel)
        {
            this._cts = new CancellationTokenSource();
            this._numStrips = readerModel.PointModel.StripInfoCollection.Count;
            this.FaultyStrips = new FaultyStrip[this._numStrips];
            this._counter = new int[this._numStrips];
        }

        /// <summary>
        /// Each call handles one frame; IsAnalysisOk stays false until the worker has analysed the
        /// target number of frames for every strip.
        /// </summary>
        public async Task<AnalysisModel> GetAnalysis(ReaderModel readerModel)
        {
            this._log.LogTrace("AnalysisAgent Detection Requested");

            var analysisData = await this._detector.GetDetectedImage(readerModel, this);
            this._log.LogTrace("AnalysisAgent Detection Received");

            var analysisModel = new AnalysisModel();
            analysisModel.IsAnalysisOk = false;

            // With a null homography, the frame adds nothing, and only the collection hand-off
            // check below can change the returned model.
            var homography = (Matrix)analysisData.Homography;

            // The _started guard makes setup and the worker start happen once per run, until
            // Finished or Abort reset it.
            if (!this._started)
            {
                this._started = true;
                this.SetupAnalysis(readerModel);
                if (this._collectionMode)
                    this.EnsureCollectionDequeuingThread();
                else
                    this.EnsureAnalysisDequeuingThread();
            }

            // The collected list is copied, so clearing _collectionData in Finished or Abort does
            // not empty the list already returned.
            if (this._collectionMode && this._allFramesAnalyzed && !this._savingDone)
            {
                this._savingDone = true;
                readerModel.PermitReadResult = false;
                analysisModel.IsCollectionDone = true;
                analysisModel.CollectionData = new List<CollectionData>(this._collectionData);
            }

            if (homography != null)
            {
                if (this._collectionMode)
                {
                    this.ResultPMF = EResultPMF.OK;

                    if (!this._collectionDone)
                    {
                        var action = new CollectionDataAction()
                        {
                            Number = this._collectionCounter,
                            Image = analysisData.Image,
                            Homography = homography,
                            Action    = this.DoCollectData
                        };
                        this._queueCollection.Enqueue(action);

                        this._collectionCounter++;
                        // Progress is queued frames over the target; for example, 3 of 10 gives
                        // 0.3.
                        this._detector.UpdateProgress(this._collectionCounter / (double)this._framesToCapture);
                        if (this._collectionCounter == this._framesToCapture)
                        {
                            this._collectionDone = true;
                            this._detector.UpdateScannerState(ScannerState.ReadingDone);
                        }
                    }
                }
                else if (this._analysisType == EAnalysisType.WIN32)
                {
                    var width = analysisData.Image.Width;
                    for (var idxStrip = 0; idxStrip < this._numStrips; idxStrip++)
                    {
                        // Strips that already hold enough frames are marked Ignored, and no
                        // further profiles are extracted for them.
                        if (this._counter[idxStrip] >= this._framesToCapture)
                        {
                            this.FaultyStrips[idxStrip] = FaultyStrip.Ignored;
                            continue;
                        }

                        var rows = readerModel.PointModel.StripInfoCollection[idxStrip].SamplesRows;
                        var cols = readerModel.PointModel.StripInfoCollection[idxStrip].SamplesCols;

                        // When the point model lacks sample sizes, they come from
                        // ProfileExtractionInfo, indexed by strip as [rows, cols]; if that is also
                        // null, the zero sizes are passed on.
                        if (rows == 0 || cols == 0)
                        {
                            // We cope for this, since scans will fail if ProfileExtractionInfo is missing. 
                            if (readerModel.TestType.ProfileExtractionInfo == null)
                            {
                                this._log.LogError("PMFAnalysisAgent : ERROR: Profile extraction info missing.  Scan will fail. Relevant ECN SOLTENOR339-938");
                            }
                            else
                            {
                                this._log.LogError("PMFAnalysisAgent : ERROR: SamplesRows and SamplesCols missing from model file. Relevant ECN SOLTENOR339-938");
                                rows = readerModel.TestType.ProfileExtractionInfo[idxStrip][0];
                                cols = readerModel.TestType.ProfileExtractionInfo[idxStrip][1];
                            }
                        }

                        var profile = this._analyser.ExtractProfile(analysisData.Image.LuminanceArray, width, homography,
                            readerModel.PointModel.StripInfoCollection[idxStrip].StripCorners, rows, cols,
                            this._extractionMode);

                        if (this._controlLineCorrection &&
                            readerModel.PointModel.StripInfoCollection[idxStrip].ControlCorrectionParams.ValidSetup)
                        {
                            var resultFit = this._analyser.ControlLineProfileCorrection(profile, readerModel.PointModel, idxStrip);
                            profile = resultFit.FittedProfile;
                        }

                        // Every later profile is aligned to the first profile stored for the
                        // strip, so all frames share that frame's position.
                        if (this._alignmentEnabled && this._listStripProfiles[idxStrip].Count > 0)
                        {
                            profile = this._analyser.AlignProfile(profile, this._listStripProfiles[idxStrip][0], 1);
                        }

                        // The level check uses ProfileControlLevels only when it holds exactly two
                        // values (min, max); otherwise it falls back to 100 and 250. A failing
                        // strip is marked OutOfRange, and its profile is not queued for this
                        // frame.
                        if (this._controlExposure)
                        {
                            bool valid;
                            if (readerModel.TestType.ProfileControlLevels != null && readerModel.TestType.ProfileControlLevels.Length == 2)
                            {
                                var controlMin = readerModel.TestType.ProfileControlLevels[0];
                                var controlMax = readerModel.TestType.ProfileControlLevels[1];
                                valid = this._analyser.CheckProfileLevels(profile, readerModel.PointModel.StripInfoCollection[idxStrip].BaselineProfileRegion, controlMin, controlMax);
                            }
                            else
                            {
                                 valid = this._analyser.CheckProfileLevels(profile, readerModel.PointModel.StripInfoCollection[idxStrip].BaselineProfileRegion, 100, 250);
                            }

                            if (!valid)
                            {
                                this.ResultPMF = EResultPMF.NOK;
                                this.FaultyStrips[idxStrip] = FaultyStrip.OutOfRange;
                                this._detector.UpdateScannerState(ScannerState.ControlFailed);
                                continue;
                            }
                        }

                        // A baseline fit whose MSE is above the configured threshold rejects this
                        // frame for the strip and reports ReaderNotLevel.
                        if (this._controlBaseline)
                        {
                            var baselineFitResult = this._analyser.GetBaseline(
                                profile,
                                readerModel.PointModel.StripInfoCollection[idxStrip].BaselineProfileRegion,
                                this._baselineOrder);
                            if (baselineFitResult.MSE > this._baselineFitThreshold)
                            {
                                this.ResultPMF = EResultPMF.NOK;
                                this.FaultyStrips[idxStrip] = FaultyStrip.OutOfRange;
                                this._detector.UpdateScannerState(ScannerState.ReaderNotLevel);
                                continue;
                            }
                        }

                        // The counter is read again because the worker may have advanced it since
                        // the earlier check; DoPolynomialAnalysis also drops any surplus entry.
                        if (this._counter[idxStrip] < this._framesToCapture)
                        {
                            var action = new LateralFlowAnalysisAction()
                            {
                                ReaderModel = readerModel,
                                IdxStrip = idxStrip,
                                Profile = profile,
                                Iteration = this._counter[idxStrip],
                                Action = this.DoPolynomialAnalysis
                            };
                            this._queueAnalysis.Enqueue(action);
                        }

                        // ResultPMF is overwritten per strip, so after the loop it holds the value
                        // from the latest strip that was checked.
                        this.ResultPMF = EResultPMF.OK;
                        this.FaultyStrips[idxStrip] = FaultyStrip.Measured;
                    }

                    // Overall progress is analysed frames over strips times the target; for
                    // example, 2 strips with counts 3 and 2 and a target of 5 give 5 / 2 / 5 =
                    // 0.5.
                    this._detector.UpdateProgress(this._counter.Sum() / (double)this._numStrips / this._framesToCapture);

                    // Final results are built from the stored profiles; this runs on any frame
                    // with a homography once the worker has set the flag.
                    if (this._allFramesAnalyzed)
                    {
                        this._detector.UpdateScannerState(ScannerState.ReadingDone);
                        readerModel.PermitReadResult = false;
                        analysisModel.IsAnalysisOk = true;
                        if (readerModel.TestType.SaveFullImage)
                            analysisModel.FullImageBase64 = this.GetFullImageBase64(analysisData.Image);
                        analysisModel.TestStrips = new List<TestStrip>();
                        for (var idxStrip = 0; idxStrip < this._numStrips; idxStrip++)
                        {
                            var numTestLines = readerModel.PointModel.StripInfoCollection[idxStrip].TestProfileRegion.Count;
                            // The analysis here runs on the list of all stored profiles for the
                            // strip; its result supplies the peak positions, C-line values,
                            // profile and baseline.
                            var res = this._analyser.OperateAnalysis(this._listStripProfiles[idxStrip],
                                readerModel.PointModel.StripInfoCollection[idxStrip], this._baselineOrder);

                            var strip = new TestStrip();
                            strip.Lines = new List<TLine>();
                            for (var idxTestLine = 0; idxTestLine < numTestLines; idxTestLine++)
                            {
                                var line = new TLine();
                                // With Single frequency, T-line values come from the analysis of
                                // all stored profiles. Otherwise they are the mean over frames,
                                // with the population standard deviation as the error.
                                if (this._analysisFrequency == EAnalysisFrequency.Single)
                                {
                                    line.TCRatio = res.TCHeightRatio[idxTestLine];
                                    line.Score = res.TLineHeight[idxTestLine];
                                }
                                else
                                {
                                    line.TCRatio = this.GetAverageMeasure(this._listTCRatio[idxStrip], idxTestLine,
                                        out var errTCRatio);
                                    line.Score = this.GetAverageMeasure(this._listTScore[idxStrip], idxTestLine,
                                        out var errScore);
                                    line.TCRatioError = errTCRatio;
                                    line.ScoreError = errScore;
                                }

                                // Peak positions are truncated to whole profile indices.
                                line.PeakPosition = (int)res.TLinePosition[idxTestLine];
                                strip.Lines.Add(line);
                            }
                            var cLine = new CLine();
                            cLine.CScore = res.CLineHeight;
                            cLine.CPeakPosition = (int)res.CLinePosition;
                            strip.CLine = cLine;
                            strip.Profile = res.Profile;
                            strip.Baseline = res.Baseline;
                            strip.StripImageBase64 = this.GetStripImageBase64(readerModel, analysisData.Image,
                                idxStrip, homography);
                            analysisModel.TestStrips.Add(strip);
                        }
                    }
                }
            }

            return analysisModel;
        }

        /// <summary>
        /// Cancels the worker, empties all per-run buffers and clears _started, so the next
        /// GetAnalysis runs setup again; a new token source is needed first.
        /// </summary>
        public void Finished()
        {
            this._cts?.Cancel();

            this._collectionData.Clear();
            this._listStripProfiles.Clear();
            this._listTScore.Clear();
            this._listTCRatio.Clear();
            
            this._allFramesAnalyzed = false;
            this._started = false;
            this._log.LogInformation("PMFAnalysisAgent: Finished");

            this._detector.Finished();
        }

        /// <summary>
        /// Does the same reset as Finished, but forwards Abort instead of Finished to the detector.
        /// </summary>
        public void Abort()
        {
            this._cts?.Cancel();

            this._collectionData.Clear();
            this._listStripProfiles.Clear();
            this._listTScore.Clear();
            this._listTCRatio.Clear();

            this._allFramesAnalyzed = false;
            this._started = false;
            this._log.LogInformation("PMFAnalysisAgent: Aborted");

            this._detector.Abort();
        }

        /// <summary>
        /// Returns true only when every strip has reached the frame target; an empty array returns
        /// false, so the worker then ends only by cancellation.
        /// </summary>
        private bool EvaluateCounterArray(int[] array)
        {
            var size = array.Length;
            if (size == 0)
            {
                this._log.LogTrace("Analysis Counter array is zero length!");
                return false;
            }
            for (var idxStrip = 0; idxStrip < size; idxStrip++)
            {
                if (array[idxStrip] < this._framesToCapture)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The worker polls without waiting, so an empty queue just yields a null item and the loop
        /// spins. A cancelled exit returns before the flag is set, while reaching the target on
        /// every strip sets _allFramesAnalyzed.
        /// </summary>
        private void EnsureAnalysisDequeuingThread()
        {
            void Action()
            {
                do
                {
                    if (this._cts.IsCancellationRequested) return;

                    this._queueAnalysis.TryDequeue(out var data);
                    data?.Action(data.ReaderModel, data.Iteration, data.IdxStrip, data.Profile);
                } while (!this.EvaluateCounterArray(this._counter));

                this._allFramesAnalyzed = true;
            }

            Task.Run(Action, this._cts.Token);
        }

        /// <summary>
        /// Runs like the analysis worker, but it ends when the number of encoded frames equals the
        /// frame target.
        /// </summary>
        private void EnsureCollectionDequeuingThread()
        {
            void Action()
            {
                do
                {
                    if (this._cts.IsCancellationRequested) return;

                    this._queueCollection.TryDequeue(out var data);
                    data?.Action(data.Number, data.Image, data.Homography);
                } while (this._savingCounter != this._framesToCapture);

                this._allFramesAnalyzed = true;
            }

            Task.Run(Action, this._cts.Token);
        }

        /// <summary>
        /// Reads the test-type settings for a new run. Enum.Parse throws if a type or frequency
        /// name is not a member of its enum. Only the queue that matches the chosen worker is
        /// created.
        /// </summary>
        private void SetupAnalysis(ReaderModel readerModel)
        {
            this._framesToCapture = readerModel.TestType.FramesToCapture;
            this._controlBaseline = readerModel.TestType.ControlBaseline;
            this._baselineFitThreshold = readerModel.TestType.ControlBaselineThreshold;
            this._controlExposure = readerModel.TestType.ControlExposure;
            this._collectionMode = readerModel.TestType.CollectionMode;

            var analysisType = readerModel.TestType.PMFAnalysisType;
            this._analysisType = (EAnalysisType)Enum.Parse(typeof(EAnalysisType), analysisType);

            var analysisFreq = readerModel.TestType.AnalysisFrequency;
            this._analysisFrequency = (EAnalysisFrequency)Enum.Parse(typeof(EAnalysisFrequency), analysisFreq);

            if (this._collectionMode)
                this._queueCollection = new ConcurrentQueue<CollectionDataAction>();
            else
                this._queueAnalysis = new ConcurrentQueue<LateralFlowAnalysisAction>();

            // Entries are appended, so the lists must have been cleared by Finished or Abort for
            // index idxStrip to address this run's arrays. The frame dimension equals the target,
            // which bounds the iteration column.
            for (var idxStrip = 0; idxStrip < this._numStrips; idxStrip++)
            {
                var numTestLines = readerModel.PointModel.StripInfoCollection[idxStrip].TestProfileRegion.Count;
                this._listTScore.Add(new float[numTestLines, this._framesToCapture]);
                this._listTCRatio.Add(new float[numTestLines, this._framesToCapture]);
                this._listStripProfiles.Add(new List<float[]>());
            }

            for (var idxStrip = 0; idxStrip < this._numStrips; idxStrip++)
            {
                this._counter[idxStrip] = 0;
            }

            this._collectionCounter = 0;
            this._savingCounter = 0;
            this._collectionDone = false;
            this._savingDone = false;
            
            // A null extraction mode defaults to PERCENT20, and a baseline order of zero or less
            // defaults to 2.
            var extractionMode = readerModel.TestType.ProfileExtractionMode;
            if (extractionMode != null)
                this._extractionMode = (EModeExtraction)Enum.Parse(typeof(EModeExtraction), extractionMode);
            else
                this._extractionMode = EModeExtraction.PERCENT20;

            var order = readerModel.TestType.PolynomialBaselineOrder;
            if (order <= 0)
                this._baselineOrder = 2;
            else
                this._baselineOrder = order;

            this._alignmentEnabled = readerModel.TestType.ProfileAlignment;

            this._controlLineCorrection = readerModel.TestType.ControlLineCorrection;
        }

        /// <summary>
        /// Returns the mean of one test line's row over all frame columns, and sets error to the
        /// population standard deviation. For example, 2, 4 and 6 give a mean of 4 and an error of
        /// sqrt(8/3) ≈ 1.633. With zero columns, both results come out as NaN.
        /// </summary>
        private float GetAverageMeasure(float[,] array, int testLineIdx, out float error)
        {
            var samples = array.GetLength(1);
            float avg = 0;
            float sum2 = 0;
            for (var i = 0; i < samples; i++)
            {
                avg += array[testLineIdx,i];
            }

            avg /= samples;
            for (var i = 0; i < samples; i++)
            {
                sum2 += (array[testLineIdx, i] - avg)*(array[testLineIdx, i] - avg);
            }

            sum2 /= samples;
            error = (float)Math.Sqrt(sum2);
            return avg;
        }

        /// <summary>
        /// The queued iteration is replaced by the current counter, so frame columns fill in the
        /// order profiles are processed. A strip that is already full is skipped.
        /// </summary>
        private void DoPolynomialAnalysis(ReaderModel readerModel, int iteration, int idxStrip, float[] profile)
        {
            if (this._counter[idxStrip] >= this._framesToCapture)
                return;
            iteration = this._counter[idxStrip];

            this._log.LogTrace("thread {Iteration} Analysis strip {IdxStrip} started...", iteration, idxStrip);

            this._stopwatch.Start();
            var res = this._analyser.OperateAnalysis(profile,
                readerModel.PointModel.StripInfoCollection[idxStrip], this._baselineOrder);
            this._stopwatch.Stop();

            this._log.LogTrace("thread {Iteration} Analysis strip {IdxStrip} finished...", iteration, idxStrip);
            this._log.LogTrace("Time elapsed: {Elapsed}", this._stopwatch.Elapsed);
            this._stopwatch.Reset();

            // Writes one column per frame for each test line the analysis returned; that count
            // must not exceed the strip's test-line count used to size the arrays.
            for (var idxTestLine = 0; idxTestLine < res.TLineHeight.Count; idxTestLine++)
            {
                this._listTScore[idxStrip][idxTestLine, iteration] = res.TLineHeight[idxTestLine];
                this._listTCRatio[idxStrip][idxTestLine, iteration] = res.TCHeightRatio[idxTestLine];
            }

            // The counter is raised only after the scores are written, so a strip counts as
            // complete only once its last column holds data.
            this._counter[idxStrip]++;
            this._listStripProfiles[idxStrip].Add(profile);
        }

        /// <summary>
        /// Encodes one frame and its homography into a CollectionData entry; the counter increment
        /// is what lets the collection worker finish.
        /// </summary>
        private void DoCollectData(int num, EvrimexImageBase img, Matrix h)
        {
            var imageData =  img as EvrimexImage;
            var imageInBase64 = this.GetFullImageBase64(imageData);
            var homography = this.GetHomographyString(h);
            var imageNumber = num;
            this._collectionData.Add(new CollectionData() { ImageNumber = imageNumber, Image = imageInBase64, Homography = homography });
            this._savingCounter++;
        }

        /// <summary>
        /// Maps strip corners 0 and 3 through the homography, pads the box by 10 pixels and clips
        /// it to the bitmap. For example, mapped points (50, 30) and (200, 80) give x 40, y 20,
        /// width 170 and height 70.
        /// </summary>
        private string GetStripImageBase64(ReaderModel readerModel, EvrimexImage image, int stripNum,
            Matrix h)
        {
            var strip1 = new Point2DF(readerModel.PointModel.StripInfoCollection[stripNum].StripCorners[0][0],
                readerModel.PointModel.StripInfoCollection[stripNum].StripCorners[0][1]);
            var strip4 = new Point2DF(readerModel.PointModel.StripInfoCollection[stripNum].StripCorners[3][0],
                readerModel.PointModel.StripInfoCollection[stripNum].StripCorners[3][1]);

            // This is a projective mapping: each coordinate is divided by the third row's result,
            // h20·x + h21·y + h22.
            float scale = (float)(h[2, 0] * strip1.X + h[2, 1] * strip1.Y + h[2, 2]);
            var px1 = (float)((h[0, 0] * strip1.X + h[0, 1] * strip1.Y + h[0, 2]) / scale);
            var py1 = (float)((h[1, 0] * strip1.X + h[1, 1] * strip1.Y + h[1, 2]) / scale);

            scale = (float)(h[2, 0] * strip4.X + h[2, 1] * strip4.Y + h[2, 2]);
            var px2 = (float)((h[0, 0] * strip4.X + h[0, 1] * strip4.Y + h[0, 2]) / scale);
            var py2 = (float)((h[1, 0] * strip4.X + h[1, 1] * strip4.Y + h[1, 2]) / scale);

            var xi = (int)(Math.Min(px1, px2) - 10);
            var yi = (int)(Math.Min(py1, py2) - 10);
            var width = (int)(Math.Max(px1, px2) + 10 - xi);
            var height = (int)(Math.Max(py1, py2) + 10 - yi);

            // The box spans the smaller to the larger mapped coordinate, clipped to the bitmap.
            var fullBitmap = image.ToBitmap();
            // The right and bottom edges are clipped using the unclipped origin, and width and
            // height are then recomputed from the clamped origin.
            var right = Math.Min(xi + width, fullBitmap.Width);
            var bottom = Math.Min(yi + height, fullBitmap.Height);
            xi = Math.Max(xi, 0);
            yi = Math.Max(yi, 0);
            width = right - xi;
            height = bottom - yi;
            var cropped = Bitmap.CreateBitmap(fullBitmap, xi, yi, width, height);

            var stream = new MemoryStream();
            cropped.Compress(Bitmap.CompressFormat.Png, 100, stream);
            var imageStrip = stream.ToArray();
            return Convert.ToBase64String(imageStrip);
        }

        private string GetFullImageBase64(EvrimexImage image)
        {
            var fullBitmap = image.ToBitmap();

            var stream = new MemoryStream();
            fullBitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
            var imageBase64 = stream.ToArray();
            return Convert.ToBase64String(imageBase64);
        }

        /// <summary>
        /// Writes the matrix row by row, with a space after each value; a 3×3 homography gives nine
        /// values and a trailing space.
        /// </summary>
        private string GetHomographyString(Matrix homography)
        {
            var builder = new StringBuilder();
            for (var i = 0; i < homography.RowDimension; i++)
            {
                for (var j = 0; j < homography.ColumnDimension; j++)
                {
                    builder.Append(homography[i, j] + " ");
                }
            }
            return builder.ToString();
        }
    }
}
