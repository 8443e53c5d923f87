/*
 * Declares an analysis step that turns a ReaderModel into an AnalysisModel asynchronously, with
 * Finished and Abort to end it.
 */
using System.Threading.Tasks;
using DalvoVio.Imaging.Models;

namespace DalvoVio.Imaging.Interfaces
{
    public interface IAnalyser
    {
        Task<AnalysisModel> GetNewAnalysis(ReaderModel readerModel);
        void Finished();
        void Abort();
    }
}
