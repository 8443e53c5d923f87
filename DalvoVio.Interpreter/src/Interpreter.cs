/*
 * Runs one interpretation pass for a reader model. It picks an interpreter agent from the IoC
 * container, runs the analyser on a background task, and passes the analysis to the agent unless
 * collection is already done. The analysis is then attached to the reader model's result, which is
 * returned. A cancellation token source is shared with Finished and Abort. When a pass ends
 * without cancellation, Finished runs automatically and tells the analyser to finish.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.IoC;
using DalvoVio.Core;
using DalvoVio.Imaging.Interfaces;
using DalvoVio.Imaging.Models;

namespace DalvoVio.Interpreter
{
    [Preserve(AllMembers = true)]
    public class Interpreter : IInterpreter
    {
        private readonly IAnalyser _analyser;
        private readonly IMvxIoCProvider _ioc;

        private readonly ILogger<Interpreter> _log;

        private CancellationTokenSource _cts;

        public Interpreter(ILogger<Interpreter> log, IMvxIoCProvider ioc, IAnalyser analyser)
        {
            _log = log;
            _ioc = ioc;
            _analyser = analyser;
        }

        public async Task<IReaderResult> GetNewInterpretedResult(ReaderModel readerModel)
        {
            IInterpreterAgent interpreterAgent;

            // Each call replaces the source, so a later Finished or Abort cancels only the most
            // recent pass. Cancelling stops the delegate only if it has not started yet.
            _cts = new CancellationTokenSource();

            // With no agent named, the first registration is used. First throws if no agent is
            // registered or, in the else branch, if no name matches.
            if (readerModel.TestType.InterpreterAgent == null)
            {
                // Default to first Consumer registered
                interpreterAgent = _ioc.ResolveAll<IInterpreterAgent>().First();
                _log.LogTrace("LateralFlowInterpreter: Interpreter Agent Resolved - Plugin.LateralFlowInterpreterAgent.InterpreterAgent");
            }
            else
            {
                interpreterAgent =
                    _ioc.ResolveAll<IInterpreterAgent>().First(x => x.InterpreterAgentName == readerModel.TestType.InterpreterAgent);
                _log.LogTrace("LateralFlowInterpreter: Interpreter Agent Resolved - {InterpreterAgent}", readerModel.TestType.InterpreterAgent);
            }

            AnalysisModel analysis = null;
            try
            {
                await Task.Run(async () =>
                {
                    analysis = await _analyser.GetNewAnalysis(readerModel);

                    // When collection is done, the agent is skipped but the analysis is still
                    // attached to the result.
                    if (analysis.IsCollectionDone) return;

                    interpreterAgent.InterpretResult(readerModel, analysis);
                }, _cts.Token);
            }
            catch (OperationCanceledException)
            {
            }

            // If Finished or Abort already cancelled the source, it is not called again, so the
            // analyser is not notified twice.
            if (!_cts.IsCancellationRequested) Finished();

            // The analysis stays null if the task was cancelled before it started.
            readerModel.ReaderResult.AnalysisModel = analysis;
            return readerModel.ReaderResult;
        }

        /// <inheritdoc />
        public void Finished()
        {
            _cts?.Cancel();
            _log.LogInformation("LateralFlowInterpreter: Finished");
            _analyser.Finished();
        }

        /// <inheritdoc />
        public void Abort()
        {
            _cts?.Cancel();
            _log.LogInformation("LateralFlowInterpreter: Aborted");
            _analyser.Abort();
        }
    }
}
