/*
 * Declares an analysis agent that produces an AnalysisModel from a ReaderModel asynchronously. It
 * also exposes the latest point-model result and the per-strip statuses as settable state that
 * other code can read or replace.
 */
using System.Threading.Tasks;
using JalmeTix.Imaging.PointModel;
using DalvoVio.Imaging.Models;

namespace DalvoVio.Imaging.Interfaces
{
    public interface IAnalysisAgent
    {
        EResultPMF ResultPMF { get; set; }
        Task<AnalysisModel> GetAnalysis(ReaderModel readerModel);
        FaultyStrip[] FaultyStrips { get; set; }
        void Finished();
        void Abort();
        void SetAnalysisAgentCancellationToken(ReaderModel readerModel);
    }
}
