/*
 * Declares a generic detector that takes the ReaderModel and an IAnalysisAgent and returns a
 * detected image of platform type T with its homography. It also accepts an overlay view, progress
 * and scanner-state updates.
 */
using System.Threading.Tasks;
using DalvoVio.Imaging.Models;

namespace DalvoVio.Imaging.Interfaces
{
    public interface IDetector<T> where T : class
    {
        Task<DetectedImageData<T>> GetDetectedImage(ReaderModel readerModel, IAnalysisAgent analysisAgent);
        void Finished();
        void Abort();
        void RegisterOverlayView(object nativeView, ReaderModel readerModel);
        void UpdateProgress(double progress);
        void UpdateScannerState(Enums.ScannerState state);
    }
}
