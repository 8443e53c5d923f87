using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross;
using DalvoVio.Imaging.Interfaces;
using DalvoVio.Imaging.Models;
using JalmeTix.Imaging.ImageBasics;
using JalmeTix.Imaging.PointModel;


namespace DalvoVio.ResultHandler
{
    [Preserve(AllMembers = true)]
    public class LateralFlowResultHandler: IResultHandler
    {
        private readonly IInterpreter _interpreter;

        public ReaderModel ReaderModel { get; private set; }

        private readonly ILogger<LateralFlowResultHandler> _log;
        private readonly IPMFInfoLoaderService _pmfInfoLoaderService;


        public LateralFlowResultHandler(ILogger<LateralFlowResultHandler> logger, IPMFInfoLoaderService pmfInfoLoaderService, IInterpreter interpreter)
        {
            _log = logger;
            _pmfInfoLoaderService = pmfInfoLoaderService;
            _interpreter = interpreter;
        }

        /// <summary>
        /// Replaces ReaderModel on every call, so Abort and AddResultInfo always act on the most
        /// recent scan's model; the same readerResult instance passed in is the one returned.
        /// </summary>
        public async Task<IReaderResult> GetNewResult(IReaderResult readerResult, TestType testType)
        {
            _log.LogTrace("LateralFlowResultHandler: Scan Started");

            // Load all the info for the requested test, such as analyis configuration, strip positions, interpretation settings
            ReaderModel = await _pmfInfoLoaderService
                .LoadTestConfigurationAsync(testType);

            // attach the current result
            ReaderModel.ReaderResult = readerResult;

            // start the stopwatch so the first iteration can have a timestamp before the 1st interpretation
            ReaderModel.TimeStampInfo = new TimeStampInfo();
            // Started before interpretation so iteration timestamps and the transition time are
            // measured from the start of the scan, not from the first result.
            ReaderModel.TimeStampInfo.Stopwatch.Start();

            // allow result to accept data, in this case point model results
            ReaderModel.PermitReadResult = true;

            // Interpretes the information the point model provides to turn in to a strip result
            await _interpreter.GetNewInterpretedResult(ReaderModel);

            // Only reached once the interpreter task finishes, whether by completing or by being
            // aborted.
            _log.LogTrace("LateralFlowResultHandler: Interpreted result received");

            // Once we are satisfied with our result or complete, we can shut the door to the result until we do another scan
            ReaderModel.PermitReadResult = false;

            // final house keeping, adds some misc stuff from the PMF to the result, populating the Strip result's TimeStampInfo
            AddResultInfo(ReaderModel);

            _log.LogTrace("LateralFlowResultHandler: Added result info");

            // send back to the caller
            return readerResult;
        }

        /// <summary>
        /// Throws if called before any GetNewResult, because ReaderModel is still null until then.
        /// </summary>
        public void Abort()
        {
            ReaderModel.PermitReadResult = false;
            _interpreter.Abort();
            _log.LogInformation("LateralFlowResultHandler: Scan Aborted");
        }

        /// <summary>
        /// Leaves TimeStampInfo and barcode fields unset on the result when the analysis neither
        /// succeeded nor finished collecting, or when an abort left no analysis.
        /// </summary>
        private void AddResultInfo(ReaderModel readerModel)
        {
            var readerResult = readerModel.ReaderResult;

            // if we did not complete the analysis our result cannot be trusted
            if (readerResult.AnalysisModel?.IsAnalysisOk != true && readerResult.AnalysisModel?.IsCollectionDone != true)
            {
                return;
            }
            
            var timeStampInfo = readerModel.TimeStampInfo;

            // lets get some profile Tune stuff
            var stories = timeStampInfo.PMFStory;

            // When no story matches, FirstOrDefault yields the element type's default, so whatever
            // Elapsed holds for that default is what gets recorded, not an absent value.
            timeStampInfo.FirstOccurenceOfGreenTimeStamp = stories.FirstOrDefault(p =>
                p.ResultPMF == EResultPMF.GreenLine).Elapsed.ToString();
            
            timeStampInfo.FirstOccurenceOfYellowTimeStamp =
                stories.FirstOrDefault(p => p.ResultPMF == EResultPMF.YellowLine).Elapsed.ToString();

            // Read after interpretation, so this is the total time from scan start to the final
            // result.
            timeStampInfo.TransitionToResultTimeStamp = timeStampInfo.Stopwatch.Elapsed.ToString();

            // Average throws on an empty sequence, hence the count guard; the field stays unset
            // when there were no iterations.
            if (timeStampInfo.IterationTimes != null && timeStampInfo.IterationTimes.Count > 0)
            {
                // Invariant culture keeps a dot separator, e.g. 0.12345 becomes "0.123" on every
                // locale.
                timeStampInfo.AverageIterationTime =
                    Math.Round(timeStampInfo.IterationTimes.Average(), 3).ToString(CultureInfo.InvariantCulture);
            }

            readerResult.TimeStampInfo = timeStampInfo;
            
            // Barcode values are copied only when one was captured, so earlier values on the
            // analysis model are otherwise left as they are.
            if (readerModel.BarcodeCaptured)
            {
                readerResult.AnalysisModel.RawBarcode = readerModel.RawBarcode;
                readerResult.AnalysisModel.BarcodeText = readerModel.BarcodeText;
            }
        }
    }
}
