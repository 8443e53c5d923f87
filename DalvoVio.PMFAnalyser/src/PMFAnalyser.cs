/*
 * Hands analysis results to callers one at a time while a fetch runs in the background. The first
 * GetNewAnalysis call creates the cancellation source, passes the reader model to the agent and
 * starts a fetch. Each call then either takes a stored result or awaits the pending fetch, and
 * starts the next fetch before returning. Results pass from the background task to callers through
 * _latestAnalysis, _latestAnalysisValid and the current completion source. Finished and Abort
 * cancel the shared token, clear the started state and forward the call to the agent.
 */
using MvvmCross;

namespace DalvoVio.PMFAnalyser
{
    using Imaging.Interfaces;
    using Imaging.Models;
    using Microsoft.Extensions.Logging;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    [Preserve(AllMembers = true)]
    public class PMFAnalyser : IAnalyser
    {
        private readonly IAnalysisAgent _analysisAgent;
        private readonly ILogger<PMFAnalyser> _log;
        private CancellationTokenSource _cts;
        private AnalysisModel _latestAnalysis;
        /// <summary>
        /// Set by a background fetch once it stores a result, and cleared by Finished and Abort. A
        /// result counts as ready only when this flag is set and _latestAnalysis is also non-null.
        /// </summary>
        private bool _latestAnalysisValid;
        private bool _started;
        private TaskCompletionSource<bool> _tcs;

        public PMFAnalyser(ILogger<PMFAnalyser> logger, IAnalysisAgent analysisAgent)
        {
            _log = logger;
            _analysisAgent = analysisAgent;
            _started = false;
        }
        public async Task<AnalysisModel> GetNewAnalysis(ReaderModel readerModel)
        {
            if (!_started)
            {
                _started = true;
                _cts = new CancellationTokenSource();
                _tcs = new TaskCompletionSource<bool>();
                _analysisAgent.SetAnalysisAgentCancellationToken(readerModel);
                GetAnotherAnalysis(readerModel);
            }

            AnalysisModel retAnalysis;
            if (_latestAnalysis != null && _latestAnalysisValid)
            {
                retAnalysis = _latestAnalysis;
                _latestAnalysis = null;
            }
            else
            {
                // If Finished or Abort cancels the token first, the pending source is cancelled
                // and this await throws an OperationCanceledException to the caller.
                await _tcs.Task;
                retAnalysis = _latestAnalysis;
                _latestAnalysis = null;
            }

            // Starts the next fetch at once, so a later call may find its result already stored.
            GetAnotherAnalysis(readerModel);
            return retAnalysis;
        }

        public void Finished()
        {
            _cts?.Cancel();
            _started = false;
            _latestAnalysisValid = false;
            _log.LogInformation("PMFAnalyser: Finished");
            _analysisAgent.Finished();
        }

        public void Abort()
        {
            _cts?.Cancel();
            _started = false;
            _latestAnalysisValid = false;
            _log.LogInformation("PMFAnalyser: Aborted");
            _analysisAgent.Abort();
        }

        private void GetAnotherAnalysis(ReaderModel readerModel)
        {
            // Replaced before the background task starts, so awaiting callers wait for this fetch
            // and not one already completed. The task completes its own source, and Finished or
            // Abort cancels it, so a caller still waiting for this fetch stops waiting.
            var tcs = _tcs = new TaskCompletionSource<bool>();
            var token = _cts.Token;
            token.Register(() => tcs.TrySetCanceled());
            Task.Run(async () =>
            {
                AnalysisModel analysis;
                do
                {
                    if (token.IsCancellationRequested)
                        throw new OperationCanceledException(token);
                    analysis = await _analysisAgent.GetAnalysis(readerModel);
                    if (token.IsCancellationRequested)
                        throw new OperationCanceledException(token);
                } while (analysis == null || (!analysis.IsAnalysisOk && !analysis.IsCollectionDone));
                _latestAnalysis = analysis;
                _latestAnalysisValid = true;
                tcs.TrySetResult(true);
            }, token);
        }
    }
}
