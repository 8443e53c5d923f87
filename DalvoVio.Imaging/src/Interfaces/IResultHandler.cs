/*
 * Declares a handler that takes a finished IReaderResult and its TestType, returns a result
 * asynchronously and exposes the ReaderModel it works with.
 */
using System.Threading.Tasks;
using DalvoVio.Imaging.Models;

namespace DalvoVio.Imaging.Interfaces
{
    public interface IResultHandler
    {
        ReaderModel ReaderModel { get; }
        Task<IReaderResult> GetNewResult(IReaderResult readerResult, TestType testType);
        void Abort();
    }
}
