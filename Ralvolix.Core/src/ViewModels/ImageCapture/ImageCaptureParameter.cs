/*
 * Bundles the test type, the result model being filled and a callback that receives the finished
 * result, for the image capture screen.
 */
using System;
using Ralvolix.Core.Models;
using DalvoVio.Imaging.Models;

namespace Ralvolix.Core.ViewModels.ImageCapture
{
    public class ImageCaptureParameter
    {
        public TestType TestType { get; set; }
        public ApplicationResultModel ResultModel { get; set; }
        public Action<ApplicationResultModel> ProceedAction { get; set; }
    }
}
