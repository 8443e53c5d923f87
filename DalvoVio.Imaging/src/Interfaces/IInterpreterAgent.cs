/*
 * Names an interpreter agent whose void InterpretResult can report only through side effects, such
 * as changes to the objects passed in.
 */
using DalvoVio.Imaging.Models;

namespace DalvoVio.Imaging.Interfaces
{
    public interface IInterpreterAgent
    {
        string InterpreterAgentName { get; }
        void InterpretResult(ReaderModel readerModel, AnalysisModel analysis);
    }
}
