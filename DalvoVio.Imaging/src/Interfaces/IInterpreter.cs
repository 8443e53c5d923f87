/*
 * Declares an interpreter that produces an IReaderResult from a ReaderModel asynchronously, with
 * Finished and Abort to end it.
 */
using System.Threading.Tasks;
using DalvoVio.Imaging.Models;

namespace DalvoVio.Imaging.Interfaces
{
    public interface IInterpreter
    {
        Task<IReaderResult> GetNewInterpretedResult(ReaderModel readerModel);
        void Finished();
        void Abort();
    }
}
