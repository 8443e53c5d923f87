/*
 * Contract a platform camera preview renderer exposes: its Forms view, turning the flash off, and
 * image capture through a callback.
 */
using System;

namespace DalvoVio.PMFImageCapture
{
    public interface INativeScanPreviewRenderer<out TImage>
        where TImage : class
    {
        ScanPreviewView ScanPreviewView { get; }

        void TurnOffFlash();

        void CaptureImage(Action<TImage> callback);
    }
}
