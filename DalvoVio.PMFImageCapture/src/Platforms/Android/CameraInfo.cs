/*
 * Picks a camera preview resolution for the scan view by comparing the pixel area of each preview
 * size the camera supports with the area of the PMF size held in the result handler's reader
 * model. The constructor opens the default camera only to copy its supported preview sizes, then
 * releases it; a failure is logged as critical. Each read of OptimalResolution or AspectRatio
 * reruns the search, so both follow the reader model as it is at the time of the read.
 */
using Android.Hardware;
using Microsoft.Extensions.Logging;
using MvvmCross;
using JalmeTix.Imaging;
using JalmeTix.Imaging.Android;
using System;
using System.Collections.Generic;
using DalvoVio.Imaging.Interfaces;

namespace DalvoVio.PMFImageCapture.Platforms.Android
{
    /// <summary>
    /// Android implementation of ICameraInfo containing logic to identify specific resolution settings
    /// for display within the Camera Preview View
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class CameraInfo : ICameraInfo
    {
        /// <summary>
        /// Filled once in the constructor from the camera's supported preview sizes and only read
        /// afterwards.
        /// </summary>
        private readonly List<Camera.Size> _previewSizes;
        private double _aspectRatio;
        private Camera.Size _optimalResolution;

        public CameraInfo(ILogger<CameraInfo> logger)
        {
            try
            {
                var camera = Camera.Open();
                var parameters = camera.GetParameters();
                _previewSizes = new List<Camera.Size>(parameters.SupportedPreviewSizes);
                camera.Release();
            }
            catch (Exception e)
            {
                logger.LogCritical(e, "Failed to get camera Parameters");
            }
        }

        public object OptimalResolution
        {
            get
            {
                GetOptimalResolution();
                return _optimalResolution;
            }
        }

        public double AspectRatio
        {
            get
            {
                GetOptimalResolution();
                return _aspectRatio;
            }
        }

        /// <summary>
        /// Method looks at the size of the PMF loaded from disk, and attempts
        /// to identify a selfContained Preview size that best matches it.
        /// </summary>
        private void GetOptimalResolution()
        {
            var size = Mvx.IoCProvider.Resolve<IResultHandler>().ReaderModel.SizePMF;

            var magSourceFrame = size.Height * size.Width;
            var size1 = 0;
            double size2 = -1;
            // The closest pixel area wins. Ties keep the earlier size because the comparison is
            // strict, and starting size2 at -1 makes the first entry always taken. For a 640x480
            // PMF (307200) against sizes 1280x720 (difference 614400) and 640x480 (difference 0),
            // index 1 is chosen.
            for (var index = 0; index < _previewSizes.Count; ++index)
            {
                var previewSize = _previewSizes[index];
                double num = previewSize.Width * previewSize.Height;
                double size3 = Math.Abs(magSourceFrame - num);
                if ((size3 < size2) || (size2 < 0))
                {
                    size1 = index;
                    size2 = size3;
                }
            }

            _optimalResolution = _previewSizes[size1];
            // Height over width, so 640x480 gives 0.75.
            _aspectRatio = (double)_optimalResolution.Height / _optimalResolution.Width;
        }
    }
}
