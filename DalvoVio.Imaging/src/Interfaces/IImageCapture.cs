/*
 * Declares a generic camera capture source that returns frames of platform type T with their size.
 * It tracks whether the camera is focusing and receives the current point-model result, progress
 * and scanner state.
 */
using System.Threading.Tasks;
using JalmeTix.Imaging.PointModel;
using DalvoVio.Imaging.Models;

namespace DalvoVio.Imaging.Interfaces
{
    public interface IImageCapture<T> where T : class
    {
        bool IsFocusing { get; set; }
        void CameraReady(object sender);
        Task<ImageCaptureData<T>> GetCapturedImage(ReaderModel readerModel);
        void Finished();
        void Abort();
        void UpdateCurrentFrame(EResultPMF currentFrame);
        void UpdateProgress(double progress);
        void UpdateScannerState(Enums.ScannerState state);
    }
}
